using System;
using _3S.RtsConfigurator.Backend;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator
{
  /// <summary>
  ///   Console start: loads a project file and creates the outputs of all back ends, or of the
  ///   one named.
  /// </summary>
  public class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      // All back ends are registered before the arguments are checked, so the usage text can list
      // their names.
      BackendManager manager = new BackendManager();
      manager.Add(new WindowsMake());
      manager.Add(new SourcesList());
      manager.Add(new CFileList());
      manager.Add(new MsvcSourceFiles());
      manager.Add(new ComponentList());
      manager.Add(new CompInit());
      manager.Add(new NotImplementedList());
      manager.Add(new TaskList());
      manager.Add(new DocFile());
      manager.Add(new CopyCSourceFiles());

      if(args.Length < 1 || args.Length > 2)
      {
        Console.WriteLine("Usage: RtsConfigurator.exe <project file> [back end]");
        Console.WriteLine("Back ends: " + String.Join(", ", manager.GetNames()));
        // Exit codes: 2 for bad usage, 1 for an unknown back end, 0 on success. A project that
        // fails to load throws instead.
        return 2;
      }

      FrontendHandler frontend = new FrontendHandler();
      frontend.LoadProject(args[0]);

      if(args.Length == 1)
      {
        manager.CreateOutput(frontend);
      }
      else if(!manager.CreateSingleOutput(args[1], frontend))
      {
        Console.WriteLine("Unknown back end '" + args[1] + "'. Back ends: " + String.Join(", ", manager.GetNames()));
        return 1;
      }

      return 0;
    }
  }
}
