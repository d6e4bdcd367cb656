/*
 * Id and name pair for a role.
 */
namespace Backend.Models
{
    public class PostRole
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
