/*
 * Plain data holder for a post: title, content, and the table, column and row inDate.
 */
using BackEnd;

namespace BackEnd {
    public class PostItem {
        public string Title = "";
        public string Content = string.Empty;
        public string TableName { get; set; }
        public string Column { get; set; }
        public string RowInDate { get; set; }
    }
}
