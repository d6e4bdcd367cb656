/*
 * VariableInfo extends Variable with an id, remark, priority, parent id, uploaded file and
 * extension. PostVariableInfoFilter carries the selected system type.
 */
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class VariableInfo : Variable
    {
        public int id { get; set; }
        public string? system_remark { get; set; }
        public int system_priority { get; set; }
        public int system_parent_id { get; set; }
        public IFormFile? file { get; set; }
        public string? extName { get; set; }
    }

    public class PostVariableInfoFilter
    {
        public string? SelectedSystemType { get; set; }
    }
}
