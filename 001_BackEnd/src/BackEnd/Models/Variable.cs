/*
 * System variable: type, key and value, with Actor's audit fields.
 */
namespace Backend.Models
{
    public class Variable : Actor
    {
        public string? System_type { get; set; }
        public string? System_key { get; set; }
        public string? system_value { get; set; }
    }
}
