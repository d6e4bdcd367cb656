/*
 * Request and row shapes for emergency items and events. Emergencyitempost carries big_setting as
 * a string, while EmergencySetting holds it as an int. Eventpost carries a disaster, building and
 * type. Itempost carries an event guid, a choice byte and a reason. Eventitem is a display row
 * whose update time is reformatted on read.
 */
using System;

namespace Backend.Models
{
    public class Emergencyitempost
    {
        public string? emergency_guid { get; set; }
        public string? big_setting { get; set; }
        public string? step_setting { get; set; }
        public string? event_guid { get; set; }
        public byte make_item { get; set; }
    }
    public class Eventpost
    {
        public int disaster { get; set; }
        public string? build { get; set; }
        public byte type { get; set; }

    }
    public class Itempost
    {
        public string? eventguid { get; set; }
        public byte choose { get; set; }
        public string? reason { get; set; }
    }
    public class Eventitem
    {
        /// <summary>
        /// Private backing value for Updated_at; the getter parses and reformats it, so null reads
        /// as 0001-01-01 00:00:00 despite the nullable return type.
        /// </summary>
        private string? updated_at { get; set; }
        public string? big_setting { get; set; }
        public string? step_setting { get; set; }
        public byte finished { get; set; }
        public string? Updated_at
        {
            get { return (Convert.ToDateTime(updated_at)).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { updated_at = value; }
        }
        public string? reason { get; set; }
    }
    
}
