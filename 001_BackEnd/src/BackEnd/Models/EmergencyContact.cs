/*
 * Emergency contact with numeric grouping and department ids, name, phone, LINE id and email.
 */
namespace Backend.Models
{
    public class EmergencyContact
    {
        public string? emergency_member_guid { get; set; }
        public int grouping { get; set; }
        public string? full_name { get; set; }
        public int department { get; set; }
        public string? phone { get; set; }
        public string? lineid { get; set; }
        public string? email { get; set; }
    }
    /// <summary>
    /// Table form adding the display names of the numeric grouping and department ids.
    /// </summary>
    public class EmergencyContactTable : EmergencyContact
    {
        public string? groupingName { get; set; }
        public string? departmentName { get; set; }
    }
}
