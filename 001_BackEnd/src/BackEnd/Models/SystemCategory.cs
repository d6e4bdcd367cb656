/*
 * Declares SystemCategory as a class with no members.
 */
namespace Backend.Models
{

    public class SystemCategory 
    {
    }
}
