/*
 * Device list filter by building, system, name and floor tags.
 */
namespace Backend.Models
{
    public class PostDeviceFilter
    {
        public string? building_tag { get; set; }
        public string? device_system_tag { get; set; }
        public string? device_name_tag { get; set; }
        public string? device_floor_tag { get; set; }
    }
}
