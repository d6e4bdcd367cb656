/*
 * Data shapes for device items and for small request and result objects built from their fields.
 * Device_item carries one item's area, building, system and name tags, a point, a unit and numeric
 * display and control flags. The other classes pair a few of these fields, or a reason with a
 * flag, for passing between layers.
 */
namespace Backend.Models
{
    public class Device_item : Actor
    {

        public int id { get; set; }
        public string device_item_guid { get; set; }
        public string device_area_tag { get; set; }

        public string device_building_tag { get; set; }

        public string device_system_tag { get; set; }

        public string device_name_tag { get; set; }

        public string full_name { get; set; }

        public string points { get; set; }
        public string unit { get; set; }

        /// <summary>
        /// These flags are bytes, and is_show_history is an int, so values come through as numbers
        /// rather than booleans.
        /// </summary>
        public byte is_show { get; set; }

        public byte is_show_riserDiagram { get; set; }

        public byte is_controll { get; set; }
        public byte is_bool { get; set; }
        public byte is_link { get; set; }
        public int is_show_history { get; set; }


    }
    public class Checksame
    {
        public int id { get; set; }
        public string subId { get; set; }

        public string points { get; set; }
    }

    /// <summary>
    /// Groups the three tag fields that Device_item also carries.
    /// </summary>
    public class Tags
    {
        public string device_building_tag { get; set; }

        public string device_system_tag { get; set; }

        public string device_name_tag { get; set; }
    }

    /// <summary>
    /// Pairs a boolean outcome with a text reason.
    /// </summary>
    public class Deletebool
    {
        public string Reason { get; set; }
        public bool Delete { get; set; }
    }
    public class GetCheckName
    {

        public string msname { get; set; }

        public string bname { get; set; }

        public string subname { get; set; }

        public string device_name_tag { get; set; }

    }
    public class guidandsubguid
    {
        public string guid { get; set; }
        public string subguid { get; set; }
    }
}
