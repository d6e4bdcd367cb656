using System;

namespace _3S.RtsConfigurator.Frontend
{
  /// <summary>
  ///   The name of a component; equal and ordered by its text.
  /// </summary>
  public class ComponentName : IComparable
  {
    private string _stName;

    public ComponentName(string stName)
    {
      _stName = stName;
    }

    public string Name
    {
      get{return _stName;}
    }

    /// <summary>
    /// Ordinal, which agrees with the ordinal string Equals below. A null or non-ComponentName obj
    /// throws.
    /// </summary>
    public int CompareTo(object obj)
    {
      return String.Compare(_stName, ((ComponentName)obj)._stName, StringComparison.Ordinal);
    }

    public override bool Equals(object obj)
    {
      return obj is ComponentName && ((ComponentName)obj)._stName.Equals(_stName);
    }

    public override int GetHashCode()
    {
      return _stName.GetHashCode();
    }
  }
}
