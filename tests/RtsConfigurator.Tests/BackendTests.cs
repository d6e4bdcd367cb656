using System;
using System.IO;
using System.Linq;
using System.Xml;
using _3S.RtsConfigurator;
using _3S.RtsConfigurator.Backend;
using _3S.RtsConfigurator.Frontend;
using Xunit;

namespace RtsConfigurator.Tests
{
  // One class, so the tests (which set the working folder for FOP) run one after another.
  public class BackendTests : IDisposable
  {
    private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Each test gets its own temporary copy of the sample project, since xUnit builds a new
    /// instance per test. Dispose deletes it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "rts-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string _project;

    public BackendTests()
    {
      Directory.CreateDirectory(Path.Combine(_dir, "src"));
      foreach (string file in Directory.GetFiles(Path.Combine(Bin, "Sample"), "*", SearchOption.AllDirectories))
        File.Copy(file, _dir + file.Substring(Path.Combine(Bin, "Sample").Length));
      _project = Path.Combine(_dir, "Sample.rtsproj");
      // The working folder is process-wide, so each test sets it back to the output folder before
      // it runs.
      Environment.CurrentDirectory = Bin;
    }

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    private string Run(IBackend backend, string stSuffix)
    {
      FrontendHandler frontend = new FrontendHandler();
      frontend.LoadProject(_project);
      BackendManager manager = new BackendManager();
      manager.Add(backend);
      // The backend is picked by its upper-cased name. Its output lands beside the project file as
      // "Sample" plus the suffix.
      Assert.True(manager.CreateSingleOutput(backend.GetName().ToUpper(), frontend));
      return File.ReadAllText(Path.Combine(_dir, "Sample" + stSuffix));
    }

    [Fact]
    public void WindowsMakeWritesObjectRulesOfActiveComponents()
    {
      // The expected text pins "\n" line endings and the order of the project's active components.
      Assert.Equal("cm.o : src\\cm.c\nSysFile.o : src\\SysFile.c\nSysFileLinux.o : src\\SysFileLinux.c\nCmpApp.o : src\\CmpApp.c\n",
                   Run(new WindowsMake(), ".mk"));
    }

    [Fact]
    public void SourcesListWritesSortedSlashedSources()
    {
      Assert.Equal("SRCS =\tsrc/cm.c \\\n\t\tsrc/CmpApp.c \\\n\t\tsrc/SysFile.c \\\n\t\tsrc/SysFileLinux.c\n",
                   Run(new SourcesList(), ".lst"));
    }

    [Fact]
    public void CFileListWritesSortedFileNames()
    {
      Assert.Equal("cm.c\nCmpApp.c\nSysFile.c\nSysFileLinux.c\n", Run(new CFileList(), ".c_"));
    }

