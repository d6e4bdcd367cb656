/*
 * Master device entry with building and name tags, a number, full name and icon, plus Actor's
 * audit fields.
 */
namespace Backend.Models
{
    public class DeviceMaster : Actor
    {
        public string? Device_master_guid { get; set; }
        public string? Device_building_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_master_number { get; set; }
        public string? Device_master_full_name { get; set; }
        public string? Device_master_icon { get; set; }
    }
}
