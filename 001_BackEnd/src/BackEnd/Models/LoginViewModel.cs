/*
 * Login form that requires an account and a password, each with its own Chinese error message; the
 * password is marked for password input.
 */
using System.ComponentModel.DataAnnotations;

namespace Backend.Models
{
    public class LoginViewModel
    {
        [Required(ErrorMessage = "帳號為必填欄位")]
        public string? Account { get; set; }

        [Required(ErrorMessage = "密碼為必填欄位")]
        [DataType(DataType.Password)]
        public string? Password { get; set; }
    }
}
