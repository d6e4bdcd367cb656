using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace _3S.RtsConfigurator.Frontend
{
  /// <summary>
  ///   Holds the loaded project: its settings, its components and the interfaces they implement.
  ///   The back ends read it through CurrentProject, Components, Functions and Interfaces.
  /// </summary>
  public class FrontendHandler
  {
    private Project             _project    = new Project();
    private ComponentCollection _components = new ComponentCollection();
    private FunctionCollection  _functions  = new FunctionCollection();
    private InterfaceCollection _interfaces = new InterfaceCollection();

    public Project CurrentProject
    {
      get{return _project;}
    }

    public ComponentCollection Components
    {
      get{return _components;}
    }

    /// <summary>
    ///   Maps each implemented interface and each of its function names to the components that
    ///   implement it.
    /// </summary>
    public FunctionCollection Functions
    {
      get{return _functions;}
    }

    public InterfaceCollection Interfaces
    {
      get{return _interfaces;}
    }

    /// <summary>
    ///   Loads a project file (see README). Source file paths are relative to the project file.
    /// </summary>
    public void LoadProject(string stFileName)
    {
      // The file is parsed before anything is reset. A missing or malformed file leaves the
      // previous project intact, but a later failure, such as a bad task priority, leaves a partly
      // loaded one.
      XmlDocument doc = new XmlDocument();
      doc.Load(stFileName);
      XmlElement root = doc.DocumentElement;

      _project    = new Project();
      _components = new ComponentCollection();
      _functions  = new FunctionCollection();
      _interfaces = new InterfaceCollection();

      // Stored absolute. The source paths below are combined with its folder.
      _project.FileName     = Path.GetFullPath(stFileName);
      _project.Version      = root.GetAttribute("version");
      _project.Description  = root.GetAttribute("description");
      _project.ProjectOptions.OSPostfix = root.GetAttribute("ospostfix");

      string stDir = Path.GetDirectoryName(_project.FileName);

      // Interfaces are read before components so that each implements entry can look up its
      // interface's functions.
      foreach(XmlElement itfNode in root.SelectNodes("interface"))
      {
        InterfaceParameters itf = new InterfaceParameters();
        itf.DocComment = Doc(itfNode);
        ReadDefinitions(itfNode, itf.Definitions, itf.TypeDefinitions);
        foreach(XmlElement fNode in itfNode.SelectNodes("function"))
        {
          itf.Functions.Add(new Function(fNode.GetAttribute("name"), fNode.GetAttribute("returntype"),
                                         fNode.GetAttribute("parameters"), Doc(fNode)));
        }
        _interfaces.Add(itfNode.GetAttribute("name"), itf);
      }

      foreach(XmlElement cmpNode in root.SelectNodes("component"))
      {
        ComponentParameters cmp = new ComponentParameters(new ComponentName(cmpNode.GetAttribute("name")));
        cmp.DocComment.CompleteDocComment = Doc(cmpNode);

        foreach(XmlElement node in cmpNode.SelectNodes("source"))
          cmp.SourceFiles.Add(new SourceFile(Path.GetFullPath(Path.Combine(stDir, node.GetAttribute("file")))));

        ArrayList tasks = new ArrayList();
        foreach(XmlElement node in cmpNode.SelectNodes("task"))
        {
          ComponentTask task = new ComponentTask();
          task.Name     = node.GetAttribute("name");
          // type="Prefix" becomes TypePrefix. A missing or unknown type makes Enum.Parse throw,
          // and so does a missing or non-numeric priority for Int32.Parse.
          task.Type     = (TaskNameType)Enum.Parse(typeof(TaskNameType), "Type" + node.GetAttribute("type"));
          task.Priority = Int32.Parse(node.GetAttribute("priority"));
          task.Category = node.GetAttribute("category");
          // HasAttribute keeps a missing comment (null) apart from an empty one.
          task.Comment  = node.HasAttribute("comment") ? node.GetAttribute("comment") : null;
          tasks.Add(task);
        }
        cmp.Tasks = (ComponentTask[])tasks.ToArray(typeof(ComponentTask));

        foreach(XmlElement node in cmpNode.SelectNodes("implements"))
        {
          string stItf = node.GetAttribute("interface");
          cmp.ImplItf.Add(stItf);
          // The interface name is registered even when no interface of that name was declared; it
          // then gets no function names.
          _functions.Add(stItf, cmp.CompName);
          if(_interfaces.Get(stItf) != null)
          {
            foreach(Function f in _interfaces.Get(stItf).Functions)
              _functions.Add(f.FunctionName, cmp.CompName);
          }
        }

        foreach(XmlElement node in cmpNode.SelectNodes("optional"))
          cmp.OptionalFct.Add(node.GetAttribute("name"));

        ReadDefinitions(cmpNode, cmp.Definitions, cmp.TypeDefinitions);

        foreach(XmlElement node in cmpNode.SelectNodes("switch"))
        {
          CompilerSwitch cs = new CompilerSwitch(node.GetAttribute("name"), node.GetAttribute("define"), node.GetAttribute("description"));
          // Only kind="itf" counts as an interface switch. Any other or missing kind is a
          // dependency switch.
          if(node.GetAttribute("kind").Equals("itf"))
            cmp.CompilerSwitchesItf.Add(cs);
          else
            cmp.CompilerSwitchesDep.Add(cs);
        }

        // Only the exact text "false" deactivates a component, so a missing attribute means
        // active.
        _components.Add(cmp, !cmpNode.GetAttribute("active").Equals("false"));
      }
    }

    private static void ReadDefinitions(XmlElement parent, ArrayList definitions, ArrayList typeDefinitions)
    {
      foreach(XmlElement node in parent.SelectNodes("define"))
      {
        definitions.Add(new Definition(node.GetAttribute("name"), node.GetAttribute("key"),
                                       node.GetAttribute("condition"), Doc(node)));
      }

      foreach(XmlElement node in parent.SelectNodes("typedef"))
      {
        TypeDefinition type = new TypeDefinition(node.GetAttribute("name"), node.GetAttribute("struct"), Doc(node));
        foreach(XmlElement member in node.SelectNodes("member"))
          type.Members.Add(new StructMember(member.GetAttribute("name"), member.GetAttribute("type")));
        typeDefinitions.Add(type);
      }
    }

    // The doc comment of an entry is the XML inside its <doc> child, kept as written.
    private static string Doc(XmlElement node)
    {
      XmlNode doc = node.SelectSingleNode("doc");
      // A missing <doc> gives an empty string. The text inside is trimmed at both ends only.
      return doc == null ? String.Empty : doc.InnerXml.Trim();
    }
  }
}
