/*
 * User account row that inherits Actor fields. It links to a role through Role_guid, holds
 * account, password and contact fields, and exposes its byte Status as text through StatusText.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class UserInfo : Actor
    {
        public string Userinfo_guid { get; set; }
        public byte Deleted { get; set; }
        public byte Status { get; set; }
        public string StatusText
        {
            // Status 0 maps to a suspended label and 1 to a normal label; any other byte throws
            // KeyNotFoundException, and the dictionary is rebuilt on every read.
            get {
                var binaryDic = new Dictionary<int, string>() { 
                    {0, "停權" },
                    {1, "正常" },
                };
                return binaryDic[Status];
            }
        }
        public string Role_guid { get; set; }
        public string Full_name { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string Tel { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
