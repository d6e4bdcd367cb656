/*
 * Rescue device with id, floor guid and name, and location.
 */
namespace Backend.Models
{
    public class RescueDevice
    {
        public string? rescue_device_guid { get; set; }
        public string? rescue_device_id { get; set; }
        public string? floor_guid { get; set; }
        public string? floor_name { get; set; }
        public string? location { get; set; }
    }
}
