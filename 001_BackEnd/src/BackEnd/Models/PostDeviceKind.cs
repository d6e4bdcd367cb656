/*
 * Form for a device kind. It has DeviceKind's fields except the three point names, plus
 * InitDeviceName and an image upload beside the stored image name. Each of the normal, close and
 * error states has its text, point guid, column, value, colour and flashing byte, and the error
 * state also has an independent flag.
 */
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class PostDeviceKind
    {
        public string? Device_kind_guid { get; set; }
        public string? Device_building_tag { get; set; }
        public string? Device_system_tag { get; set; }
        public string? Device_floor_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_image { get; set; }
        public string? InitDeviceName { get; set; }
        /// <summary>
        /// ASP.NET Core fills this only from multipart form data.
        /// </summary>
        public IFormFile? Device_image_file { get; set; }
        public string? Device_normal_text { get; set; }
        public string? Device_normal_point_guid { get; set; }
        public string? Device_normal_point_col { get; set; }
        public string? Device_normal_point_value { get; set; }
        public string? Device_normal_color { get; set; }
        /// <summary>
        /// The flashing values bind as bytes, so a form value outside 0 to 255 or not numeric adds
        /// a model-state error.
        /// </summary>
        public byte Device_normal_flashing { get; set; }
        public string? Device_close_text { get; set; }
        public string? Device_close_point_guid { get; set; }
        public string? Device_close_point_col { get; set; }
        public string? Device_close_point_value { get; set; }
        public string? Device_close_color { get; set; }
        public byte Device_close_flashing { get; set; }
        public string? Device_error_text { get; set; }
        public string? Device_error_point_guid { get; set; }
        public string? Device_error_point_col { get; set; }
        public string? Device_error_point_value { get; set; }
        public string? Device_error_color { get; set; }
        public byte Device_error_flashing { get; set; }
        public byte Device_error_independent { get; set; }
    }
}
