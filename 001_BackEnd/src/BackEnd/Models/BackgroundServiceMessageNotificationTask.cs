/*
 * Row model for a queued notification: recipient contact fields, subject and message text, a
 * send-method byte, a repeat count and a completion byte. The three timestamp properties keep
 * whatever string they are given and reformat it on every read through Convert.ToDateTime into
 * "yyyy-MM-dd HH:mm:ss".
 */
using System;

namespace Backend.Models
{
    public class BackgroundServiceMessageNotificationTask
    {
        public int Id { get; set; }
        public byte Task_type { get; set; } //發送方式 enum MessageNotificationTask_type{ Email = 1,Line = 2,Phone = 3}
        public string Recipient_name { get; set; }
        public string Recipient_phone { get; set; }
        public string Recipient_email { get; set; }
        public string Line_token { get; set; }
        public string Email_subject { get; set; }
        public string Message_content { get; set; }
        public int Repeat_times { get; set; }
        public byte Is_complete { get; set; }
        private string complete_at;

        public string Complete_at
        {
            get
            {
                // Convert.ToDateTime returns DateTime.MinValue for a null string, so an unset
                // field reads back as "0001-01-01 00:00:00". A string that cannot be parsed in the
                // current culture throws FormatException when the property is read, not when it is
                // set.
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
