/*
 * Building, list of floors and kind byte used to select rescue devices.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class RescueDeviceTableUse
    {
        public string? build { get; set; }
        public List<string>? floors { get; set; }
        public byte kind { get; set; }
    }
}
