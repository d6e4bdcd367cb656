/*
 * Holds the state of one open mission: its markers, game events, properties, user-data XML
 * sections and the command history used to tell whether there are unsaved changes. Load reads a
 * mission XML file and upgrades its version by chaining XSL sheets found beside the executable or
 * in the working directory. It then rebuilds properties, markers and user data from the result and
 * resets the history. Modified compares the history's current state id with the one recorded at
 * construction or at the end of Load. ResyncWithDatabase rebuilds every marker by serializing the
 * current set and reading it back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using EntityDatabase;
using CommandsSystem;

namespace MissionEditor
{
  public partial class Mission
  {
    private DatabaseManager m_databaseManager;

    public DatabaseManager DatabaseManager
    {
      get
      {
        return m_databaseManager;
      }
    }

    private CommandsManager m_commandsManager; // command history and undo/redo

    public CommandsManager CommandsManager
    {
      get
      {
        return m_commandsManager;
      }
    }

    private MarkerManager m_markerManager; // markers management

    public MarkerManager MarkerManager
    {
      get
      {
        return m_markerManager;
      }
    }

    private GameEventsManager m_gameEventsManager;

    public GameEventsManager GameEventsManager
    {
      get
      {
        return m_gameEventsManager;
      }
    }

    /// <summary>
    /// Callers only ever get copies; changes must go through the setter, which validates the value
    /// and raises MissionPropertiesChanged.
    /// </summary>
    private MissionProperties m_missionProperties;

    public MissionProperties MissionProperties
    {
      get
      {
        // create a clone so changes are isolated
        return m_missionProperties.Clone();
      }
      set
      {
        // Verify reports a problem by returning an exception rather than throwing it; a non-null
        // result rejects the value and leaves the current properties unchanged.
        Exception validationResult = value.Verify();
        if( validationResult != null ) // failed?
          throw validationResult; // yes - throw so user can be informed of problem
        // Stores a copy, so later edits to the caller's object do not reach the mission.
        m_missionProperties = value.Clone();
        EventArgs eventArgs = EventArgs.Empty;
        // Copying the delegate to a local keeps the null check and the call on the same handler
        // list, even if a handler unsubscribes in between.
        EventHandler handler = MissionPropertiesChanged;
        if( handler != null )
          handler( this, eventArgs );
      }
    }

    public event EventHandler MissionPropertiesChanged;

    /// <summary>
    /// The command history's state id recorded at construction and at the end of Load; Modified
    /// compares against it.
    /// </summary>
    private long m_lastSavedStateId;

    public long LastSavedStateId
    {
      get
      {
        return m_lastSavedStateId;
      }
    }

    public bool Modified
    {
      // Marshals the result as a single-byte boolean.
      [return: MarshalAs( UnmanagedType.U1 )]
      get
      {
        return m_commandsManager.StateId != m_lastSavedStateId;
      }
    }

    private string m_filename;

    public string FileName
    {
      get
      {
        return m_filename;
      }
    }

    public string Name
    {
      get
      {
        // A null or empty filename, as with a new mission or one loaded as untitled, shows as
        // Untitled; otherwise "missions\Alpha.xml" gives "Alpha".
        if( m_filename != null && m_filename.Length > 0 )
          return Path.GetFileNameWithoutExtension( m_filename );
        return "Untitled";
      }
    }


    /// <summary>
    /// Child elements of the file's UserData element, keyed by element name; the whole dictionary
    /// is replaced on each successful Load.
    /// </summary>
    private Dictionary<string, XmlElement> m_userDataNodes;

    public Dictionary<string, XmlElement> UserDataNodes
    {
      get
      {
        return m_userDataNodes;
      }
    }

    public Mission( DatabaseManager databaseManager )
    {
      m_databaseManager = databaseManager;
      m_commandsManager = new CommandsManager();
      m_gameEventsManager = new GameEventsManager( this );
      m_missionProperties = new MissionProperties();
      m_filename = "";
      // Baseline, so a freshly created mission reports Modified as false.
      m_lastSavedStateId = m_commandsManager.StateId;
      m_userDataNodes = new Dictionary<string, XmlElement>();
      m_markerManager = new MarkerManager( this );
    }

    /// <summary>
    /// problems is handed to the marker manager to collect per-marker failures. When loadAsUntitled
    /// is true, the mission's current FileName is left unchanged.
    /// </summary>
    public void Load( string fileName, [MarshalAs( UnmanagedType.U1 )]
                                        bool loadAsUntitled,
                                        ProgressReport progressReportDelegate,
                                        IList<MarkerDeserializationProblem> problems )
    {
      try // rethrow exceptions with a nice user-oriented string attached, not a lower level system one
      {
        XmlReaderSettings settings = new XmlReaderSettings();
        // The reader closes the file it opened. Comments and whitespace are dropped, and these
        // same settings are reused for each transform step's reader.
        settings.CloseInput = true;
        settings.IgnoreComments = true;
        settings.IgnoreWhitespace = true;

        #region Read whole XML document into memory
        using( XmlReader reader = XmlReader.Create( fileName, settings ) ) // actual deserializer
        {
          XmlDocument doc = new XmlDocument();
          doc.Load( reader );

          // The Version attribute on the MissionEditor.Mission root decides which chain of
          // transforms is applied.
          XmlElement root = XmlUtils.FindChildElement( doc, "MissionEditor.Mission" );
          string rootVersion = XmlUtils.GetAttributeValue<string>( root, "Version" );
          #endregion

          #region Initialize supported formats list by enumerating xsl files provided by user
          List<ShortestStringTransform.Transform> path = null;
          List<ShortestStringTransform.Transform> edges = new List<ShortestStringTransform.Transform>();
          List<string> xslFiles = new List<string>();
          // Sheets are collected from the executable's folder and then from the current directory;
          // when both are the same folder, a sheet can be listed twice.
          foreach( string exeDirXsl in Directory.GetFiles( Application.StartupPath, "*MissionTransform*" ) )
          {
            xslFiles.Add( exeDirXsl );
          }

          foreach( string currDirXsl in Directory.GetFiles( ".", "*MissionTransform*" ) )
          {
            xslFiles.Add( currDirXsl );
          }

          // expected file name format: "MissionTransform <from> to <to>.xsl"
          foreach( string xslFile in xslFiles )
          {
            // Example: "missiontransform 0.58 to 0.59.xsl" gives from "0.58" and to "0.59". Names
            // without three spaces or ".xsl" are skipped, the word between the second and third
            // space is not checked, and both versions come out lowercased.
            string xslFileName = Path.GetFileName( xslFile ).ToLower();
            int firstSpace = xslFileName.IndexOf( " " );
            if( firstSpace < 0 )
              continue;
            int fromStart = firstSpace + 1;
            int secondSpace = xslFileName.IndexOf( " ", fromStart );
            if( secondSpace < 0 )
              continue;
            int thirdSpace = xslFileName.IndexOf( " ", secondSpace + 1 );
            if( thirdSpace < 0 )
              continue;
            int toStart = thirdSpace + 1;
            int extensionStart = xslFileName.IndexOf( ".xsl", toStart );
            if( extensionStart < 0 )
              continue;
            string fromVersion = xslFileName.Substring( fromStart, secondSpace - fromStart );
            string toVersion = xslFileName.Substring( toStart, extensionStart - toStart );
            ShortestStringTransform.Transform transform = new ShortestStringTransform.Transform( fromVersion, toVersion );
            // Skips an edge already in the list, such as one from a sheet listed twice.
            if( !edges.Contains( transform ) )
            {
              edges.Add( transform );
            }
          }
          #endregion

          #region Transform as necessary, trying older to newer in turn, until latest compatible version is reached
          // Space-separated list of versions the parser accepts, tried in order; the search stops
          // at the first one the file's version can reach through the edges.
          string supportedVersions = "0.59";
          foreach( string supportedVersion in supportedVersions.Split( ' ' ) )
          {
            path = ShortestStringTransform.Find( rootVersion, supportedVersion, edges );
            if( path != null )
              break;
          }          

          // A null path means no chain of sheets reaches any supported version, and the load
          // fails.
          if( path != null ) // transform needed
          {
            // load the file into a string and initialize writer around it            
            StringBuilder sbMissionFileContents = new StringBuilder();
            XmlWriter missionFileContentsWriter = XmlWriter.Create( sbMissionFileContents );            
            doc.Save( missionFileContentsWriter  );

            // perform the transformations one by one
            foreach( ShortestStringTransform.Transform t in path )
            {
              // The sheet name is rebuilt from the edge's lowercased versions. A file by that name
              // in the current directory is used first, otherwise the executable folder.
              string xslName = "MissionTransform " + t.from + " to " + t.to + ".xsl";
              Logger.Log( LogType.Debug, "Applying transform " + xslName );
              if( !File.Exists( xslName ) )
              {
                xslName = Path.Combine( Application.StartupPath, xslName );
              }
              XslCompiledTransform xslt = new XslCompiledTransform();
              xslt.Load( xslName );
              StringBuilder sbResult = new StringBuilder();
              // Each step reads the previous step's output text and writes it with the sheet's own
              // output settings. The buffer is then replaced, so the next sheet sees only the
              // latest result.
              xslt.Transform( XmlReader.Create(
                new StringReader( sbMissionFileContents.ToString() ), settings ),
                XmlWriter.Create( sbResult, xslt.OutputSettings ) );
              sbMissionFileContents.Length = 0;
              sbMissionFileContents.Append( sbResult.ToString() );
            }

            // reload and reemerge with new version
            doc.Load( XmlReader.Create( new StringReader( sbMissionFileContents.ToString() ), settings ) );
            root = XmlUtils.FindChildElement( doc, "MissionEditor.Mission" );
            rootVersion = XmlUtils.GetAttributeValue<string>( root, "Version" );
            // Rechecks the transformed document's Version against the supported list; a chain that
            // ends anywhere else is reported as an internal error.
            if( !supportedVersions.Contains( rootVersion ) )
              throw new Exception( "Internal error - transformed mission still has unsupported version " + rootVersion + "." );
          }
          else
          {
            throw new Exception( "Invalid mission file version " + rootVersion +
              ". This version of MissionEditor does not support it, and no XSL sheets were found " +
              "that could transform it to supported version." );
          }
          #endregion

          #region Parse the data into mission hierarchy                    
          // Built in a local and assigned only after markers deserialize, so a failure partway
          // through leaves the previous user data in place. A repeated section name makes Add
          // throw and fails the load.
          Dictionary<string, XmlElement> userDataNodes = new Dictionary<string, XmlElement>();
          XmlElement userDataElement = root[ "UserData" ];
          if( userDataElement != null )
          {
            foreach( XmlElement sectionNode in userDataElement )
            {
              userDataNodes.Add( sectionNode.Name, sectionNode );
            }
          }

          MissionProperties missionProperties = new MissionProperties();
          XmlElement missionPropertiesNode = XmlUtils.FindChildElement( root, "MissionProperties" );
          missionProperties.Deserialize( missionPropertiesNode );
          // Assigning through the property validates the loaded values, stores a copy and raises
          // MissionPropertiesChanged; a Verify failure aborts the load through the catch below.
          MissionProperties = missionProperties;

          m_markerManager.Deserialize( root, progressReportDelegate, problems );
          // Clearing the history and then recording its state id makes the loaded mission start
          // out unmodified.
          m_commandsManager.ClearHistory();

          m_userDataNodes = userDataNodes;
          #endregion

          if( !loadAsUntitled )
            m_filename = fileName;
          m_lastSavedStateId = m_commandsManager.StateId;
        }
      }
      catch( Exception exception )
      {
        // Only the inner message is kept; the original exception's type and stack trace are not
        // attached.
        throw new Exception( "Error loading mission from file " + fileName +
          ".\r\nReason: " + exception.Message );
      }
    }

    /// <summary>
    /// Round-trips every marker through text and replaces the old set with the freshly read copies;
    /// markers that fail to read back are reported through problems.
    /// </summary>
    public void ResyncWithDatabase( ProgressReport progressReportDelegate, IList<MarkerDeserializationProblem> problems )
    {
      List<Marker> deserializedMarkers = new List<Marker>();

      // serialize current set of marks to a string
      string markersList = m_markerManager.SerializeMarkersCollectionToString(
        m_markerManager.Markers, progressReportDelegate );

      // deserialize into a set of new markers
      m_markerManager.DeserializeMarkersCollectionFromString(
        markersList, deserializedMarkers, progressReportDelegate, problems );
      // The saved state id is not updated here, so afterward Modified depends on whether the
      // cleared history's state id still matches it.
      m_commandsManager.ClearHistory();
      
      // trash old markers from mission
      m_markerManager.RemoveAllMarkers();

      // add brand new markers (detached from all property hierarchies)
      foreach( Marker marker in deserializedMarkers )
      {
        m_markerManager.AddMarker( marker );
      }
    }
  }
}
