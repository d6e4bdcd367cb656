/*
 * Guid and location of a fire extinguisher to save.
 */
namespace Backend.Models
{
    public class SaveFireExtinguisher
    {
        public string? guid { get; set; }
        public string? location { get; set; }
    }
}
