/*
 * Forgot-password form whose email is required, with a Chinese error message; DataType only marks
 * it as an email and does not check its format.
 */
using System.ComponentModel.DataAnnotations;

namespace Backend.Models
{
    public class ForgotPasswordViewModel
    {
        [Required(ErrorMessage = "信箱為必填欄位")]
        [DataType(DataType.EmailAddress)]
        public string? Email { get; set; }
    }
}
