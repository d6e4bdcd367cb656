using System;

namespace _3S.RtsConfigurator.Frontend
{
  /// <summary>
  ///   The settings of the loaded project.
  /// </summary>
  public class Project
  {
    private string         _stFileName    = String.Empty;
    private string         _stVersion     = String.Empty;
    private string         _stDescription = String.Empty;
    private ProjectOptions _options       = new ProjectOptions();

    /// <summary>
    ///   Full path of the project file, or empty for a project without a file.
    /// </summary>
    public string FileName
    {
      get{return _stFileName;}
      set{_stFileName = value;}
    }

    public string Version
    {
      get{return _stVersion;}
      set{_stVersion = value;}
    }

    public string Description
    {
      get{return _stDescription;}
      set{_stDescription = value;}
    }

    public ProjectOptions ProjectOptions
    {
      get{return _options;}
    }
  }

  public class ProjectOptions
  {
    private string _stOSPostfix = String.Empty;

    /// <summary>
    ///   The part of a file name that marks a source file as operating system dependent,
    ///   e.g. "Linux" in "SysFileLinux.c".
    /// </summary>
    public string OSPostfix
    {
      get{return _stOSPostfix;}
      set{_stOSPostfix = value;}
    }
  }
}
