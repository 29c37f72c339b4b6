/*
 * Carries a form identifier plus its chosen parameter values, serializable with System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace ZENVOLIN.ZENMEREN.Domain.Models
{
    public class FormProcessRequest
    {
        [JsonPropertyName("FormId")]
        public string FormId { get; set; }
        public ReportParamValue[] ParamValues { get; set; }
    }
}
