/*
 * One cell of a result row, holding content, a tooltip, a class and optional spans.
 */
namespace ZENVOLIN.ZENMEREN.Domain.Models
{
    public class ResultFormColumn
    {
        public string Tooltip { get; set; }
        public string Content { get; set; }
        public string Class { get; set; }
        public int? Rowspan { get; set; }
        public int? Colspan { get; set; }
    }
}
