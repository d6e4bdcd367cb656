/*
 * Role shape that carries only the full name.
 */
namespace Backend.Models
{
    public class SimpleRole
    {
        public string Full_name { get; set; }
    }
}
