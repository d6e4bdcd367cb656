/*
 * Keeps a mission's markers and their current selection, and passes every marker lifecycle event
 * to a fixed, ordered list of aspect managers built in the constructor. Adding or removing a
 * marker notifies each aspect before and after the list changes, hooks or unhooks the marker's
 * events and raises MarkersChanged. The query methods ask the aspects in order and take the first
 * non-null answer, falling back to a single-marker default, while the command generators gather
 * contributions from all aspects. Serialization writes one element per aspect and then the
 * markers. Selection is snapshotted per command-manager state so that undo and redo can restore
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;
using System.ComponentModel.Design.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters;
using System.Xml.Serialization;
using System.IO;
using System.Collections.ObjectModel;
using CommandsSystem;
using EntityDatabase;
using UniqueNameGeneration;

namespace MissionEditor
{
	public partial class MarkerManager
	{
		/// <summary>
		/// Raised with a null EventArgs after a marker is added, removed, or has a property
		/// changed.
		/// </summary>
		public event EventHandler MarkersChanged;
		/// <summary>
		/// Raised once for each SelectedChanged from a registered marker, so selecting n markers
		/// can raise it n times.
		/// </summary>
		public event EventHandler SelectionChanged;

		Mission m_mission;
		List<Marker> m_markers;
		/// <summary>
		/// Holds the markers whose Selected is true, in the order they became selected; it is only
		/// updated by OnMarkerSelectionChanged.
		/// </summary>
		List<Marker> m_selected;
		ICollection<Marker> m_markersBeingAdded;
		/// <summary>
		/// Construction order is kept here and decides which aspect answers first in the
		/// first-non-null queries, the order of notifications, and the order of the serialized
		/// aspect elements.
		/// </summary>
		List<MarkerAspectManager> m_markerAspectsManagers;
		EntityNamesAspectManager m_entityNamesAspectManager;
		WaypointsAspectManager m_waypointsAspectManager;
		UnitsAspectManager m_unitsAspectManager;
		VehiclesAspectManager m_vehiclesAspectManager;
		LuaScriptAspectManager m_luaScriptAspectManager;
		SequencesAspectManager m_sequencesAspectManager;
		EntitySetsAspectManager m_entitySetsAspectManager;
		ObjectivesAspectManager m_objectivesAspectManager;
		CharactersAspectManager m_charactersAspectManager;
		AttachmentsAspectManager m_attachmentsAspectManager;
		MetricsAspectManager m_metricsAspectManager;
		LiveConnectionAspectManager m_liveConnectionAspectManager;
		SmartSpawnpointAspectManager m_smartSpawnpointAspectManager;
		PersonaAspectManager m_personaAspectManager;
		PolygonsAspectManager m_polygonsAspectManager;
		HidingAspectManager m_hidingAspectManager;
		RVAspectManager m_rvAspectManager;
		CheckpointsAspectManager m_checkpointsAspectManager;
		/// <summary>
		/// Maps a CommandsManager.StateId to the list of markers that were selected when a command
		/// was done from that state.
		/// </summary>
		Dictionary<long, List<Marker>> m_selectionCache;

		public MarkerManager(Mission mission)
		{
			m_mission = mission;
			m_markers = new List<Marker>();
			m_selected = new List<Marker>();
			m_markerAspectsManagers = new List<MarkerAspectManager>();
			m_selectionCache = new Dictionary<long,List<Marker>>();

			// Each aspect receives this manager. OnMissionCreated is deferred until all aspects
			// exist, so an aspect may reach the others through the properties below.
			m_entityNamesAspectManager = new EntityNamesAspectManager(this);
			m_markerAspectsManagers.Add(m_entityNamesAspectManager);
			m_waypointsAspectManager = new WaypointsAspectManager(this);
			m_markerAspectsManagers.Add(m_waypointsAspectManager);
			m_unitsAspectManager = new UnitsAspectManager(this);
			m_markerAspectsManagers.Add(m_unitsAspectManager);
			m_vehiclesAspectManager = new VehiclesAspectManager(this);
			m_markerAspectsManagers.Add(m_vehiclesAspectManager);
			m_luaScriptAspectManager = new LuaScriptAspectManager(this);
			m_markerAspectsManagers.Add(m_luaScriptAspectManager);
			m_sequencesAspectManager = new SequencesAspectManager(this);
			m_markerAspectsManagers.Add(m_sequencesAspectManager);
			m_entitySetsAspectManager = new EntitySetsAspectManager(this);
			m_markerAspectsManagers.Add(m_entitySetsAspectManager);
			m_objectivesAspectManager = new ObjectivesAspectManager(this);
			m_markerAspectsManagers.Add(m_objectivesAspectManager);
			m_charactersAspectManager = new CharactersAspectManager(this);
			m_markerAspectsManagers.Add(m_charactersAspectManager);
			m_attachmentsAspectManager = new AttachmentsAspectManager(this);
			m_markerAspectsManagers.Add(m_attachmentsAspectManager);
			m_metricsAspectManager = new MetricsAspectManager(this);
			m_markerAspectsManagers.Add(m_metricsAspectManager);
			m_liveConnectionAspectManager = new LiveConnectionAspectManager(this);
			m_markerAspectsManagers.Add(m_liveConnectionAspectManager);
			m_smartSpawnpointAspectManager = new SmartSpawnpointAspectManager(this);
			m_markerAspectsManagers.Add(m_smartSpawnpointAspectManager);
			m_personaAspectManager = new PersonaAspectManager(this);
			m_markerAspectsManagers.Add(m_personaAspectManager);
			m_polygonsAspectManager = new PolygonsAspectManager(this);
			m_markerAspectsManagers.Add(m_polygonsAspectManager);
			m_hidingAspectManager = new HidingAspectManager(this);
			m_markerAspectsManagers.Add(m_hidingAspectManager);
			m_rvAspectManager = new RVAspectManager(this);
			m_markerAspectsManagers.Add(m_rvAspectManager);
			m_checkpointsAspectManager = new CheckpointsAspectManager(this);
			m_markerAspectsManagers.Add(m_checkpointsAspectManager);

			// These hooks let the selection be snapshotted before a command runs and restored on
			// undo or redo.
			mission.CommandsManager.CommandExecuting += OnCommandExecuting;
			mission.CommandsManager.CommandExecuted += OnCommandExecuted;

			// do this at the end, after all aspect manager have been created
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMissionCreated();
		}

		public Mission Mission
		{
			get { return m_mission; }
		}

		public ReadOnlyCollection<Marker> Markers
		{
			get { return m_markers.AsReadOnly(); }
		}

		public ReadOnlyCollection<Marker> SelectedMarkers
		{
			get { return m_selected.AsReadOnly(); }
		}

		public EntityNamesAspectManager EntityNamesAspectManager
		{
			get { return m_entityNamesAspectManager; }
		}

		public WaypointsAspectManager WaypointsAspectManager
		{
			get { return m_waypointsAspectManager; }
		}

		public UnitsAspectManager UnitsAspectManager
		{
			get { return m_unitsAspectManager; }
		}

		public VehiclesAspectManager VehiclesAspectManager
		{
			get { return m_vehiclesAspectManager; }
		}

		public LuaScriptAspectManager LuaScriptAspectManager
		{
			get { return m_luaScriptAspectManager; }
		}

		public SequencesAspectManager SequencesAspectManager
		{
			get { return m_sequencesAspectManager; }
		}

		public EntitySetsAspectManager EntitySetsAspectManager
		{
			get { return m_entitySetsAspectManager; }
		}

		public ObjectivesAspectManager ObjectivesAspectManager
		{
			get { return m_objectivesAspectManager; }
		}

		public CharactersAspectManager CharactersAspectManager
		{
			get { return m_charactersAspectManager; }
		}

		public AttachmentsAspectManager AttachmentsAspectManager
		{
			get { return m_attachmentsAspectManager; }
		}

		public MetricsAspectManager MetricsAspectManager
		{
			get { return m_metricsAspectManager; }
		}

		public LiveConnectionAspectManager LiveConnectionAspectManager
		{
			get { return m_liveConnectionAspectManager; }
		}

		public SmartSpawnpointAspectManager SmartSpawnpointAspectManager
		{
			get { return m_smartSpawnpointAspectManager; }
		}

		public PersonaAspectManager PersonaAspectManager
		{
			get { return m_personaAspectManager; }
		}

		public PolygonsAspectManager PolygonsAspectManager
		{
			get { return m_polygonsAspectManager; }
		}

		public HidingAspectManager HidingAspectManager
		{
			get { return m_hidingAspectManager; }
		}

		public RVAspectManager RVAspectManager
		{
			get { return m_rvAspectManager; }
		}

		public CheckpointsAspectManager CheckpointsAspectManager
		{
			get { return m_checkpointsAspectManager; }
		}

		/// <summary>
		/// OnMarkerAdding runs while the marker is not yet in Markers, and OnMarkerAdded runs once
		/// it is.
		/// </summary>
		public void AddMarker(Marker marker)
		{
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMarkerAdding(marker);

			// The marker is deselected before its events are hooked, so an incoming Selected state
			// raises no SelectionChanged here and never enters m_selected.
			marker.Selected = false;
			marker.PropertyChanging += OnMarkerPropertyChanging;
			marker.PropertyChanged += OnMarkerPropertyChanged;
			marker.SelectedChanged += OnMarkerSelectionChanged;

			m_markers.Add(marker);

			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMarkerAdded(marker);

			if (MarkersChanged != null)
				MarkersChanged(this, null);
		}

		/// <summary>
		/// OnMarkerRemoving still sees the marker in Markers, and OnMarkerRemoved runs after it is
		/// gone and its events are unhooked.
		/// </summary>
		public void RemoveMarker(Marker marker)
		{
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMarkerRemoving(marker);

			// The marker is deselected while its handlers are still attached, so
			// OnMarkerSelectionChanged can drop it from m_selected before it is unhooked.
			marker.Selected = false;
			m_markers.Remove(marker);
			marker.PropertyChanging -= OnMarkerPropertyChanging;
			marker.PropertyChanged -= OnMarkerPropertyChanged;
			marker.SelectedChanged -= OnMarkerSelectionChanged;

			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMarkerRemoved(marker);

			if (MarkersChanged != null)
				MarkersChanged(this, null);
		}

		/// <summary>
		/// Each change goes through the marker's SelectedChanged, which keeps m_selected in step.
		/// </summary>
		public void SelectAllMarkers(bool select)
		{
			foreach (Marker marker in m_markers.AsReadOnly())
				marker.Selected = select;
		}

		public void InvertSelection()
		{
			foreach (Marker marker in m_markers.AsReadOnly())
				marker.Selected = !marker.Selected;
		}

		public void RemoveAllMarkers()
		{
			// Markers are removed one at a time from the front, so every aspect gets per-marker
			// removal notifications. The loop ends when the list is empty, and an empty list means
			// no calls.
			while (m_markers.AsReadOnly().Count > 0)
				RemoveMarker(m_markers.AsReadOnly()[0]);
		}

		/// <summary>
		/// The first aspect that returns a non-null collection decides the result. Otherwise a
		/// single marker named after the template is created at the given position.
		/// </summary>
		public ICollection<Marker> CreateMarkersFromEntityTemplate(EntityTemplate et, PointF position)
		{
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				ICollection<Marker> ret = manager.CreateMarkersFromEntityTemplate(et, position);
				if (ret != null)
					return ret;
			}

			Marker marker = new Marker(this, et.Name, et);
			marker.Position = position;
			List<Marker> collection = new List<Marker>();
			collection.Add(marker);

			return collection;
		}

		/// <summary>
		/// The first non-null answer from an aspect wins. Otherwise only the given marker is
		/// selected.
		/// </summary>
		public ICollection<Marker> DetermineMarkersToSelect(Marker marker)
		{
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				ICollection<Marker> ret = manager.DetermineMarkersToSelect(marker);
				if (ret != null)
					return ret;
			}

			List<Marker> collection = new List<Marker>();
			collection.Add(marker);

			return collection;
		}

		/// <summary>
		/// Each aspect is asked about each marker. A non-null answer adds its markers, and a null
		/// answer adds the marker itself, with duplicates skipped and first-seen order kept. For
		/// example, with two aspects and input A, where aspect 1 returns {A, B} and aspect 2
		/// returns null, the result is {A, B}. An input marker is left out only if every aspect
		/// returns a collection that excludes it.
		/// </summary>
		public ICollection<Marker> DetermineMarkersToCopy(IEnumerable<Marker> markers)
		{
			List<Marker> list = new List<Marker>();

			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				foreach (Marker marker in markers)
				{
					ICollection<Marker> others = manager.DetermineMarkersToCopy(marker);
					if (others != null)
					{
						foreach (Marker o in others)
							if (!list.Contains(o))
								list.Add(o);
					}
					else
					{
						if (!list.Contains(marker))
							list.Add(marker);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// The commands are concatenated in aspect order and null contributions are skipped, so the
		/// result may be empty but is never null.
		/// </summary>
		public IEnumerable<Command> GenerateCommandsOnAddMarker(Marker marker)
		{
			List<Command> list = new List<Command>();

			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				IEnumerable<Command> others = manager.GenerateCommandsOnAddMarker(marker);
				if (others != null)
					list.AddRange(others);
			}

			return list;
		}

		/// <summary>
		/// This works the same way as GenerateCommandsOnAddMarker, concatenating the removal
		/// commands from all aspects.
		/// </summary>
		public IEnumerable<Command> GenerateCommandsOnRemoveMarker(Marker marker)
		{
			List<Command> list = new List<Command>();

			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				IEnumerable<Command> others = manager.GenerateCommandsOnRemoveMarker(marker);
				if (others != null)
					list.AddRange(others);
			}

			return list;
		}

		/// <summary>
		/// Each aspect is offered the pending property change, and their commands are joined in
		/// aspect order.
		/// </summary>
		public IEnumerable<Command> GenerateCommandsOnChangeMarkerProperty(BaseProperties properties, string propertyName, object newValue)
		{
			List<Command> list = new List<Command>();

			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				IEnumerable<Command> others = manager.GenerateCommandsOnChangeMarkerProperty(properties, propertyName, newValue);
				if (others != null)
					list.AddRange(others);
			}

			return list;
		}

		/// <summary>
		/// Each aspect writes into an element named after its runtime type name, and Deserialize
		/// looks up that same name.
		/// </summary>
		public void Serialize(XmlElement node, ProgressReport progressReportDelegate)
		{
			XmlElement xmlMarkerManager = node.OwnerDocument.CreateElement("MarkerManager");
			node.AppendChild(xmlMarkerManager);

			XmlElement xmlManagers = xmlMarkerManager.OwnerDocument.CreateElement("MarkerAspectManagers");
			xmlMarkerManager.AppendChild(xmlManagers);
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
			{
				XmlElement xmlManager = xmlMarkerManager.OwnerDocument.CreateElement(manager.GetType().Name);
				xmlManagers.AppendChild(xmlManager);
				manager.Serialize(xmlManager);

				// An aspect that wrote no children and no attributes leaves no element behind.
				if (xmlManager.ChildNodes.Count == 0 && xmlManager.Attributes.Count == 0)
					xmlManagers.RemoveChild(xmlManager);
			}

			XmlElement xmlMarkers = xmlMarkerManager.OwnerDocument.CreateElement("Markers");
			xmlMarkerManager.AppendChild(xmlMarkers);
			SerializeMarkersCollection(xmlMarkers, m_markers.AsReadOnly(), progressReportDelegate);
		}

		/// <summary>
		/// An aspect whose element is absent is handed null by the XmlNode indexer. If the
		/// MarkerAspectManagers element is missing, no aspect is called at all.
		/// </summary>
		public void Deserialize(XmlElement node, ProgressReport progressReportDelegate, IList<MarkerDeserializationProblem> problems)
		{
			XmlElement xmlMarkerManager = XmlUtils.FindChildElement(node, "MarkerManager");

			XmlNode xmlManagers = xmlMarkerManager["MarkerAspectManagers"];
			if (xmlManagers != null)
				foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				{
					XmlElement xmlManager = xmlManagers[manager.GetType().Name];
					manager.Deserialize(xmlManager);
				}

			XmlElement xmlMarkers = XmlUtils.FindChildElement(xmlMarkerManager, "Markers");
			List<Marker> lst = new List<Marker>();
			// The markers are read into a separate list first, so the current markers are replaced
			// only after the whole collection has been read. Aspects then see every old marker
			// removed before any new one is added.
			DeserializeMarkersCollection(xmlMarkers, lst, progressReportDelegate, problems);

			RemoveAllMarkers();
			foreach (Marker marker in lst)
				AddMarker(marker);
		}

		/// <summary>
		/// The document has a bare Markers root, and the output is indented with no XML
		/// declaration.
		/// </summary>
		public string SerializeMarkersCollectionToString(IEnumerable<Marker> enumerable, ProgressReport progressReportDelegate)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlMarkers = xmlDocument.CreateElement("Markers");
			xmlDocument.AppendChild(xmlMarkers);

			SerializeMarkersCollection(xmlMarkers, enumerable, progressReportDelegate);

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.CloseOutput = true;
			settings.OmitXmlDeclaration = true;
			settings.Indent = true;

			StringBuilder sb = new StringBuilder();
			XmlWriter writer = XmlWriter.Create(sb, settings);
			xmlDocument.Save(writer);
			writer.Close();

			return sb.ToString();
		}

		/// <summary>
		/// Whitespace and comments are ignored, and the first child element of the document is
		/// taken as the Markers root. The results are appended to the caller's collection and are
		/// not added to this manager.
		/// </summary>
		public void DeserializeMarkersCollectionFromString(string @string, ICollection<Marker> collection, ProgressReport progressReportDelegate, IList<MarkerDeserializationProblem> problems)
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.CloseInput = true;
			readerSettings.IgnoreComments = true;
			readerSettings.IgnoreWhitespace = true;
			XmlReader reader = XmlReader.Create(new StringReader(@string), readerSettings);

			XmlDocument document = new XmlDocument();
			document.Load(reader);
			XmlElement xmlMarkers = XmlUtils.FindFirstChildElement(document);
			DeserializeMarkersCollection(xmlMarkers, collection, progressReportDelegate, problems);
		}

		#region Private operations

		/// <summary>
		/// newValue is passed by reference through each aspect in order, so every aspect sees any
		/// value already changed by an earlier one.
		/// </summary>
		void OnMarkerPropertyChanging(Marker marker, BaseProperties properties, string propertyName, ref object newValue)
		{
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMarkerPropertyChanging(marker, properties, propertyName, ref newValue);
		}

		/// <summary>
		/// MarkersChanged is raised on every property change, after all the aspects have reacted.
		/// </summary>
		void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
		{
			foreach (MarkerAspectManager manager in m_markerAspectsManagers)
				manager.OnMarkerPropertyChanged(marker, properties, propertyName, previousValue);

			if (MarkersChanged != null)
				MarkersChanged(this, null);
		}

		/// <summary>
		/// There is no duplicate check, so each marker is expected to raise SelectedChanged only
		/// when its Selected value actually changes.
		/// </summary>
		void OnMarkerSelectionChanged(Marker marker)
		{
			if (marker.Selected)
				m_selected.Add(marker);
			else
				m_selected.Remove(marker);

			if (SelectionChanged != null)
				SelectionChanged(this, null);
		}

		/// <summary>
		/// On Redo the selection saved for the current StateId is restored before the command runs
		/// again. On Do the current selection is saved under that StateId.
		/// </summary>
		void OnCommandExecuting(CommandsManager manager, Command command, CommandsSystem.ExecutionMode executionMode)
		{
			if (executionMode == CommandsSystem.ExecutionMode.Redo)
			{
				List<Marker> list = null;
				if (m_selectionCache.TryGetValue(manager.StateId, out list))
				{
					SelectAllMarkers(false);
					foreach (Marker marker in list)
						marker.Selected = true;
				}
			}
			else if (executionMode == CommandsSystem.ExecutionMode.Do)
			{
				List<Marker> list = new List<Marker>();
				list.AddRange(m_selected.AsReadOnly());
				// This overwrites any earlier snapshot taken for the same StateId.
				m_selectionCache[manager.StateId] = list;
			}
		}

		/// <summary>
		/// After an undo, the selection saved under the StateId the manager reports at that point
		/// is restored. If no snapshot exists, the selection is left unchanged.
		/// </summary>
		void OnCommandExecuted(CommandsManager manager, Command command, CommandsSystem.ExecutionMode executionMode)
		{
			List<Marker> list = null;
			if (executionMode == CommandsSystem.ExecutionMode.Undo && m_selectionCache.TryGetValue(manager.StateId, out list))
			{
				SelectAllMarkers(false);
				foreach (Marker marker in list)
					marker.Selected = true;
			}
		}

		#endregion
	};

} // namespace MissionEditor
