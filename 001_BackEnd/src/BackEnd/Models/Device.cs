/*
 * Device record that carries its own values alongside the names of its building, main system, sub
 * system and floor. It also holds a coordinate string, number, model, category, image, display
 * colours, flashing setting and IP endpoint. Its disaster links and nodes are nested as lists.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class Device : Actor
    {
        public string? Device_guid { get; set; }
        public byte Deleted { get; set; }
        public byte Status { get; set; }
        public string? Building_guid { get; set; }
        public string? Building_full_name { get; set; }
        public string? Main_system_guid { get; set; }
        public string? Main_system_full_name { get; set; }
        public string? Sub_system_guid { get; set; }
        public string? Sub_system_full_name { get; set; }
        public string? Floor_guid { get; set; }
        public string? Floor_full_name { get; set; }
        public string? Device_coordinate { get; set; }
        public string? Device_full_name { get; set; }
        public string? Device_number { get; set; }
        public string? Device_model { get; set; }
        public string? Device_disaster_type_text { get; set; }
        public string? Device_system_category_layer3 { get; set; }
        public string? Device_image { get; set; }
        public string? Device_image_url { get; set; }
        public string? Device_close_color { get; set; }
        public string? Device_normal_color { get; set; }
        public string? Device_error_color { get; set; }
        public string? Device_flashing { get; set; }
        public string? Device_ip { get; set; }
        public string? Device_port { get; set; }
        /// <summary>
        /// Both child lists stay null unless something fills them, so readers must handle null as
        /// well as empty.
        /// </summary>
        public List<DeviceDisaster>? Device_disasters { get; set; }
        public List<DeviceNode>? Device_nodes { get; set; }
    }
}
