/*
 * Staged device row with its tag segments, number, layer-3 category, a single disaster value and a
 * device guid.
 */
namespace Backend.Models
{
    public class Device_import_ckeck_temp_replace
    {
        public string? Device_building_tag { get; set; }
        public string? Device_system_tag { get; set; }
        public string? Device_floor_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_serial_tag { get; set; }
        public string? Device_number { get; set; }
        public string? Device_system_category_layer3 { get; set; }
        public string? Device_disaster { get; set; }
        public string? Device_guid { get; set; }
    }
}
