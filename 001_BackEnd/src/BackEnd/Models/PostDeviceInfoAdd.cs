/*
 * Device add request. It gives the building, main and sub system and floor tags, plus both a list
 * of selected devices and an optional uploaded file. Each selected device carries a number,
 * layer-3 category and disaster string.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class PostDeviceInfoAdd
    {
        public string? Building_tag { get; set; }
        public string? Main_system_tag { get; set; }
        public string? Sub_system_tag { get; set; }
        public string? Floor_tag { get; set; }
        public List<SelcectedDeviceAdd>? SelectedDevices { get; set; }
        /// <summary>
        /// Bound only from multipart form data; a JSON body leaves it null.
        /// </summary>
        public IFormFile? SelectedDevicesFile { get; set; }
    }

    public class SelcectedDeviceAdd
    {
        public string? Device_number { get; set; }
        public string? Device_system_category_layer3 { get; set; }
        public string? Device_disasters { get; set; }
    }
}
