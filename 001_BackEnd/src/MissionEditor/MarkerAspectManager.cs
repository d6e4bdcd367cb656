using System.Collections.Generic;
using System.Xml;			// XmlElement
using System.Drawing;		// PointF
using EntityDatabase;
using CommandsSystem;

namespace MissionEditor
{
	/// <summary>
	/// Base for per-concern extensions of the marker manager; every hook defaults to doing nothing
	/// or returning null, so subclasses override only what they need.
	/// </summary>
	public abstract class
	MarkerAspectManager
	{
		public MarkerAspectManager(MarkerManager markerManager)
		{
			m_markerManager = markerManager;
		}

		public MarkerManager MarkerManager
		{
			get { return m_markerManager; }
		}

		public Mission Mission
		{
			get { return m_markerManager.Mission; }
		}

		public virtual void OnMissionCreated()
		{ }

		public virtual void OnMarkerAdding(Marker marker)
		{ }

		public virtual void OnMarkerAdded(Marker marker)
		{ }

		/// <summary>
		/// Called just before a marker is about to be removed.
		/// </summary>
		public virtual void OnMarkerRemoving(Marker marker)
		{ }

		/// <summary>
		/// Called after a marker was removed.
		/// </summary>
		public virtual void OnMarkerRemoved(Marker marker)
		{ }

		/// <summary>
		/// Called before a properties value is to be changed.
		/// </summary>
		public virtual void OnMarkerPropertyChanging(Marker marker, BaseProperties properties, string propertyName, ref object newValue)
		{ }

		/// <summary>
		/// Called after a properties value has been changed.
		/// </summary>
		public virtual void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
		{ }

		/// <summary>
		/// Gets called to generate all the commands to be added when changing a value.
		/// </summary>
		public virtual IEnumerable<Command> GenerateCommandsOnChangeMarkerProperty(BaseProperties properties, string propertyName, object newValue)
		{ return null; }

		/// <summary>
		/// Gets called to generate all the commands to be added when adding a marker.
		/// </summary>
		public virtual IEnumerable<Command> GenerateCommandsOnAddMarker(Marker marker)
		{ return null; }

		/// <summary>
		/// Gets called to generate all the commands to be added when removing a marker.
		/// </summary>
		public virtual IEnumerable<Command> GenerateCommandsOnRemoveMarker(Marker marker)
		{ return null; }

		/// <summary>
		/// Gets called to generate all the markers to be created when a marker is created from a particular template.
		/// </summary>
		public virtual ICollection<Marker> CreateMarkersFromEntityTemplate(EntityTemplate et, PointF position)
		{ return null; }

		/// <summary>
		/// An aspect gets a chance to specify which markers are being selected when a particular marker is selected.
		/// </summary>
		public virtual ICollection<Marker> DetermineMarkersToSelect(Marker marker)
		{ return null; }

		/// <summary>
		/// An aspect gets a chance to specify which markers are being copied when a particular marker is copied.
		/// </summary>
		public virtual ICollection<Marker> DetermineMarkersToCopy(Marker marker)
		{ return null; }

		public virtual void Serialize(XmlElement node)
		{ }

		public virtual void Deserialize(XmlElement node)
		{ }

		private MarkerManager m_markerManager;
	}
}
