/*
 * Device number paired with a 3D coordinate string and an integer forge_dbid.
 */
namespace Backend.Models
{
    public class ImportDevForCoo
    {
        public string? device_number { get; set; }
        public string? device_coordinate_3d { get; set; }

        public int forge_dbid { get; set; }
    }
}
