/*
 * One row per disaster, building, floor, layer-2 and layer-3 combination, with device_amount as
 * its count.
 */
namespace Backend.Models
{
    public class DeviceGroup
    {
        public int id { get; set; }
        public string? device_disaster { get; set; }
        public string? device_building_tag { get; set; }
        public string? device_floor_tag { get; set; }
        public string? device_system_category_layer2 { get; set; }
        public string? device_system_category_layer3 { get; set; }
        public int device_amount { get; set; }
    }
}
