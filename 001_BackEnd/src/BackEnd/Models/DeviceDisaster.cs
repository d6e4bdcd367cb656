/*
 * One disaster link of a device: an id with a system type and value.
 */
namespace Backend.Models
{

    public class DeviceDisaster
    {
        public int Id { get; set; }
        public string? Device_system_type { get; set; }
        public string? Device_system_value { get; set; }
    }
}
