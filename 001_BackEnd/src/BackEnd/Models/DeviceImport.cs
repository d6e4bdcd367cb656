/*
 * Import result for one device number, with a creation time reformatted on read.
 */
using System;

namespace Backend.Models
{
    public class DeviceImport
    {
        public int Id { get; set; }

        public string? Device_number { get; set; }

        public string? Device_result { get; set; }

        /// <summary>
        /// Private backing value for Created_at; the getter reformats it as Actor does, so null
        /// reads as 0001-01-01 00:00:00.
        /// </summary>
        private string? created_at { get; set; }

        public string Created_at
        {
            get { return (Convert.ToDateTime(created_at)).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { created_at = value; }
        }
    }
}
