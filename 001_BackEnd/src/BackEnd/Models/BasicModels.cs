/*
 * Two flat records. MyUserInfo holds a user's status, contact details, role guid, layer and a list
 * of view names. MyCompany holds a company's id, status, name and logo.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class MyUserInfo
    {
        public string? Userinfo_guid { get; set; }
        public byte Status { get; set; }
        public string? Full_name { get; set; }
        public string? Phone { get; set; }
        public string? Tel { get; set; }
        public string? Email { get; set; }
        public string? role_guid { get; set; }
        public byte Layer { get; set; }
        public List<string>? ShowView { get; set; }
    }

    public class MyCompany
    {
        public int Id { get; set; }
        public byte Status { get; set; }
        public string? Name { get; set; }
        private string? logo { get; set; }
        public string? Logo { get; set; }
    }
}
