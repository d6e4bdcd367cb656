/*
 * Emergency step setting with priority, numeric big-setting id, name, action text, link text and
 * URL, and a not_answer byte. EmergencySettingTable adds the big-setting name, and
 * EmergencyitemWithguid adds an item guid.
 */
namespace Backend.Models
{
    public class EmergencySetting
    {
        public string? emergency_guid { get; set; }
        public int priority { get; set; }
        public int big_setting { get; set; }
        public string? full_name { get; set; }
        public string? set_doing { get; set; }
        public string? url_text { get; set; }
        public string? url_link { get; set; }
        public byte not_answer { get; set; }
    }

    public class EmergencySettingTable : EmergencySetting
    {
        public string? big_setting_name { get; set; }
    }

    public class EmergencyitemWithguid : EmergencySettingTable
    {
        public string? emergency_item_guid { get; set; }

    }
}
