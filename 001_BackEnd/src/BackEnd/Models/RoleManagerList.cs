/*
 * Role row with its guid, name and byte Layer value, plus fields inherited from Actor.
 */
namespace Backend.Models
{
    public class RoleManagerList : Actor
    {
        public string Role_guid { get; set; }
        public string Full_name { get; set; }
        public byte Layer { get; set; }
    }
}
