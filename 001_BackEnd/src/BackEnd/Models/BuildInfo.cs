/*
 * Building record with tag, name, priority, IP endpoint, floor count and an optional 3D model,
 * given as an uploaded file or as stored names plus an urn.
 */
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class BuildInfo : Actor
    {
        public int Priority { get; set; }
        public string? building_tag { get; set; }
        public string? Building_guid { get; set; }
        public string? Full_name { get; set; }
        public string? Ip_address { get; set; }
        public string? Ip_port { get; set; }
        public string? Ip_address_port { get { return Ip_address + ":" + Ip_port; } }
        public byte FloorNum { get; set; }
        public IFormFile? Map3dFile { get; set; }
        public string? orgName_3D { get; set; }
        public string? saveName_3D { get; set; }
        public string? extName_3D { get; set; }
        public string? urn_3D { get; set; }
    }
}
