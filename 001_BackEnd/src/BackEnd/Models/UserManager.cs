namespace Backend.Models
{
    /// <summary>
    /// A row of the account list.
    /// </summary>
    public class UserManagerList : Actor
    {
        public string Userinfo_guid { get; set; }
        public string Full_name { get; set; }
        public string Role_full_name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Account { get; set; }
        public byte Layer { get; set; }
    }

    /// <summary>
    /// One account as the edit form shows it.
    /// </summary>
    public class SimpleUser
    {
        public string Userinfo_guid { get; set; }
        public string Full_name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Account { get; set; }
        public string Role_guid { get; set; }
    }

    /// <summary>
    /// The account form posted to SaveUser; Id "0" adds a new account.
    /// </summary>
    public class SaveUserManager
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Account { get; set; }
        public string RoleId { get; set; }
        public string Phone { get; set; }
    }
}
