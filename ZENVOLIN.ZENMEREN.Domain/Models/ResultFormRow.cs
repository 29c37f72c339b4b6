/*
 * One row of a result form, holding its cells plus a class.
 */
namespace ZENVOLIN.ZENMEREN.Domain.Models
{
    public class ResultFormRow
    {
        public ResultFormColumn[] Columns { get; set; }
        public string Class { get; set; }
    }
}
