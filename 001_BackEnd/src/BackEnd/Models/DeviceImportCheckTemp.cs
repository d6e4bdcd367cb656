/*
 * Staged device row awaiting a check. It holds its building, system, floor, name and serial tags,
 * full number, disaster keys and text, and layer-3 category, along with Actor's audit fields.
 */
namespace Backend.Models
{
    public class DeviceImportCheckTemp : Actor
    {
        public string? Device_building_tag { get; set; }
        public string? Device_system_tag { get; set; }
        public string? Device_floor_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_serial_tag { get; set; }
        public string? Device_number { get; set; }
        /// <summary>
        /// A single string here, whereas Device holds disasters as a list of DeviceDisaster.
        /// </summary>
        public string? Device_disasters { get; set; }
        public string? Device_disaster_type_text { get; set; }
        public string? Device_system_category_layer3 { get; set; }
    }
}
