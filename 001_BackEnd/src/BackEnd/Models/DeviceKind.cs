/*
 * Display settings for one kind of device, identified by building, system, floor and name tags,
 * with an image. Normal, close and error states each have the same group of fields: label text,
 * the watched point's guid, name, column and value, a colour, and a byte flashing flag.
 * PostDeviceKind carries the same fields as form input, except the point names.
 */
namespace Backend.Models
{
    public class DeviceKind
    {
        public string? Device_kind_guid { get; set; }
        public string? Device_building_tag { get; set; }
        public string? Device_system_tag { get; set; }
        public string? Device_floor_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_image { get; set; }
        public string? Device_normal_text { get; set; }
        public string? Device_normal_point_guid { get; set; }
        public string? Device_normal_point_name { get; set; }
        public string? Device_normal_point_col { get; set; }
        public string? Device_normal_point_value { get; set; }
        public string? Device_normal_color { get; set; }
        public byte Device_normal_flashing { get; set; }
        public string? Device_close_text { get; set; }
        public string? Device_close_point_guid { get; set; }
        public string? Device_close_point_name { get; set; }
        public string? Device_close_point_col { get; set; }
        public string? Device_close_point_value { get; set; }
        public string? Device_close_color { get; set; }
        public byte Device_close_flashing { get; set; }
        public string? Device_error_text { get; set; }
        public string? Device_error_point_guid { get; set; }
        public string? Device_error_point_name { get; set; }
        public string? Device_error_point_col { get; set; }
        public string? Device_error_point_value { get; set; }
        public string? Device_error_color { get; set; }
        public byte Device_error_flashing { get; set; }
        /// <summary>
        /// Only the error state has this flag; the normal and close groups have no counterpart.
        /// </summary>
        public byte Device_error_independent { get; set; }
    }
}
