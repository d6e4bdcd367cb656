/*
 * Writes a header named after the project base path plus "_NotImpl.h" that defines
 * "<ITF>_NOTIMPLEMENTED" for certain interfaces. These are interfaces no active component
 * implements, but which inactive providers of an active component's optional functions do. A first
 * pass gathers every ImplItf entry of the active components. A second pass looks up the providers
 * of each active component's optional functions in frontend.Functions. From the inactive providers
 * it collects all ImplItf entries the first pass did not find. The result is sorted and wrapped in
 * an include guard derived from the base name.
 */
using System;
using System.Collections;
using System.IO;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
  /// <summary>
  ///   Generates a '.h' file for all unused options with the format '<Component_Name>_NOTIMPLEMENTED'
  /// </summary>
  public class NotImplementedList : IBackend
  {
    private string _stName        = "NotImplementedList";
    private string _stDescription = "Generates a file with the extension '_NotImpl.h'. The file contains a list of #defines"+
                                    " for all optional components which are not active and sets them to <CmpName>_NOTIMPLEMENTED";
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
      string stDefineName          = String.Empty;

      try
      {
        if (!(stFile.Equals(String.Empty)))
        {
          string stPath = String.Empty;

          // Keeps only the last path segment, e.g. "C:\p\my plc" gives "my plc".
          foreach (string stArg in stFile.Split(Path.DirectorySeparatorChar))
            stPath = stArg;

          // Each space-separated part gets a trailing underscore, so "my plc" becomes "my_plc_"
          // and then "my_plc_NOTIMPL_H". The guard below is "_MY_PLC_NOTIMPL_H_".
          foreach (string stArg in stPath.Split(' '))
            stDefineName += stArg + '_';

          stDefineName += "NOTIMPL_H";
          stFile = stFile + "_NotImpl.h";
        }
        else
        {
          Console.WriteLine("Error while writing to the file: \r\nThe filename is empty");
        }
      }
      catch(Exception e)
      {
        Console.WriteLine("Error while writing to file '" + stFile + "':");
        Console.WriteLine(e.ToString());
      }

      StreamWriter writer = null;

      try
      {
        writer = new StreamWriter(stFile, false, System.Text.Encoding.GetEncoding("ISO-8859-1"));
      }
      catch(Exception e)
      {
        Console.WriteLine("Error while writing to file '" + stFile + "':");
        Console.WriteLine(e.ToString());
     }

      try
      {
        writer.WriteLine("/**");
        // The interfacename tag carries the guard name before uppercasing.
        writer.WriteLine(" * <interfacename>" + stDefineName + "</interfacename>");
        writer.WriteLine(" * <description>");
        writer.WriteLine(" * <p> Defines all optional interfaces to '_NOTIMPLEMENTED', if no component is active implementing this interface.</p>");
        writer.WriteLine(" * </description>");
        writer.WriteLine(" *");
        writer.WriteLine(" * <copyright>(c) 2003-2008 Example Corp</copyright>");
        writer.WriteLine(" */");
        writer.WriteLine("");
        writer.WriteLine("");
        writer.WriteLine("#ifndef _" + stDefineName.ToUpper() + "_");
        writer.WriteLine("#define _" + stDefineName.ToUpper() + "_");
        writer.WriteLine("");
        writer.WriteLine("");

        // optionalFuncList holds the interfaces active components already implement, and
        // functionList holds the ones to declare not implemented.
        ArrayList optionalFuncList = new ArrayList();
        ArrayList functionList     = new ArrayList();

        //get all 'mandatory' optional functions
        foreach(ComponentName compName in compList.GetComponentNames())
        {
          if(compList.Active(compName))
          {
            ComponentParameters compParam = compList.Get(compName);

            foreach(string optFct in compParam.ImplItf)
            {
              if(!optionalFuncList.Contains(optFct))
              {
                optionalFuncList.Add(optFct);
              }
            }
          }
        }

        //is each possible optional function implemented/ no normally sorted as the component_names
        foreach(ComponentName compName in compList.GetComponentNames())
        {
          if(compList.Active(compName))
          {
            ComponentParameters compParam = compList.Get(compName);

            foreach(string optFct in compParam.OptionalFct)
            {
              // Optional functions with no entry in Functions add nothing.
              if(frontend.Functions.ContainsKey(optFct))
              {
                // All interfaces of an inactive provider are collected, not only the optional
                // function that led to it.
                foreach(ComponentName implementingCompName in frontend.Functions.Get(optFct))
                {
                  foreach(string stFuncs in compList.Get(implementingCompName).ImplItf)
                  {
                    if(!frontend.Components.Active(implementingCompName))
                    {
                      if(!optionalFuncList.Contains(stFuncs))
                      {
                        if(!functionList.Contains(stFuncs))
                        {
                          functionList.Add(stFuncs);
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }

        // Sorting makes the defines come out alphabetically.
        functionList.Sort();

        string lastFile = String.Empty;
        foreach(string func in functionList)
        {
          if(!func.Equals(lastFile))
          {
            // Everything from "Itf.m4" on is dropped before uppercasing, so "SysTimerItf.m4" gives
            // "#define SYSTIMER_NOTIMPLEMENTED". An entry without "Itf.m4" makes Remove throw, and
            // the catch below ends the writing.
            writer.WriteLine("#define " + func.Remove(func.IndexOf("Itf.m4")).ToUpper() + "_NOTIMPLEMENTED");
            lastFile = func;
          }
        }

        writer.WriteLine("");
        writer.WriteLine("");
        writer.WriteLine("#endif  /* _" + stDefineName.ToUpper() + "_*/");

        writer.Close();
      }
      catch(Exception e)
      {
        Console.WriteLine("Error while writing to file '" + stFile + "':");
        Console.WriteLine(e.ToString());
      }
    }
  }
}
