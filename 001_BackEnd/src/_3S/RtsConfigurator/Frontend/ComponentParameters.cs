using System;
using System.Collections;
using System.IO;

namespace _3S.RtsConfigurator.Frontend
{
  /// <summary>
  ///   What a component brings: its source files, tasks, implemented and optional interfaces and
  ///   the documentation of its defines, compiler switches and types.
  /// </summary>
  public class ComponentParameters
  {
    private ComponentName   _compName;
    /// <summary>
    /// These lists have no setters and are handed out by reference. The loader fills them in place
    /// through the getters.
    /// </summary>
    private ArrayList       _sourceFiles         = new ArrayList();
    /// <summary>
    /// Starts as an empty array, so Tasks can be looped over before the loader replaces it as a
    /// whole.
    /// </summary>
    private ComponentTask[] _tasks               = new ComponentTask[0];
    private ArrayList       _implItf             = new ArrayList();
    private ArrayList       _optionalFct         = new ArrayList();
    private DocComment      _docComment          = new DocComment();
    private ArrayList       _definitions         = new ArrayList();
    private ArrayList       _compilerSwitchesDep = new ArrayList();
    private ArrayList       _compilerSwitchesItf = new ArrayList();
    private ArrayList       _typeDefinitions     = new ArrayList();

    public ComponentParameters(ComponentName compName)
    {
      _compName = compName;
    }

    public ComponentName CompName
    {
      get{return _compName;}
    }

    /// <summary>SourceFile entries.</summary>
    public ArrayList SourceFiles
    {
      get{return _sourceFiles;}
    }

    public ComponentTask[] Tasks
    {
      get{return _tasks;}
      set{_tasks = value;}
    }

    /// <summary>File names of the implemented interfaces, e.g. "CmpFooItf.m4".</summary>
    public ArrayList ImplItf
    {
      get{return _implItf;}
    }

    /// <summary>Names of the optional interfaces or functions the component calls if present.</summary>
    public ArrayList OptionalFct
    {
      get{return _optionalFct;}
    }

    public DocComment DocComment
    {
      get{return _docComment;}
    }

    /// <summary>Definition entries.</summary>
    public ArrayList Definitions
    {
      get{return _definitions;}
    }

    /// <summary>CompilerSwitch entries that depend on other components.</summary>
    public ArrayList CompilerSwitchesDep
    {
      get{return _compilerSwitchesDep;}
    }

    /// <summary>CompilerSwitch entries of the implemented interfaces.</summary>
    public ArrayList CompilerSwitchesItf
    {
      get{return _compilerSwitchesItf;}
    }

    /// <summary>TypeDefinition entries.</summary>
    public ArrayList TypeDefinitions
    {
      get{return _typeDefinitions;}
    }
  }

  /// <summary>
  ///   An interface (an .m4 file): its doc comment, definitions, types and functions.
  /// </summary>
  public class InterfaceParameters
  {
    /// <summary>
    /// Empty, not null, when the interface has no doc.
    /// </summary>
    private string    _stDocComment    = String.Empty;
    private ArrayList _definitions     = new ArrayList();
    private ArrayList _typeDefinitions = new ArrayList();
    private ArrayList _functions       = new ArrayList();

    public string DocComment
    {
      get{return _stDocComment;}
      set{_stDocComment = value;}
    }

    public ArrayList Definitions
    {
      get{return _definitions;}
    }

    public ArrayList TypeDefinitions
    {
      get{return _typeDefinitions;}
    }

    /// <summary>Function entries.</summary>
    public ArrayList Functions
    {
      get{return _functions;}
    }
  }

  /// <summary>
  /// A source file by its full path as given. Nothing here checks that the file exists.
  /// </summary>
  public class SourceFile
  {
    private string _stFullFileName;

    public SourceFile(string stFullFileName)
    {
      _stFullFileName = stFullFileName;
    }

    /// <summary>The file name without its folder.</summary>
    public string FileName
    {
      // Only the part after the last directory separator is kept.
      get{return Path.GetFileName(_stFullFileName);}
    }

    public string FullFileName
    {
      get{return _stFullFileName;}
    }
  }

  /// <summary>
  /// Member names keep the "Type" prefix because the loader parses "Type" plus the task's type
  /// attribute, so type="Prefix" gives TypePrefix. Renaming a member breaks project files that use
  /// the old name.
  /// </summary>
  public enum TaskNameType
  {
    TypeTask,
    TypePrefix,
    TypePlaceholder
  }

