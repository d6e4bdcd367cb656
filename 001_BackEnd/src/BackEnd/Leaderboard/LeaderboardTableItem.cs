using System.Text;
using LitJson;

namespace BackEnd.Leaderboard
{
    /// <summary>
    /// 리더보드 목록의 한 항목. Keys the server leaves out stay null.
    /// </summary>
    public class LeaderboardTableItem
    {
        public string uuid;
        public string title;
        public string table;
        public string column;
        public string order;
        public string rankType;
        public string extraDataColumn;
        public string extraDataType;

        public LeaderboardTableItem(JsonData json)
        {
            uuid = Read(json, "uuid");
            title = Read(json, "title");
            table = Read(json, "table");
            column = Read(json, "column");
            order = Read(json, "order");
            rankType = Read(json, "rankType");
            extraDataColumn = Read(json, "extraDataColumn");
            extraDataType = Read(json, "extraDataType");
        }

        /// <summary>
        /// An absent key and a key whose value comes back null both leave the field null, so
        /// callers must check every field.
        /// </summary>
        private static string Read(JsonData json, string key) => json.ContainsKey(key) ? json[key]?.ToString() : null;

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("uuid: " + uuid);
            sb.AppendLine("title: " + title);
            sb.AppendLine("table: " + table);
            sb.AppendLine("column: " + column);
            sb.AppendLine("order: " + order);
            sb.AppendLine("rankType: " + rankType);
            // The type is printed only together with the column, so an extraDataType without an
            // extraDataColumn never appears in the text.
            if (extraDataColumn != null)
            {
                sb.AppendLine("extraDataColumn: " + extraDataColumn);
                sb.AppendLine("extraDataType: " + extraDataType);
            }
            return sb.ToString();
        }
    }
}
