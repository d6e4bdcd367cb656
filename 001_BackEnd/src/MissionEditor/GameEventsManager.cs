using System;
using System.Collections.Generic;
using System.Drawing;         
using System.IO;              
using Microsoft.Win32;        

namespace MissionEditor
{
	/// <summary>
	/// Describes one of the possible events that might be logged in the game log file.
	/// </summary>
	public struct GameEvent
	{
		/// <summary>
		/// The event channel (e.g. Entity, EntityInterval, EntityHit ...)
		/// </summary>
		public string Channel
		{
			get { return channel; }
			set { channel = value; }
		}
		private string channel;

		/// <summary>
		/// The type of the event in the entity channels (Killed, Hit ...)
		/// </summary>
		public string EventType
		{
			get { return eventType; }
			set { eventType = value; }
		}
		private string eventType;

		/// <summary>
		/// The name of the object on which the event took place
		/// </summary>
		public string EntityName
		{
			get { return entityName; }
			set { entityName = value; }
		}
		private string entityName;

		/// <summary>
		/// The timestamp of this event, in seconds since the game run begun.
		/// </summary>
		public int Time
		{
			get { return time; }
			set { time = value; }
		}
		private int time;

		/// <summary>
		/// The world position where the event took place. Only the X and Y coordinates are relevant.
		/// </summary>
		public PointF WorldPosition
		{
			get { return worldPosition; }
			set { worldPosition = value; }
		}
		private PointF worldPosition;
	}

	/// <summary>
	/// Describes one run of a mission by a player, and the events that occurred throughout the run.
	/// This class corresponds most of the time to one game event log file.
	/// </summary>
	public class GameRun
	{
		/// <summary>
		/// Constructs a new GameRun instance.
		/// </summary>
		/// <param name="gameEventsManager">The instance of the game event manager that created this instance.</param>
		public GameRun(GameEventsManager gameEventsManager)
		{
			m_gameEventsManager = gameEventsManager;
		}
		private readonly GameEventsManager m_gameEventsManager;

		/// <summary>
		/// The file name of the game event log that this run corresponds to.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}
		private string fileName;

		/// <summary>
		/// The mission played during this run.
		/// </summary>
		public string Mission
		{
			get { return mission; }
			set { mission = value; }
		}
		private string mission;

		/// <summary>
		/// The timestamp when the mission was played.
		/// </summary>
		public DateTime Time
		{
			get { return time; }
			set { time = value; }
		}
		private DateTime time;

		/// <summary>
		/// The size of the game event log file, in bytes.
		/// </summary>
		public Int64 Size
		{
			get { return size; }
			set { size = value; }
		}
		private Int64 size;

		/// <summary>
		/// False if the game events related to this run should not be shown in the viewport, true otherwise.
		/// </summary>
		public bool Enabled
		{
			get { return m_enabled; }

			set 
			{ 
				// The change event fires only when the value really changes.
				if (value != m_enabled)
				{
					m_enabled = value;
					m_gameEventsManager.OnGameEventsChanged();
				}
			}
		}
		private bool m_enabled;

		/// <summary>
		/// The list of game events for this run. 
		/// </summary>
		public IList<GameEvent> GameEvents
		{
			get 
			{
				// The log file is parsed on first access only. The parsed list is then kept for
				// the life of this run object and is never re-read.
				if (m_gameEvents == null)
					m_gameEvents = ParseLogFile(fileName);

				// With no filters, the full list is returned and any cached filtered list is left
				// untouched.
				if (String.IsNullOrEmpty(m_gameEventsManager.EventTypeFilter) && 
					String.IsNullOrEmpty(m_gameEventsManager.EntityNameFilter))
				{
					return m_gameEvents.AsReadOnly();
				}
				// filter the game events, has to be re-created whenever the filter changes

				// get the new filter strings
				string entityNameFilter;
				// A null filter counts as empty, and an empty filter matches every event through
				// Contains. Both filters are trimmed and lowercased, so " Player " matches
				// "player1".
				if (m_gameEventsManager.EntityNameFilter != null)
					entityNameFilter = m_gameEventsManager.EntityNameFilter.Trim().ToLower();
				else
					entityNameFilter = "";

				string eventTypeFilter;
				if (m_gameEventsManager.EventTypeFilter != null)
					eventTypeFilter = m_gameEventsManager.EventTypeFilter.Trim().ToLower();
				else
					eventTypeFilter = "";

				// check if the filter changed
				if (m_lastEventTypeFilter != eventTypeFilter ||
					m_lastEntityNameFilter != entityNameFilter ||
					m_filteredGameEvents == null)
				{
					// remember the new filter
					m_lastEventTypeFilter = eventTypeFilter;
					m_lastEntityNameFilter = entityNameFilter;

					// filter the list
					m_filteredGameEvents = new List<GameEvent>(m_gameEvents.Count);

					foreach (GameEvent ge in m_gameEvents)
					{
						// This match is a case-insensitive substring test, and both filters must
						// match. Only "Entity" events are ever stored, and their EventType and
						// EntityName always come from tokens, so neither is null here.
						if (ge.EventType.ToLower().Contains( eventTypeFilter)  && 
							ge.EntityName.ToLower().Contains(entityNameFilter))
						{
							m_filteredGameEvents.Add(ge);
						}
					}
				}

				// return the filtered list
				return m_filteredGameEvents.AsReadOnly();
			}
		}
		private List<GameEvent> m_gameEvents;
		private string m_lastEventTypeFilter;
		private string m_lastEntityNameFilter;
		private List<GameEvent> m_filteredGameEvents;

