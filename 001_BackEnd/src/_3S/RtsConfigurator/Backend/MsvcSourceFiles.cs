/*
 * Writes a file named after the project base path plus ".ds_" that lists the source files of each
 * active component. Each file becomes a "# Begin Source File" … "# End Source File" block with a
 * SOURCE= line. Each path is made relative to the output file's directory through
 * Relative.GenerateRelativePath. Files shared by several components are listed once per component,
 * in component order.
 */
using System;
using System.IO;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
  /// <summary>
  ///   Generate for every active source file a relative path which can be used for visual studio projects.
  ///   
  /// </summary>
  public class MsvcSourceFiles : IBackend
  {
    private string _stName        = "MsvcSourceFiles";
    private string _stDescription = "";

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
      ComponentCollection compList = frontend.Components;

      try
      {
        if (!(stFile.Equals(String.Empty)))
        {
          // E.g. the base "C:\p\plc" gives "C:\p\plc.ds_".
          stFile = stFile + ".ds_";
        }
        else
        {
          Console.WriteLine("Error while writing file: \r\nThe filename is empty");
        }
      }
      catch(Exception e)
      {
        Console.WriteLine("An invalid string is used.");
        Console.WriteLine(e.ToString());
      }

      StreamWriter writer = null;

      try
      {
        // Any existing file is overwritten.
        writer = new StreamWriter(stFile, false, System.Text.Encoding.GetEncoding("ISO-8859-1"));
      }
      catch(Exception e)
      {
        Console.WriteLine("An error occured while writing to file:");
        Console.WriteLine(e.ToString());
      }

      try
      {
        foreach(ComponentName compName in compList.GetComponentNames())
        {
          if(compList.Active(compName))
          {
            string stLast = "";
            ComponentParameters compParam = compList.Get(compName);

            foreach(SourceFile sourceFile in compParam.SourceFiles)
            {
              writer.WriteLine("# Begin Source File");
              writer.WriteLine("");
              
              stLast="SOURCE=";
              // E.g. output "C:\p\plc.ds_" and source "C:\p\src\a.c" give "src\a.c", lowered on
              // Windows. When either path does not exist, the line is just "SOURCE=".
              stLast += Relative.GenerateRelativePath(stFile, sourceFile.FullFileName);
              
              writer.WriteLine(stLast);
              writer.WriteLine("# End Source File");
            }
          }
        }
    
        writer.Close();
      }
      catch(Exception e)
      {
        Console.WriteLine("An error occured while writing to file:");
        Console.WriteLine(e.ToString());
      }
    }
  }
}
