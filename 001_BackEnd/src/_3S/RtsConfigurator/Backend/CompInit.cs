/*
 * Writes a C header named after the project base path plus ".h" that lists the init entry points
 * of active components, skipping the one named "cm". Three macros are built: COMPO_INIT_DECLS
 * holds one "<name>__Entry(INIT_STRUCT *pInitStruct)" prototype per component. COMPO_INIT_LIST
 * holds {"name", name__Entry, 0} entries, and COMPO_DYNAMIC_INIT_LIST holds {"name", NULL, 0}
 * entries. Both lists close with an empty-name NULL entry, and every error is only printed to the
 * console.
 */
using System;
using System.Collections;
using System.IO;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
  /// <summary>
  ///   Generates a file where all initialisation function are declared and in a initialisation list as well as a dynamic initialisation list.
  ///   
  /// </summary>
  public class CompInit : IBackend
  {
    private string _stName        = "ComponentInitialisation";
    private string _stDescription = "Generate a *.h file containing the initialisation functions which were called by startup.";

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
        // An empty base path is only reported and the name stays empty. The writer step below then
        // reports its own failure.
        if (!(stFile.Equals(String.Empty)))
        {
          stFile = stFile + ".h";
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
        // Opens the file with ISO-8859-1 encoding and overwrites any existing file, because append
        // is false.
        writer = new StreamWriter(stFile, false, System.Text.Encoding.GetEncoding("ISO-8859-1"));
      }
      catch(Exception e)
      {
        Console.WriteLine("An error occured while writing to file:");
        Console.WriteLine(e.ToString());
      }

      try
      {
        // Stays false until the first entry is added, so only later entries are preceded by a
        // comma.
        bool firstCall = false;
        string stCompDeclBegin    = "#define COMPO_INIT_DECLS ";
        string stCompInitListAdd  = "#define COMPO_INIT_LIST ";
        string stCompInitDynAdd  = "#define COMPO_DYNAMIC_INIT_LIST ";

        ArrayList activeComponentInitFuncList = new ArrayList();

        foreach(ComponentName compName in compList.GetComponentNames())
        {
          if(compList.Active(compName))
          {
            ComponentParameters compParam = compList.Get(compName);

            // Only the exact, case-sensitive name "cm" gets no init entry.
            if(!(compName.Name.Equals("cm")))
            {
              activeComponentInitFuncList.Add(compParam.CompName.Name);
            }
          }
        }

        activeComponentInitFuncList.Sort();

        // Names are sorted ascending but read from index Count - i, so they come out in descending
        // order: [a, b, c] gives c, b, a.
        for(int i = 1; i <= activeComponentInitFuncList.Count; i++)
        {
          // A backslash plus CRLF continues the macro definition onto the next line.
          stCompDeclBegin += "\\\r\n";
          stCompDeclBegin += "int " + activeComponentInitFuncList[activeComponentInitFuncList.Count - i] + "__Entry(INIT_STRUCT *pInitStruct); ";

          if(firstCall == false)
          {
            stCompInitListAdd += "\\\r\n";
            stCompInitDynAdd  += "\\\r\n";
            firstCall = true;
          }
          else
          {
            stCompInitListAdd  += ", \\\r\n";
            stCompInitDynAdd  += ", \\\r\n";
          }

          stCompInitListAdd  += "{\"" + activeComponentInitFuncList[activeComponentInitFuncList.Count - i] +
                                "\", " + activeComponentInitFuncList[activeComponentInitFuncList.Count - i] +
                                "__Entry, 0}";

          stCompInitDynAdd  += "{\"" + activeComponentInitFuncList[activeComponentInitFuncList.Count - i] +
                                "\", NULL, 0}";
        }

        // A terminator entry with an empty name and a NULL pointer marks the end of each list.
        stCompInitListAdd  += ", \\\r\n";
        stCompInitListAdd  += "{\"\", NULL, 0}";

        stCompInitDynAdd  += ", \\\r\n";
        stCompInitDynAdd  += "{\"\", NULL, 0}";

        writer.WriteLine(stCompDeclBegin);
        writer.WriteLine("\r\n");
        writer.WriteLine(stCompInitListAdd);
        writer.WriteLine("\r\n");
        writer.WriteLine(stCompInitDynAdd);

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
