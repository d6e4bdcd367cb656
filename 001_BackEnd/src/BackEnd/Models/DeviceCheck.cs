/*
 * Result of checking devices: an amount plus one table row per device. Each row places the
 * check-temp number, layer-3 category and disaster key beside the stored device's values, with a
 * byte flag for each of the three compared fields.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class DeviceCheck
    {
        /// <summary>
        /// Set independently of DeviceCheckTableList, so it need not equal that list's count.
        /// </summary>
        public int DeviceCheckAmount { get; set; }
        public List<DeviceCheckTable>? DeviceCheckTableList { get; set; }
    }

    public class DeviceCheckTable
    {
        public string? Check_temp_device_number { get; set; }
        public string? Check_temp_device_system_category_layer3 { get; set; }
        public string? Check_temp_device_system_category_layer3_key { get; set; }
        public string? Check_temp_disaster_key { get; set; }
        public string? Device_number { get; set; }
        public string? Device_system_category_layer3 { get; set; }
        public string? Device_system_category_layer3_key { get; set; }
        public string? Device_disaster_type_text { get; set; }
        public string? Device_coordinate { get; set; }
        public byte Compare_device_number { get; set; }
        public byte Compare_system_category_layer3 { get; set; }
        public byte Compare_device_disaster { get; set; }
    }
}
