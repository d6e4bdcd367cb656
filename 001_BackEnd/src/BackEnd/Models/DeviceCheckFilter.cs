/*
 * Filter tree for device checks: a building tag and amount, under which each system tag lists its
 * categories.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class DeviceCheckFilter
    {
        public string? Building_tag { get; set; }
        public int Building_amount { get; set; }
        public List<DeviceCheckSystemTag>? System_tags { get; set; }
    }

    public class DeviceCheckSystemTag
    {
        public string? System_tag { get; set; }
        public List<string>? System_categories { get; set; }
    }
}
