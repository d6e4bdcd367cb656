using System.Collections.Generic;
using System.Xml;

namespace MissionEditor
{
  public partial class Mission
  {
    /// <summary>
    /// Writes the mission in the form Load reads: a MissionEditor.Mission root of the supported
    /// version holding the mission properties, the marker manager and the user data sections.
    /// The file then becomes the mission's file and the current state counts as saved.
    /// </summary>
    public void Save( string fileName, ProgressReport progressReportDelegate )
    {
      XmlDocument doc = new XmlDocument();
      XmlElement root = doc.CreateElement( "MissionEditor.Mission" );
      doc.AppendChild( root );
      root.SetAttribute( "Version", "0.59" );

      XmlElement missionPropertiesNode = doc.CreateElement( "MissionProperties" );
      root.AppendChild( missionPropertiesNode );
      m_missionProperties.Serialize( missionPropertiesNode );

      m_markerManager.Serialize( root, progressReportDelegate );

      XmlElement userDataElement = doc.CreateElement( "UserData" );
      root.AppendChild( userDataElement );
      foreach( KeyValuePair<string, XmlElement> section in m_userDataNodes )
        userDataElement.AppendChild( doc.ImportNode( section.Value, true ) );

      EntityDatabase.XmlUtils.SaveXmlToFile( doc, fileName );
      m_filename = fileName;
      m_lastSavedStateId = m_commandsManager.StateId;
    }
  }
}
