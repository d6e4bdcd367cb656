/*
 * Keeps registered output backends in insertion order and runs them against the current project.
 * CreateOutput runs every registered backend and CreateSingleOutput runs only the first one whose
 * name matches. Both first cut the project file name at its last dot and hand that base path to
 * each backend. When the project has no file name, they pass an empty string instead.
 */
using System;
using System.Collections;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	public class BackendManager
	{
    /// <summary>
    /// Entries are BackendSetting wrappers, and their order is the order in which CreateOutput runs
    /// them.
    /// </summary>
    private ArrayList _backendList = new ArrayList();

    public void Add(IBackend backend)
    {
      BackendSetting buffer = new BackendSetting(backend,true);

      _backendList.Add(buffer);
    }

    /// <summary>
    /// Matches by name and description strings, not by reference, and removes only the first match.
    /// Returns silently when nothing matches.
    /// </summary>
    public void Remove(IBackend backend)
    {
      for(int i = 0; i < _backendList.Count; i++)
      {
        BackendSetting buffer = (BackendSetting)_backendList[i];
        if(buffer.GetName().Equals(backend.GetName()) && buffer.GetDescription().Equals(backend.GetDescription()))
        {
          _backendList.RemoveAt(i);
          return;
        }
      }
    }

    public int Count()
    {
      return _backendList.Count;
    }

    public string[] GetNames()
    {
      string[] backendNames = new string[_backendList.Count];

      for(int i = 0; i < _backendList.Count; i++)
      {
        backendNames[i] = ((BackendSetting)_backendList[i]).GetName();
      }

      return backendNames;
    }

    public void CreateOutput(FrontendHandler frontend)
    {
      string stOutput = "";

      if(!frontend.CurrentProject.FileName.Equals(String.Empty))
        stOutput = frontend.CurrentProject.FileName.Substring(0,frontend.CurrentProject.FileName.LastIndexOf("."));

      foreach(BackendSetting backend in _backendList)
      {
        backend.CreateOutput(stOutput,frontend);
      }
    }

    public bool CreateSingleOutput(string stBackendName, FrontendHandler frontend)
    {
      string stOutput = "";

      if(!frontend.CurrentProject.FileName.Equals(String.Empty))
        stOutput = frontend.CurrentProject.FileName.Substring(0, frontend.CurrentProject.FileName.LastIndexOf("."));

      foreach(BackendSetting backend in _backendList)
      {
        // The comparison ignores case through ToLower, and the method returns false when no
        // backend has the name.
        if(backend.GetName().ToLower().Equals(stBackendName.ToLower()))
        {
          backend.CreateOutput(stOutput, frontend);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Pairs a backend with an active flag, which Add sets to true, and forwards name, description
    /// and output calls to the wrapped backend.
    /// </summary>
    private class BackendSetting
    {
      private IBackend _backend = null;
      private bool _bActive     = false;

      public BackendSetting(IBackend backend) 
      {
        _backend = backend;
      }

      public BackendSetting(IBackend backend, bool bActive) 
      {
        _backend = backend;
        _bActive = bActive;
      }

      public bool IsActive
      {
        get{return _bActive;}
        set{_bActive = value;}
      }

      public string GetName()
      {
        return _backend.GetName();
      }

      public string GetDescription()
      {
        return _backend.GetDescription();
      }

      public void CreateOutput(string stFile,FrontendHandler frontend)
      {
        _backend.CreateOutput(stFile,frontend);
      }
    }
  }
}
