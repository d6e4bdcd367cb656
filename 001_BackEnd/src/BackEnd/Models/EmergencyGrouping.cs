/*
 * SaveGrouping holds a group's id, priority, name, disaster and a verify byte. KeyValueID adds an
 * integer id to KeyValue's name and value.
 */
namespace Backend.Models
{
    public class EmergencyGrouping 
    {

    }
    public class SaveGrouping
    {
        public int id { get; set; }
        public int priority { get; set; }
        public string? name { get; set; }
        public string? disaster { get; set; }
        public byte verify { get; set; }
    }
    public class KeyValueID: KeyValue
    {
        public int id { get; set; }

    }
}
