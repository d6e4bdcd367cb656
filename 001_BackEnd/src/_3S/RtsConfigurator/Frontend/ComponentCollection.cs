using System;
using System.Collections;

namespace _3S.RtsConfigurator.Frontend
{
  /// <summary>
  ///   The components of a project in the order they were added, each active or not.
  /// </summary>
  public class ComponentCollection
  {
    private ArrayList _names      = new ArrayList();
    private Hashtable _components = new Hashtable();
    private Hashtable _active     = new Hashtable();

    public void Add(ComponentParameters component, bool bActive)
    {
      if(!_components.ContainsKey(component.CompName))
        _names.Add(component.CompName);
      _components[component.CompName] = component;
      _active[component.CompName]     = bActive;
    }

    public ComponentName[] GetComponentNames()
    {
      return (ComponentName[])_names.ToArray(typeof(ComponentName));
    }

    public bool Active(ComponentName name)
    {
      return _active.ContainsKey(name) && (bool)_active[name];
    }

    public ComponentParameters Get(ComponentName name)
    {
      return (ComponentParameters)_components[name];
    }
  }

  /// <summary>
  ///   Maps an interface or function name to the components that implement it.
  /// </summary>
  public class FunctionCollection
  {
    private Hashtable _implementers = new Hashtable();

    public void Add(string stName, ComponentName component)
    {
      ArrayList list = (ArrayList)_implementers[stName];
      if(list == null)
        _implementers[stName] = list = new ArrayList();
      if(!list.Contains(component))
        list.Add(component);
    }

    public bool ContainsKey(string stName)
    {
      return _implementers.ContainsKey(stName);
    }

    public ComponentName[] Get(string stName)
    {
      return (ComponentName[])((ArrayList)_implementers[stName]).ToArray(typeof(ComponentName));
    }
  }

  /// <summary>
  ///   The interfaces of a project by their file name, e.g. "CmpFooItf.m4".
  /// </summary>
  public class InterfaceCollection
  {
    private Hashtable _interfaces = new Hashtable();

    public void Add(string stName, InterfaceParameters itf)
    {
      _interfaces[stName] = itf;
    }

    public InterfaceParameters Get(string stName)
    {
      return (InterfaceParameters)_interfaces[stName];
    }
  }
}
