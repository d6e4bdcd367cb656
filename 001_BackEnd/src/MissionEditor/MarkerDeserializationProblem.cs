/*
 * Holds a marker's name together with the exception raised while deserializing it; Mission.Load
 * and ResyncWithDatabase pass lists of these to the marker manager.
 */
using System;

namespace MissionEditor
{
  public class MarkerDeserializationProblem
  {
    private string m_markerName;

    public string MarkerName
    {
      get
      {
        return m_markerName;
      }
    }

    private Exception m_exception;

    public Exception Exception
    {
      get
      {
        return m_exception;
      }
    }

    public MarkerDeserializationProblem( string markerName, Exception exception )
    {
      // A null name is stored as an empty string, so MarkerName never returns null.
      m_markerName = markerName == null ? "" : markerName;
      m_exception = exception;
    }
  }
}
