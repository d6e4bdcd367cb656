/*
 * Table row of a rescue device, which adds a building guid to RescueDevice's fields.
 */
namespace Backend.Models
{
    public class RescueDeviceTable
    {
        public string? rescue_device_guid { get; set; }
        public string? rescue_device_id { get; set; }
        public string? building_guid { get; set; }
        public string? floor_guid { get; set; }
        public string? floor_name { get; set; }
        public string? location { get; set; }
    }
}