    [Fact]
    public void MsvcSourceFilesWritesRelativeSources()
    {
      string st = Run(new MsvcSourceFiles(), ".ds_");
      Assert.StartsWith("# Begin Source File\n\nSOURCE=src\\cm.c\n# End Source File\n", st);
      Assert.Equal(4, st.Split(new[] { "SOURCE=" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void ComponentListLeavesOutCmInReverseOrder()
    {
      // Both "\n" and "\r\n" endings are expected here; changing either one breaks the comparison.
      Assert.StartsWith("[ComponentManager]\nComponent.1=SysFile\nComponent.2=CmpApp\n\r\n\r\n[CmpRouter]", Run(new ComponentList(), ".cfg"));
    }

    [Fact]
    public void CompInitListsEntriesEndingWithEmptyOne()
    {
      string st = Run(new CompInit(), ".h");
      // The list closes with an empty entry that marks its end.
      Assert.Contains("#define COMPO_INIT_LIST \\\r\n{\"SysFile\", SysFile__Entry, 0}, \\\r\n{\"CmpApp\", CmpApp__Entry, 0}, \\\r\n{\"\", NULL, 0}", st);
      Assert.DoesNotContain("cm__Entry", st);
    }

    [Fact]
    public void NotImplementedListDefinesOptionalInterfacesOfInactiveComponents()
    {
      string st = Run(new NotImplementedList(), "_NotImpl.h");
      // The include guard is built from the upper-cased project name.
      Assert.Contains("#ifndef _SAMPLE_NOTIMPL_H_", st);
      Assert.Contains("\n#define CMPLOG_NOTIMPLEMENTED\n", st);
      Assert.DoesNotContain("SYSFILE_NOTIMPLEMENTED", st);
    }

    [Fact]
    public void TaskListWritesTasksWithTheirKind()
    {
      Assert.Equal("TASK LIST:\r\nComponent = SysFile, TaskPrefix = SysFileFlush, Priority = 20\r\n" +
                   "Component = CmpApp, Task = AppMain, Priority = 10, Comment = application cycle\r\n\n",
                   Run(new TaskList(), ".tsk"));
    }

    [Fact]
    public void DocFileWritesDocumentationAndPdf()
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(Run(new DocFile(), ".xml"));
      Assert.Equal("CmpApp", doc.SelectSingleNode("/documentation/component/componentname").InnerText);
      Assert.Equal("void", doc.SelectSingleNode("//element[@interface][@name='CmpAppItf']/element[@function]/functionname/@returntype").Value);
      // A PDF file starts with "%PDF".
      Assert.Equal("%PDF", File.ReadAllText(Path.Combine(_dir, "Sample.pdf")).Substring(0, 4));
    }

    [Fact]
    public void CopyCSourceFilesCopiesAndOverwritesSources()
    {
      FrontendHandler frontend = new FrontendHandler();
      frontend.LoadProject(_project);
      // No file name holds this postfix, so no file is asked about (that needs a display).
      frontend.CurrentProject.ProjectOptions.OSPostfix = "Win32";
      BackendManager manager = new BackendManager();
      manager.Add(new CopyCSourceFiles());
      manager.CreateOutput(frontend);
      File.AppendAllText(Path.Combine(_dir, "src", "CmpApp.c"), "/* changed */");
      // The second run must copy again over the earlier copy, so the appended text shows up in
      // Sample_Sources.
      manager.CreateOutput(frontend);

      // Ordinal order sorts upper case before lower case, which puts "cm.c" last.
      Assert.Equal(new[] { "CmpApp.c", "SysFile.c", "SysFileLinux.c", "cm.c" },
                   Directory.GetFiles(Path.Combine(_dir, "Sample_Sources")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
      Assert.EndsWith("/* changed */", File.ReadAllText(Path.Combine(_dir, "Sample_Sources", "CmpApp.c")));
    }

    [Fact]
    public void StartCreatesAllOutputsAndRefusesUnknownBackend()
    {
      // An unknown backend name returns 1 and writes nothing: only the project file matches
      // "Sample*".
      Assert.Equal(1, Program.Main(new[] { _project, "Linker Script" }));
      Assert.Single(Directory.GetFileSystemEntries(_dir, "Sample*"));

      // With no backend named, every backend runs and Main returns 0.
      Assert.Equal(0, Program.Main(new[] { _project }));
      foreach (string stSuffix in new[] { ".mk", ".lst", ".c_", ".ds_", ".cfg", ".h", "_NotImpl.h", ".tsk", ".xml", ".pdf" })
        Assert.True(File.Exists(Path.Combine(_dir, "Sample" + stSuffix)), stSuffix);
      Assert.True(Directory.Exists(Path.Combine(_dir, "Sample_Sources")));
    }

    [Theory]
    [InlineData("out/Sample.mk", "src/a.c", "..\\src\\a.c")]
    [InlineData("Sample.mk", "src/a.c", "src\\a.c")]
    [InlineData("Sample.mk", "src/missing.c", "")]
    public void RelativePathClimbsToCommonFolder(string stSave, string stSource, string stExpected)
    {
      Directory.CreateDirectory(Path.Combine(_dir, "out"));
      File.WriteAllText(Path.Combine(_dir, "src", "a.c"), "");
      // A save file one folder deeper climbs with "..\\". A source that does not exist gives an
      // empty string.
      Assert.Equal(stExpected, Relative.GenerateRelativePath(Path.Combine(_dir, stSave), Path.Combine(_dir, stSource)));
    }
  }
}
