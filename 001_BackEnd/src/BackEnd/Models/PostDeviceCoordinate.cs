/*
 * Coordinate string posted with a device guid and a device node guid.
 */
namespace Backend.Models
{
    public class PostDeviceCoordinate
    {
        public string? Device_guid { get; set; }
        public string? Device_node_guid { get; set; }
        public string? Coordinate { get; set; }
    }
}
