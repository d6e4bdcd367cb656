/*
 * One logged operator action: controller, action, parameter text, creator, and a created_at kept
 * as a raw string, unlike Actor.
 */
namespace Backend.Models
{
    public class OperatorLog
    {
        public int id { get; set; }
        public string? controller_name { get; set; }
        public string? action_name { get; set; }
        public string? parameter { get; set; }
        public string? created_by { get; set; }
        public string? created_at { get; set; }
    }
}
