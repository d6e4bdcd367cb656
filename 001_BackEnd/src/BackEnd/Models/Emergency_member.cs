/*
 * Emergency member with the same fields as EmergencyContact. Its table subclass adds the grouping
 * and department names in snake_case, where EmergencyContactTable uses camelCase.
 */
namespace Backend.Models
{
    public class Emergency_member
    {
        public string? emergency_member_guid { get; set; }
        public int grouping { get; set; }
        public string? full_name { get; set; }
        public int department { get; set; }
        public string? phone { get; set; }
        public string? lineid { get; set; }
        public string? email { get; set; }
    }
    public class Emergency_member_table : Emergency_member
    {
        public string? grouping_name { get; set; }
        public string? department_name { get; set; }
    }
}
