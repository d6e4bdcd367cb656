/*
 * Rescue device upload: the file, a kind byte and a building.
 */
using Microsoft.AspNetCore.Http;

namespace Backend.Models
{
    public class ImportRescueDevice
    {
        public IFormFile? import_file { get; set; }
        public byte kind { get; set; }
        public string? building { get; set; }
    }
}