  /// <summary>
  /// One task a component declares. The loader fills it in one property at a time, so the defaults
  /// hold until then.
  /// </summary>
  public class ComponentTask
  {
    private string       _stName     = String.Empty;
    private TaskNameType _type       = TaskNameType.TypeTask;
    private int          _iPriority  = 0;
    private string       _stCategory = String.Empty;
    private string       _stComment  = null;

    public string Name
    {
      get{return _stName;}
      set{_stName = value;}
    }

    public TaskNameType Type
    {
      get{return _type;}
      set{_type = value;}
    }

    public int Priority
    {
      get{return _iPriority;}
      set{_iPriority = value;}
    }

    public string Category
    {
      get{return _stCategory;}
      set{_stCategory = value;}
    }

    /// <summary>Null when the task has no comment.</summary>
    public string Comment
    {
      get{return _stComment;}
      set{_stComment = value;}
    }
  }

  public class DocComment
  {
    private string _stCompleteDocComment = String.Empty;

    /// <summary>The doc comment as XML.</summary>
    public string CompleteDocComment
    {
      get{return _stCompleteDocComment;}
      set{_stCompleteDocComment = value;}
    }
  }

  /// <summary>
  /// Fixed once built. The loader passes an empty string, never null, for a missing attribute, and
  /// it does the same for the classes below.
  /// </summary>
  public class Definition
  {
    private string _stDefineName, _stKey, _stCondition, _stDescription;

    public Definition(string stDefineName, string stKey, string stCondition, string stDescription)
    {
      _stDefineName  = stDefineName;
      _stKey         = stKey;
      _stCondition   = stCondition;
      _stDescription = stDescription;
    }

    public string DefineName  { get{return _stDefineName;} }
    public string Key         { get{return _stKey;} }
    public string Condition   { get{return _stCondition;} }
    public string Description { get{return _stDescription;} }
  }

  /// <summary>
  /// The loader sorts a switch into CompilerSwitchesItf or CompilerSwitchesDep by its kind
  /// attribute. The switch itself does not record which list it is in.
  /// </summary>
  public class CompilerSwitch
  {
    private string _stCompSwitchName, _stCompSwDefine, _stCompSwDesc;

    public CompilerSwitch(string stCompSwitchName, string stCompSwDefine, string stCompSwDesc)
    {
      _stCompSwitchName = stCompSwitchName;
      _stCompSwDefine   = stCompSwDefine;
      _stCompSwDesc     = stCompSwDesc;
    }

    public string CompSwitchName { get{return _stCompSwitchName;} }
    public string CompSwDefine   { get{return _stCompSwDefine;} }
    public string CompSwDesc     { get{return _stCompSwDesc;} }
  }

  /// <summary>
  /// The names are fixed at construction, but Members is filled in place afterwards.
  /// </summary>
  public class TypeDefinition
  {
    private string    _stTypeDefName, _stStructName, _stDescription;
    private ArrayList _members = new ArrayList();

    public TypeDefinition(string stTypeDefName, string stStructName, string stDescription)
    {
      _stTypeDefName = stTypeDefName;
      _stStructName  = stStructName;
      _stDescription = stDescription;
    }

    public string TypeDefName { get{return _stTypeDefName;} }
    public string StructName  { get{return _stStructName;} }
    public string Description { get{return _stDescription;} }

    /// <summary>StructMember entries.</summary>
    public ArrayList Members  { get{return _members;} }
  }

  public class StructMember
  {
    private string _stVariableName, _stVariableType;

    public StructMember(string stVariableName, string stVariableType)
    {
      _stVariableName = stVariableName;
      _stVariableType = stVariableType;
    }

    public string VariableName { get{return _stVariableName;} }
    public string VariableType { get{return _stVariableType;} }
  }

  /// <summary>
  /// Parameters holds the whole parameter list as one string, as read from the project file.
  /// </summary>
  public class Function
  {
    private string _stFunctionName, _stReturnType, _stParameters, _stDescription;

    public Function(string stFunctionName, string stReturnType, string stParameters, string stDescription)
    {
      _stFunctionName = stFunctionName;
      _stReturnType   = stReturnType;
      _stParameters   = stParameters;
      _stDescription  = stDescription;
    }

    public string FunctionName { get{return _stFunctionName;} }
    public string ReturnType   { get{return _stReturnType;} }
    public string Parameters   { get{return _stParameters;} }
    public string Description  { get{return _stDescription;} }
  }
}
