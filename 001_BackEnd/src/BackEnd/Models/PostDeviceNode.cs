/*
 * Device node form with guids, name and separate x and y coordinate strings.
 */
namespace Backend.Models
{
    public class PostDeviceNode
    {
        public string? Device_node_guid { get; set; }
        public string? Device_guid { get; set; }
        public string? Full_name { get; set; }
        public string? Device_node_coordinate_x { get; set; }
        public string? Device_node_coordinate_y { get; set; }
    }
}
