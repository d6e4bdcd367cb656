/*
 * Loosely typed device data: one name-to-value dictionary for the device and a list of such
 * dictionaries for its disasters.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class Device_replace_dict
    {
        public Dictionary<string, object>? Device_replace { get; set; }
        public List<Dictionary<string, object>>? Device_disaster_dicts { get; set; }
    }
}
