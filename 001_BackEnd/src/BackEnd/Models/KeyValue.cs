/*
 * Name/value pairs: KeyValue holds a string value, and CheckBox holds an integer value.
 */
namespace Backend.Models
{
    public class KeyValue
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
    }

    public class CheckBox
    {
        public int Value { get; set; }
        public string? Name { get; set; }
    }
}
