/*
 * Small file-system helpers: CreateFolder makes sure a directory exists, optionally emptying it
 * first, and DeleteFile removes a file only if it is there.
 */
using System.IO;

namespace Backend.Models
{
    public class FolderFunction
    {
        public void CreateFolder(string folderPath, int type)
        {
            DirectoryInfo folder = new DirectoryInfo(folderPath);
            if (folder.Exists)
            {
                // Type 1 deletes the folder with all its contents and recreates it empty; any
                // other value keeps existing contents, since Create on an existing directory does
                // nothing.
                if (type == 1)
                {
                    folder.Delete(true);
                }
                folder.Create();
            }
            else
            {
                folder.Create();
            }
        }

        public void DeleteFile(string filePath)
        {
            System.IO.FileInfo file = new System.IO.FileInfo(filePath);
            if (File.Exists(filePath))
            {
                file.Delete();
            }
        }
    }
}
