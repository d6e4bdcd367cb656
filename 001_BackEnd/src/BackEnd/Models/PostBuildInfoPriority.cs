/*
 * Building reorder request: a list of guid, tag and new priority entries.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class PostBuildInfoPriority
    {
        public List<BuildInfoPriority>? BuildInfoPriorities { get; set; }
    }

    public class BuildInfoPriority
    {
        public string? Building_guid { get; set; }
        public string? Building_tag { get; set; }
        public int Priority { get; set; }
    }
}
