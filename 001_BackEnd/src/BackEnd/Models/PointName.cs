/*
 * Point names of the normal, close and error states, matching DeviceKind's fields.
 */
namespace Backend.Models
{
    public class PointName
    {
        public string? Device_normal_point_name { get; set; }
        public string? Device_close_point_name { get; set; }
        public string? Device_error_point_name { get; set; }
    }
}
