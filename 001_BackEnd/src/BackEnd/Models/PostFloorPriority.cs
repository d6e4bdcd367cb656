/*
 * Floor reorder request: a list of floor guid and new priority pairs.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class PostFloorPriority
    {
        public List<FloorPriority>? FloorPriorities { get; set; }
    }

    public class FloorPriority
    {
        public string? Floor_guid { get; set; }
        public int Priority { get; set; }
    }
}
