/*
 * Copies every distinct source file of the active components into a folder named after the project
 * base path plus "_Sources", keeping each copy's creation and last-write times. The folder is
 * created only when the project's directory exists. Files are placed flat under their own names,
 * so a later file with the same name replaces an earlier one. Files whose name contains the
 * project's OS postfix trigger a Yes/No message box before an existing copy is replaced, while all
 * others are overwritten silently. Missing source files are skipped without notice, and files
 * whose copy throws are listed on the console at the end.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
  /// <summary>
  ///   This Backend copies all sourcefiles which are used in the proejct in this folder.
  /// </summary>
  public class CopyCSourceFiles : IBackend
  {
    private string _stName        = "CopyCSourceFiles";
    private string _stDescription = "Galrirex copies all used c sourcefiles to a folder parallel to the project file";

    public string GetName()
    {
      return _stName;
    }

    public string GetDescription()
    {
      return _stDescription;
    }

    public void CreateOutput(string stFile, FrontendHandler frontend)
    {
      //get sourcefile path
      string stPath        = "";
      // E.g. the base path "C:\p\plc" gives the folder "C:\p\plc_Sources".
      string stSourcePath  = stFile + "_Sources";

      if (!(stFile.Equals(String.Empty)))
      {
        //get project path
        stPath = stFile.Substring(0, stFile.LastIndexOf(Path.DirectorySeparatorChar));

        //control if path exists
        if(Directory.Exists(stPath))
        {
          //is there already a sourcefile folder?
          if(!Directory.Exists(stSourcePath))
          {
            //no: create the directory
            Directory.CreateDirectory(stSourcePath);
          }
        }
      }
      else
      {
        Console.WriteLine("Error while copy files.The foldername is not valid");
        return;
      }
      //get all sourcefiles
      ComponentCollection compList = frontend.Components;
      // Holds full paths from all active components, so a file shared by several components
      // appears once per component until it is deduplicated below.
      ArrayList sourceFilesList   = new ArrayList();

      //find all used sourcefiles
      foreach(ComponentName compName in compList.GetComponentNames())
      {
        if(compList.Active(compName))
        {
          ComponentParameters compParam = compList.Get(compName);

          foreach(SourceFile sourceFile in compParam.SourceFiles)
          {
            sourceFilesList.Add(sourceFile.FullFileName);
          }
        }
      }
      //sort SrcFiles
      sourceFilesList.Sort();

      //delete duplicated files
      for(int i = sourceFilesList.Count - 1; i > 0; i--)
      {
        // After sorting, equal paths sit next to each other, and walking backwards means RemoveAt
        // never disturbs unvisited indices. E.g. with [a, a, b], i=2 keeps b and i=1 drops the
        // second a, leaving [a, b]. The comparison is exact, so paths that differ only in case
        // both stay.
        if(sourceFilesList[i-1].Equals(sourceFilesList[i]))
        {
          sourceFilesList.RemoveAt(i);
        }
      }

      ArrayList errorFileNames = new ArrayList();
      
      foreach(string stSourceFile in sourceFilesList)
      {
        //get cuttent SourceFile Path
        try
        {
          FileInfo curInfo = new FileInfo(stSourceFile);

          //does File exist?
          if (curInfo.Exists)
          {
            //OS-dependent files ask before an existing file is replaced
            if (curInfo.Name.Contains(frontend.CurrentProject.ProjectOptions.OSPostfix))
            {
              // Prompts only when a copy already exists. Answering No keeps the old copy and does
              // not count as an error.
              if(File.Exists(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name))
              {
                //ask to replace file
                if (MessageBox.Show("Do you want to overwrite the following file? \n\n" + curInfo.Name, "File detected",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                  //copy the file and replace
                  File.Copy(stSourceFile, stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, true);
                  // Creation and write times are taken from the source, not from the moment of
                  // copying.
                  File.SetCreationTime(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, curInfo.CreationTime);
                  File.SetLastWriteTime(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, curInfo.LastWriteTime);
                }
              }
              else
              {
                //copy the file and replace
                File.Copy(stSourceFile, stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, true);
                File.SetCreationTime(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, curInfo.CreationTime);
                File.SetLastWriteTime(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, curInfo.LastWriteTime);
              }
            }
            else
            {
              //copy the file and replace
              File.Copy(stSourceFile, stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, true);
              File.SetCreationTime(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, curInfo.CreationTime);
              File.SetLastWriteTime(stSourcePath + Path.DirectorySeparatorChar + curInfo.Name, curInfo.LastWriteTime);
            }
          }
        }
        catch(Exception)
        {
          // Any exception, from an invalid path or a failed copy, records the file, and the loop
          // goes on with the next one.
          errorFileNames.Add(stSourceFile);
        }
      }
      if(errorFileNames.Count > 0)
      {
        Console.WriteLine("The following files could not be copied:");
        foreach(string stError in errorFileNames)
        {
          Console.WriteLine(stError);
        }
      }
    }
  }
}
