/*
 * Row model for one queued task in background_service_task, with the same columns
 * BackgroundService.AddTask fills: target IP and table, a mode string, JSON text for parameters
 * and file descriptors, a repeat count and a completion flag. The timestamps are normalised to
 * "yyyy-MM-dd HH:mm:ss" on read.
 */
using System;

namespace Backend.Models
{
    public class BackgroundServiceTask
    {
        public int Id { get; set; }
        public byte Task_type { get; set; } //任務類型       enum Task_type{ normal = 1,backup= 2}
        public string Target_ip { get; set; }
        public string Target_table { get; set; }
        /// <summary>
        /// AddTask stores the mode lowercased and only if it is one of its listed modes, e.g.
        /// "Update" is saved as "update".
        /// </summary>
        public string Mode { get; set; }    //insert update delete
        /// <summary>
        /// JSON from AddTask: either one object or an array of objects, depending on which overload
        /// queued the task.
        /// </summary>
        public string Target_data { get; set; }
        public string Target_files { get; set; }
        public int Repeat_times { get; set; }
        public byte Is_complete { get; set; }
        private string complete_at;

        public string Complete_at
        {
            get
            {
                return Convert.ToDateTime(complete_at).ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                complete_at = value;
            }
        }
        private string created_at;
        public string Created_at
        {
            get
            {
                return Convert.ToDateTime(created_at).ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                created_at = value;
            }
        }
        private string updated_at;
        public string Updated_at
        {
            get
            {
                return Convert.ToDateTime(updated_at).ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                updated_at = value;
            }
        }
    }
}
