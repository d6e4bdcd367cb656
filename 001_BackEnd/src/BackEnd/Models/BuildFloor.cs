/*
 * Floor of a building, with its tag, name and sort priority. Its map can arrive as an uploaded
 * file or be held as a stored name and URL. A 3D model file is described by original name, saved
 * name and extension.
 */
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class BuildFloor : Actor
    {
        public string? Floor_guid { get; set; }
        public string? Building_guid { get; set; }
        public string? Building_tag { get; set; }
        public string? Full_name { get; set; }
        public string? InitMapName { get; set; }
        public string? MapUrl { get; set; }
        public string? Floor_map_name { get; set; }
        /// <summary>
        /// ASP.NET Core binds IFormFile only from multipart form data, so a JSON body leaves this
        /// null.
        /// </summary>
        public IFormFile? MapFile { get; set; }
        public int Priority { get; set; }
        public string? orgName_3D { get; set; }
        public string? saveName_3D { get; set; }
        public string? extName_3D { get; set; }
    }
}
