/*
 * Response envelope: a code string and a list of equipment entries with id, name, type and alive
 * flag.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class EquipmentResponse
    {
        public string? Code { get; set; }
        public List<EquipmentPayload>? Payload { get; set; }
    }
    public class EquipmentPayload
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Type { get; set; }
        public bool Alive { get; set; }
    }

}