		/// <summary>
		/// Parses game event logging files and extracts events and their timings.
		/// This function is exception safe.
		/// </summary>
		/// <param name="fileName">The full path of a log file containing events</param>
		/// <returns>A list of game events from that log file.</returns>
		private static List<GameEvent> ParseLogFile(string fileName)
		{
			List<GameEvent> gameEvents = new List<GameEvent>();

			// get the number of game events
			try
			{
				// The whole file is read at once. Any exception thrown while reading or parsing
				// stops the loop, logs a warning and returns the events gathered before the
				// failing line.
				string [] logLines = File.ReadAllLines(fileName);

				for (int i = 0; i < logLines.Length; ++i)
				{
					string logLine =  logLines[i];

					if (logLine.StartsWith("#LOG#"))
					{
						// The line "#LOG#Entity#12#Killed#tank1#100.5#3.0#-200.0" splits into ["",
						// "LOG", "Entity", "12", "Killed", "tank1", "100.5", "3.0", "-200.0"], so
						// the channel is tokens[2]. Lines from any other channel are skipped.
						string [] tokens = logLine.Split('#');
						
						// we want at least the channel and event type
						if (tokens.Length >= 3)
						{
							GameEvent gameEvent = new GameEvent();

							gameEvent.Channel = tokens[2];

							// handle Entity channels
							if (gameEvent.Channel == "Entity")
							{
								if (tokens.Length >= 9)
								{
									gameEvent.Time = int.Parse(tokens[3]);
									gameEvent.EventType = tokens[4];
									gameEvent.EntityName = tokens[5];
									// Token 7 is never read. With the example line, the position
									// is (100.5, -200.0).
									PointF worldPos = new PointF(float.Parse(tokens[6], System.Globalization.CultureInfo.InvariantCulture), float.Parse(tokens[8], System.Globalization.CultureInfo.InvariantCulture));	// Note that Y is Z in the game
									gameEvent.WorldPosition = worldPos;

									gameEvents.Add(gameEvent);
								}
								else
								{
									// Throwing here abandons the rest of the file, not just this
									// line.
									throw new Exception(String.Format("Not enough tokens in log line {0} for channel \"Entity\".", i+1));
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Log(LogType.Warning, "Failed to load events from game log file \"" + fileName + "\". Reason: " + e.Message);
			}

			return gameEvents;
		}
	}

	/// <summary>
	/// This class distributes GameEvents that correspond to logged events in mission executions and allows
	/// to browse through disturbed events.
	/// </summary>
	public partial class GameEventsManager
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="mission">The mission for which the object is created for.</param>
		public GameEventsManager(Mission mission)
		{
			m_mission = mission;

			m_folder = "";
			// The time filter is a fraction from 0 to 1, and the defaults cover the whole range.
			m_timeFilterStart = 0.0f;
			m_timeFilterEnd = 1.0f;
		}

		/// <summary>
		/// The mission for which we manage game event logs for.
		/// </summary>
		public Mission Mission
		{
			get { return m_mission; }
		}

		/// <summary>
		/// The folder to search for game event log files
		/// </summary>
		public string Folder
		{
			set 
			{
				if (value != m_folder)
				{
					m_folder = value;
					// Dropping the cached runs makes the next GameRuns read rescan the new folder.
					m_gameRuns = null;

					OnGameEventsChanged();
				}
			}

			get { return m_folder; }
		}

		/// <summary>
		/// A string (or part of a string) that the object name of game events must contain to be shown. (e.g. "player")
		/// </summary>
		public string EntityNameFilter
		{
			set
			{
				if (value != m_entityNameFilter)
				{
					m_entityNameFilter = value;

					OnGameEventsChanged();
				}
			}
			get
			{
				return m_entityNameFilter;
			}
		}

		/// <summary>
		/// A string that the type of game events must contain to be shown. (e.g. "Killed")
		/// </summary>
		public string EventTypeFilter
		{
			set
			{
				if (value != m_eventTypeFilter)
				{
					m_eventTypeFilter = value;

					OnGameEventsChanged();
				}
			}
			get
			{
				return m_eventTypeFilter;
			}
		}

		/// <summary>
		/// The start time for filtered game events.
		/// </summary>
		public float TimeFilterStart
		{
			set
			{
				// Values are clamped into 0..1, so -0.5 becomes 0 and 1.2 becomes 1. Setting 1.5
				// when the value is already 1 raises no event.
				float clampedValue = Math.Min(Math.Max(value, 0.0f), 1.0f);
				if (clampedValue != m_timeFilterStart)
				{
					m_timeFilterStart = clampedValue;

					OnGameEventsChanged();
				}
			}
			get
			{
				return m_timeFilterStart;
			}
		}

		/// <summary>
		/// The end time for filtered game events.
		/// </summary>
		public float TimeFilterEnd
		{
			set
			{
				float clampedValue = Math.Min(Math.Max(value, 0.0f), 1.0f);
				if (clampedValue != m_timeFilterEnd)
				{
					m_timeFilterEnd = clampedValue;

					OnGameEventsChanged();
				}
			}
			get
			{
				return m_timeFilterEnd;
			}
		}

		/// <summary>
		/// A list of named game runs.
		/// </summary>
		public IList<GameRun> GameRuns
		{
			get 
			{
				// The runs are enumerated lazily. The list stays cached, even when empty or cut
				// short by an error, until Folder changes or ReloadGameRuns is called.
				if (m_gameRuns == null)
				{
					m_gameRuns = new List<GameRun>();

					// search the folder if it is set
					if (!String.IsNullOrEmpty(m_folder))
					{
						try
						{
							// Only top-level *.txt files are considered. Files that
							// DecomposeFilename rejects, or that belong to another mission
							// (compared case-insensitively), are skipped.
							string [] filenames = Directory.GetFiles(m_folder, "*.txt", SearchOption.TopDirectoryOnly);

							for (int i = 0; i < filenames.Length; i++)
							{
								string filename =  filenames[i];

								string missionName;
								DateTime time;

								if (DecomposeFilename(filename, out missionName, out time))
								{
									if (missionName.ToLower() == m_mission.Name.ToLower())
									{
										FileInfo fi = new FileInfo(filename);

										GameRun gameRun = new GameRun(this);

										gameRun.FileName = filename;
										gameRun.Mission = missionName;
										gameRun.Time = time;
										gameRun.Size = fi.Length;
										// m_enabled already defaults to false, so this assignment
										// raises no change event during enumeration.
										gameRun.Enabled = false;

										m_gameRuns.Add(gameRun);
									}
								}
							}
						}
						catch (Exception e)
						{
							Logger.Log(LogType.Warning, "Unable to create a list of game event logs. Reason: " + e.Message);
						}
					}
				}

				return m_gameRuns.AsReadOnly();
			}
		}
		private List<GameRun> m_gameRuns;

		/// <summary>
		/// Forces re-enumeration of GameRuns
		/// </summary>
		public void ReloadGameRuns()
		{
			 // The old GameRun objects are discarded along with their parsed event lists.
			 m_gameRuns = null;

			 OnGameEventsChanged();
		}

		/// <summary>
		/// Called whenever game events and/or game runs changed.
		/// </summary>
		internal void OnGameEventsChanged()
		{
			// The null check is needed because the event has no handlers until someone subscribes.
			if (GameEventsChanged != null)
				GameEventsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The event that is fired whenever the behaviour of this manager (e.g. filters) changes.
		/// </summary>
		public event EventHandler GameEventsChanged;

		/// <summary>
		/// The mission for which we manage game event logs for.
		/// </summary>
		private Mission m_mission;

		/// <summary>
		/// The folder to search for game event log files
		/// </summary>
		private string m_folder;

		/// <summary>
		/// A string that the object name of game events must contain to be shown. (e.g. "player")
		/// </summary>
		private string m_entityNameFilter;

		/// <summary>
		/// A string that the type of game events must contain to be shown. (e.g. "Killed")
		/// </summary>
		private string m_eventTypeFilter;

		/// <summary>
		/// The start of the period for filtered game events.
		/// </summary>
		private float m_timeFilterStart;

		/// <summary>
		/// The end of the period for filtered game events.
		/// </summary>
		private float m_timeFilterEnd;
	}
}
