/*
 * Request pairing a tag name with a new name and a byte selecting a table.
 */
namespace Backend.Models
{
    public class ChangeName
    {
        public string? TagName { get; set; }
        public string? ChangeN { get; set; }
        public byte ChooseTable { get; set; }
    }
}
