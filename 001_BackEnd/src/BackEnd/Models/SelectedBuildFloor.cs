/*
 * A single selected guid.
 */
namespace Backend.Models
{
    public class SelectedBuildFloor
    {
        public string? SelectedGuid { get; set; }
    }
}
