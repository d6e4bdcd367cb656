/*
 * Main system row: guid, byte Deleted marker, name, integer Priority and Code, plus fields
 * inherited from Actor.
 */
namespace Backend.Models
{
    public class SystemMain : Actor
    {
        public string Main_system_guid { get; set; }
        public byte Deleted { get; set; }
        public string Full_name { get; set; }
        public int Priority { get; set; }
        public string Code { get; set; }
    }
}
