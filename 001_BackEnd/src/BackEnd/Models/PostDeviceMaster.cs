/*
 * Device master form: building and name tags, number, full name and an uploaded icon file.
 */
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class PostDeviceMaster
    {
        public string? Device_master_guid { get; set; }
        public string? Device_building_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_master_number { get; set; }
        public string? Device_master_full_name { get; set; }
        public IFormFile? Device_master_icon_file { get; set; }
    }
}
