/*
 * Marker attribute with no members, allowed once on each property or field.
 */
namespace App.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field, AllowMultiple = false)]
    [H6iGViWYgxBsI8g9iu7.yyeyoPWquRtku0FLwaN]
    internal sealed class SignedFieldAttribute : System.Attribute
    {
    }
}
