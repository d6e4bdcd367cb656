/*
 * Emergency record types. The post carries a disaster, building, type and date range. An event
 * ties a disaster id to a device and a building, and its table form adds their names. An item
 * records its step settings, a finished flag and a reason, with Actor's audit fields.
 */
namespace Backend.Models
{
    public class EmergencyRecord
    {
       
    }
    public class EmergencyRecordEventPost
    {
        public int selectaDisaster { get; set; }
        public string? selectaBuild { get; set; }
        public int selectaType { get; set; }
        /// <summary>
        /// The date range arrives as one string and is not split into a start and an end here.
        /// </summary>
        public string? dateranger { get; set; }
    }
    public class EmergencyRecordEvent : Actor
    {
        public string? emergency_event_guid { get; set; }
        public int disaster { get; set; }
        public string? device_guid { get; set; }
        public string? building_guid { get; set; }
        public byte type { get; set; }
    }
    public class EmergencyRecordEventTable : EmergencyRecordEvent
    {
        public string? disaster_name { get; set; }
        public string? device_name { get; set; }
        public string? building_name { get; set; }
    }
    public class EmergencyRecordItem : Actor
    {
        public string? emergency_item_guid { get; set; }
        public string? big_setting { get; set; }
        public string? step_setting { get; set; }
        public byte finished { get; set; }
        public string? reason { get; set; }
    }
}
