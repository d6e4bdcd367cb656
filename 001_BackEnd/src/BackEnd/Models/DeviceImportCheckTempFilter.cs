/*
 * Nested filter over staged devices. A building tag holds system tags, each system tag holds floor
 * tags, and each floor tag holds a list of name tags.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class DeviceImportCheckTempFilter
    {
        public string? Device_building_tag { get; set; }
        public List<ImportTempDeviceSystemTag>? Device_system_tags { get; set; }
    }

    public class ImportTempDeviceSystemTag
    {
        public string? Device_system_tag { get; set; }
        public List<ImportTempDeviceFloorTag>? Device_floor_tags { get; set; }
    }

    public class ImportTempDeviceFloorTag
    {
        public string? Device_floor_tag { get; set; }
        public List<string>? Device_name_tags { get; set; }
    }
}
