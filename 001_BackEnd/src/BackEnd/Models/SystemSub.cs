/*
 * Sub system row linked to its main system through Main_system_guid, with its own Deleted marker,
 * name and Priority.
 */
namespace Backend.Models
{
    public class SystemSub : Actor
    {
        public string Sub_system_guid { get; set; }
        public string Main_system_guid { get; set; }
        public byte Deleted { get; set; }
        public string Full_name { get; set; }
        public int Priority { get; set; }
    }
}
