/*
 * Device check filter with building tag, system tag, system category and an abnormal value, all
 * strings.
 */
namespace Backend.Models
{
    public class PostDeviceCheckFilter
    {
        public string? Building_tag { get; set; }
        public string? System_tag { get; set; }
        public string? System_category { get; set; }
        public string? Abnormal { get; set; }
    }
}
