/*
 * Device number, point name and a combined string, each stored separately with nothing deriving
 * one from the others.
 */
namespace Backend.Models
{
    public class DeviceNumberPoint
    {
        public string? DeviceNumber { get; set; }
        public string? Point { get; set; }
        public string? FullDeviceNumberPoint { get; set; }
    }

}
