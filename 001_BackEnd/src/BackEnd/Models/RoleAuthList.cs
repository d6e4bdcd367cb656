/*
 * Role permission rows and the request shapes used to filter, save and delete them. RoleAuthList
 * joins a role's guid and name to an auth code, its page names and a building name, and turns the
 * numeric AuthType into a label. PostSaveRoleAuth carries one role id with a list of checked auth
 * codes. PostDeleteRoleAuth names a single role and code pair.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class RoleAuthList : Actor
    {
        public string Role_guid { get; set; }
        public string AuthCode { get; set; }        
        public string Role_full_name { get; set; }
        public int AuthType { get; set; }
        public string AuthTypeText
        {
            // Only 1 (front end) and 2 (back end) are mapped; any other AuthType makes the indexer
            // throw KeyNotFoundException. The dictionary is rebuilt on every read.
            get {
                var authTypeDic = new Dictionary<int, string>() { { 1, "前台" },
                    { 2, "後台" }};
                return authTypeDic[AuthType];
            }
        }
        public string MainName { get; set; }
        public string SubName { get; set; }
        public string Building_full_name { get; set; }
    }

    public class PostRoleAuthFilter
    {
        public string SelectedRoleId { get; set; }
        public string SelectedAuthType { get; set; }
        public string SelectedBuild { get; set; }
    }

    public class AuthPage
    {
        public string AuthCode { get; set; }
        public string MainName { get; set; }
        public string SubName { get; set; }
    }

    public class PostSaveRoleAuth
    {
        public string SelectedRoleId { get; set; }
        public List<string> SaveCheckAuth { get; set; }
    }

    public class PostDeleteRoleAuth
    {
        public string RoleId { get; set; }
        public string AuthCode { get; set; }        
    }

    public class Auth_page
    {
        public string AuthCode { get; set; }
        public byte AuthType { get; set; }
        public string MainName { get; set; }
        public string SubName { get; set; }
        public string building_guid { get; set; }
        public string ShowView { get; set; }
        public string created_at { get; set; }
    }
}
