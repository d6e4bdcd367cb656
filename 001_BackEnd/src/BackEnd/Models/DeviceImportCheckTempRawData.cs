/*
 * Flat staged-device row whose building, system, floor and name tags supply the levels
 * DeviceImportCheckTempFilter nests, plus serial, number and category.
 */
namespace Backend.Models
{
    public class DeviceImportCheckTempRawData
    {
        public string? Device_building_tag { get; set; }
        public string? Device_system_tag { get; set; }
        public string? Device_floor_tag { get; set; }
        public string? Device_name_tag { get; set; }
        public string? Device_serial_tag { get; set; }
        public string? Device_number { get; set; }
        public string? Device_system_category_layer3 { get; set; }
    }
}
