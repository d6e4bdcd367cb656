/*
 * Ungrouped building, system and layer-3 category row, matching the levels DeviceCheckFilter
 * nests.
 */
namespace Backend.Models
{
    public class DeviceCheckFilterRawData
    {
        public string? Device_building_tag { get; set; }
        public string? Device_system_tag { get; set; }
        public string? Device_system_category_layer3 { get; set; }
    }
}
