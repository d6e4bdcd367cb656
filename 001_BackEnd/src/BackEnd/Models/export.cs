/*
 * Export request: a list of group ids and a disaster.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class export
    {
        public List<int>? groupidlist { get; set; }
        public string? disaster { get; set; }
    }
}
