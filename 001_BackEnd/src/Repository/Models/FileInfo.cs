namespace Repository.Models
{
    /// <summary>
    /// A file handed to a background upload task.
    /// </summary>
    public class FileInfo
    {
        public string Folder { get; set; }
        public string OriginalFileName { get; set; }
        public string FileName { get; set; }
        public string File { get; set; }
    }
}
