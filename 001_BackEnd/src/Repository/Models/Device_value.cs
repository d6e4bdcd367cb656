namespace Repository.Models
{
    /// <summary>
    /// One point read from the Niagara station: its value and the tag and point names split from it.
    /// </summary>
    public class Device_value
    {
        public string value { get; set; }
        public string tag_name { get; set; }
        public string point_name { get; set; }
        public string building { get; set; }
    }
}
