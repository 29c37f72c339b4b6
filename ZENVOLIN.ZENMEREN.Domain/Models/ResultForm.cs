/*
 * A rendered form result made of title, description and footer text plus an array of table rows.
 */
namespace ZENVOLIN.ZENMEREN.Domain.Models
{
    public class ResultForm
    {
        public string Description { get; set; }
        public string Footer { get; set; }
        public string Title { get; set; }
        public ResultFormRow[] Rows { get; set; }

    }
}
