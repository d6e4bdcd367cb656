/*
 * Row model for a scheduled plan tied to a building GUID and a target table, with an
 * execution-cycle byte, an integer execution time, a repeat count and a status byte. Start, end
 * and last-create times are stored as raw strings and reformatted to "yyyy-MM-dd HH:mm:ss" on each
 * read.
 */
using System;

namespace Backend.Models
{
    public class BackgroundServicePlan
    {
        public int Id { get; set; }
        public string Plan_name { get; set; }
        public string building_guid { get; set; }
        public string Target_table { get; set; }
        public int Execution_time { get; set; }
        public byte Execution_type { get; set; } //執行周期 enum PlanTable_type{ Hourly = 1, Daily = 2, Monthly = 3,Yearly = 4}
        private string start_time;

        public string Start_time
        {
            get
            {
                // An unset value reads as "0001-01-01 00:00:00" because Convert.ToDateTime maps
                // null to DateTime.MinValue. A malformed string throws only when it is read.
                return Convert.ToDateTime(start_time).ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                start_time = value;
            }
        }
        private string end_time;
        public string End_time
        {
            get
            {
                return Convert.ToDateTime(end_time).ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                end_time = value;
            }
        }
        private string last_create_time;
        public string Last_create_time
        {
            get
            {
                return Convert.ToDateTime(last_create_time).ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                last_create_time = value;
            }
        }
        public int Repeat_times { get; set; }
        public byte status { get; set; }


    }
}
