/*
 * Device edit form with name, separate x and y coordinate strings, disaster list, IP and port,
 * whereas Device keeps a single coordinate string.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class PostDeviceInfoEdit
    {
        public string? Device_guid { get; set; }
        public string? Full_name { get; set; }
        public string? Device_coordinate_x { get; set; }
        public string? Device_coordinate_y { get; set; }
        public List<string>? Device_disasters { get; set; }
        public string? Device_ip { get; set; }
        public string? Device_port { get; set; }
    }
}
