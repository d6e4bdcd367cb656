/*
 * Base audit fields recording who created and last updated a record and when; models such as
 * BuildFloor, Device and Variable inherit them.
 */
using System;

namespace Backend.Models
{
    public class Actor
    {
        private string? created_at;
        private string? updated_at;

        public string? Created_by { get; set; }

        public string Created_at
        {
            // Convert.ToDateTime returns DateTime.MinValue for null, so an unset value reads back
            // as 0001-01-01 00:00:00, while text that cannot be parsed throws FormatException.
            get { return (Convert.ToDateTime(created_at)).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { created_at = value; }
        }

        public string? Updated_by { get; set; }

        public string Updated_at
        {
            get { return (Convert.ToDateTime(updated_at)).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { updated_at = value; }
        }
    }
}
