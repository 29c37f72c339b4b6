/*
 * Describes a report by id and title, whose parameters each list their allowed values and a
 * selected one.
 */
using System.Collections.Generic;

namespace ZENVOLIN.ZENMEREN.Domain.Models
{
    public class ReportMetadata
    {
        public string Id { get; set; }
        public string Title { get; set; }  
        public IEnumerable<ReportParam> Params { get; set; }
    }

    public class ReportParam
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IEnumerable<ReportParamValue> ParamValues { get; set; }
        /// <summary>
        /// Uses the same ReportParamValue type as FormProcessRequest.ParamValues.
        /// </summary>
        public ReportParamValue SelectedValue { get; set; }
    }

    public class ReportParamValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
