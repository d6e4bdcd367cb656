/*
 * Turns an absolute source file path into one relative to the directory of an output file, always
 * written with backslashes. The output directory is climbed one ".." at a time until the source
 * lies below it or the root is reached. The result is an empty string when either that directory
 * or the source file does not exist.
 */
using System;
using System.IO;

namespace _3S.RtsConfigurator.Backend
{
  internal class Relative
  {
    //generate the relative path
    internal static string GenerateRelativePath(string stSaveFileName,
                                              string stSourceFileName)
    {
      string result = "";

      // Paths are lowered only where the file system ignores case (Windows); the result is in
      // Windows notation everywhere.
      bool bWindows = Path.DirectorySeparatorChar == '\\';

      //get saveDirectory
      DirectoryInfo saveDirectory = new DirectoryInfo(
                       new FileInfo(bWindows ? stSaveFileName.ToLower() : stSaveFileName).DirectoryName);

      FileInfo sourceDirectory = new FileInfo(bWindows ? stSourceFileName.ToLower() : stSourceFileName);

      int count = 0;

      //does directories exist?
      if (saveDirectory.Exists && sourceDirectory.Exists)
      {
        string stTmpDir = "";
        // The loop also stops once climbing no longer changes FullName, which happens at the root.
        while (!sourceDirectory.FullName.StartsWith(WithSeparator(saveDirectory.FullName)) &&
              !stTmpDir.Equals(saveDirectory.FullName))
        {
          stTmpDir = saveDirectory.FullName;
          saveDirectory = new DirectoryInfo(saveDirectory.FullName + Path.DirectorySeparatorChar + "..");
          count++;
        }

        int startIndex = 0;

        // E.g. directory "c:\p\out" and source "c:\p\src\a.c" need one climb to "c:\p". That gives
        // "..\" plus "\src\a.c", which is cleaned below to "..\src\a.c".
        if (sourceDirectory.FullName.StartsWith(WithSeparator(saveDirectory.FullName)))
        {
          startIndex = saveDirectory.FullName.Length;

          for (; count > 0; count--)
          {
            result += "..\\";
          }
        }

        result += sourceDirectory.FullName.Substring(startIndex).Replace(Path.DirectorySeparatorChar, '\\');
      }

      if (result.IndexOf("\\\\") > 0)
      {
        result = result.Replace("\\\\", "\\");
      }

      if (result.IndexOf('\\') == 0 && result.Length > 0)
      {
        result = result.Substring(1);
      }

      return result;
    }

    //ensure a directory path ends with exactly one separator
    private static string WithSeparator(string path)
    {
      // The trailing separator keeps "c:\pa" from counting as below "c:\p".
      return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    }
  }
}
