/*
 * Named point on a device, linked by Device_guid, with a coordinate and sort priority.
 */
namespace Backend.Models
{
    public class DeviceNode : Actor
    {
        public string? Device_node_guid { get; set; }
        public string? Device_guid { get; set; }
        public string? Device_node_full_name { get; set; }
        public string? Device_node_coordinate { get; set; }
        public int Priority { get; set; }
    }
}
