/*
 * Asynchronously supplies the list of available report descriptions, each with its parameters.
 */
using ZENVOLIN.ZENMEREN.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENVOLIN.ZENMEREN.Domain.Services
{
    public interface IReportMetadataProvider
    {
        Task<IEnumerable<ReportMetadata>> GetReportList();
    }
}
