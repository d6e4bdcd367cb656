using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using EntityDatabase;
using DataTypes;
using CommandsSystem;
using System.Windows.Forms;

namespace MissionEditor
{
    /// <summary>
    /// Command that adds one or more markers to the mission, together with the supporting commands
    /// the marker manager generates for each one. The markers are added and become the only
    /// selected markers.
    /// </summary>
    public class CommandAddMarkers : Command
    {
        private Mission m_mission;

        private readonly List<Marker> m_markers;
        private readonly Dictionary<Marker, List<Command>> m_supportingCommandsByMarker;
        
        /// <summary>
        /// The markers are copied into a private list, so later changes to the caller's collection
        /// have no effect on this command.
        /// </summary>
        public CommandAddMarkers(Mission mission, IEnumerable<Marker> markers)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_supportingCommandsByMarker = new Dictionary<Marker, List<Command>>();
            m_markers.AddRange(markers);
        }

        public CommandAddMarkers(Mission mission, Marker marker)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_supportingCommandsByMarker = new Dictionary<Marker, List<Command>>();
            m_markers.Add(marker);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            // On the first execution supporting commands are generated and markers are added
            // to the mission. On the other execution, supporting commands are repeated and markers
            // are returned to the mission.
            if (firstDo == true)
            {
                foreach (Marker marker in m_markers)
                {
                    List<Command> supportingCommands = new List<Command>();
                    IEnumerable<Command> commands = m_mission.MarkerManager.GenerateCommandsOnAddMarker(marker);
                    if (commands != null)
                    {
                        foreach (Command command in commands)
                        {
                            // Each supporting command runs before the marker itself is added, so
                            // the mission is prepared for the new marker first.
                            command.Do(firstDo);
                            supportingCommands.Add(command);
                        }

                        // A marker gets an entry only when the manager returned a command
                        // collection; a null result leaves no entry and later TryGetValue lookups
                        // simply skip it. Adding the same marker twice would throw here, because
                        // the dictionary key already exists.
                        m_supportingCommandsByMarker.Add(marker, supportingCommands);
                    }

                    // The marker is added only after its supporting commands have run; Undo relies
                    // on this order by removing the marker first and then undoing them.
                    m_mission.MarkerManager.AddMarker(marker);
                }
            }
            else
            {
                List<Command> supportingCommands = null;
                foreach (Marker marker in m_markers)
                {
                    // On a redo the supporting commands recorded on the first execution are
                    // replayed instead of generated again, so redo repeats exactly what was
                    // undone.
                    if (m_supportingCommandsByMarker.TryGetValue(marker, out supportingCommands))
                    {
                        foreach (Command command in supportingCommands)
                        {
                            command.Do(firstDo);
                        }
                    }

                    m_mission.MarkerManager.AddMarker(marker);
                }
            }

            // Sets true to markers that are added.
            m_mission.MarkerManager.SelectAllMarkers(false);
            foreach (Marker marker in m_markers)
            {
                marker.Selected = true;
            }
        }

        public override void Undo()
        {
            List<Command> supportingCommands = null;

            // Markers are removed in reverse order of addition, and each marker's supporting
            // commands are undone in reverse after the marker is gone, so every step is unwound in
            // the opposite order to Do.
            for (int i = m_markers.Count - 1; i >= 0; --i)
            {
                m_mission.MarkerManager.RemoveMarker(m_markers[i]);
                if (m_supportingCommandsByMarker.TryGetValue(m_markers[i], out supportingCommands))
                {
                    for (int j = supportingCommands.Count - 1; j >= 0; --j)
                    {
                        supportingCommands[j].Undo();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                // The single-marker name reads the marker's EntityProperties name; a marker
                // without those properties would fail here. An empty list falls into the plural
                // form, for example "Add 0 markers".
                if (m_markers.Count == 1)
                {
                    ShortName name = m_markers[0].GetProperties<EntityProperties>().Name;
                    return string.Format("Add {0} marker", name.Text);
                }
                else
                {
                    return string.Format("Add {0} markers", m_markers.Count);
                }
            }
        }
    }

    /// <summary>
    /// Command that deletes one or more markers from the mission.
    /// </summary>
    public class CommandRemoveMarkers : Command
    {
        private Mission m_mission;
        private readonly List<Marker> m_markers;
        private readonly Dictionary<Marker, List<Command>> m_supportingCommandsByMarker;
        private readonly Dictionary<Marker, bool> m_skippedMarkers;
                
        /// <summary>
        /// Initializes a new instance of the CommandRemoveMarkers
        /// </summary>
        /// <param name="mission">Mission where markers need to be removed</param>
        /// <param name="markers">Collection of markers</param>
        public CommandRemoveMarkers(Mission mission, IEnumerable<Marker> markers)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_supportingCommandsByMarker = new Dictionary<Marker, List<Command>>();
            m_skippedMarkers = new Dictionary<Marker, bool>();
            m_markers.AddRange(markers);            
        }

        /// <summary>
        /// Initializes a new instance of the CommandRemoveMarkers
        /// </summary>
        /// <param name="mission">Mission where marker need to be removed</param>
        /// <param name="marker">Marker to be removed</param>
        public CommandRemoveMarkers(Mission mission, Marker marker)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_supportingCommandsByMarker = new Dictionary<Marker, List<Command>>();
            m_skippedMarkers = new Dictionary<Marker, bool>();
            m_markers.Add(marker);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            // On the first execution supporting commands are generated and markers are removed
            // from the mission. On the other execution, supporting commands are repeated and markers
            // are removed from the mission again.
            if (firstDo == true)
            {
                foreach (Marker marker in m_markers)
                {
                    // Markers that are no longer in the mission are recorded as skipped on the
                    // first execution, so redo and undo leave them alone and never add back a
                    // marker that was never removed.
                    if (!m_mission.MarkerManager.Markers.Contains(marker))
                    {
                        m_skippedMarkers.Add(marker, true);
                    }
                    else
                    {
                        List<Command> supportingCommands = new List<Command>();
                        IEnumerable<Command> commands = m_mission.MarkerManager.GenerateCommandsOnRemoveMarker(marker);
                        if (commands != null)
                        {
                            foreach (Command command in commands)
                            {
                                command.Do(firstDo);
                                supportingCommands.Add(command);
                            }

                            m_supportingCommandsByMarker.Add(marker, supportingCommands);
                        }

                        // The supporting commands run first and the marker is removed afterwards;
                        // Undo adds the marker back first and then undoes those commands in
                        // reverse.
                        m_mission.MarkerManager.RemoveMarker(marker);
                    }
                }
            }
            else
            {
                List<Command> supportingCommands = null;
                foreach (Marker marker in m_markers)
                {
                    // Skipped markers are excluded on redo as well, so this matches the set
                    // recorded on the first execution.
                    if (!m_skippedMarkers.ContainsKey(marker))
                    {
                        if (m_supportingCommandsByMarker.TryGetValue(marker, out supportingCommands))
                        {
                            foreach (Command command in supportingCommands)
                            {
                                command.Do(firstDo);
                            }
                        }

                        m_mission.MarkerManager.RemoveMarker(marker);
                    }
                }
            }
        }

        public override void Undo()
        {
            List<Command> supportingCommands = null;

            for (int i = m_markers.Count - 1; i >= 0; --i)
            {
                // Markers are processed in reverse order, so the mission is restored in the
                // opposite order to the removals.
                if (!m_skippedMarkers.ContainsKey(m_markers[i]))
                {
                    m_mission.MarkerManager.AddMarker(m_markers[i]);
                    if (m_supportingCommandsByMarker.TryGetValue(m_markers[i], out supportingCommands))
                    {
                        for (int j = supportingCommands.Count - 1; j >= 0; --j)
                        {
                            supportingCommands[j].Undo();
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                // The count leaves out skipped markers; for example 3 requested and 1 skipped
                // gives "Delete 2 markers". With a count of 1 the name comes from the first listed
                // marker, which may be a skipped marker and not the one that was removed.
                int markersCount = m_markers.Count - m_skippedMarkers.Count;
                if (markersCount == 1)
                {
                    ShortName name = m_markers[0].GetProperties<EntityProperties>().Name;
                    return string.Format("Delete {0} marker", name.Text);
                }
                else
                {
                    return string.Format("Delete {0} markers", markersCount);
                }
            }
        }
    }

    /// <summary>
    /// Command that change property for one or more markers in the mission.
    /// </summary>
    public class CommandChangeMarkerProperty : Command
    {
        /// <summary>
        /// Per-object record of the value before the change and of the supporting commands
        /// generated for that change, used by both redo and undo.
        /// </summary>
        private class Data
        {
            public BaseProperties properties;
            public object oldValue;
            public readonly List<Command> supportingCommands = new List<Command>();
        }
        
        private Mission m_mission;
        private readonly List<BaseProperties> m_properties;
        private string m_propertyName;
        private object m_newValue;
        private readonly List<Data> m_data;
        
        /// <summary>
        /// Initializes a new instance of the CommandChangeMarkerProperty
        /// </summary>
        /// <param name="mission">Mission where properties need to be changed</param>
        /// <param name="properties">Collections of properties</param>
        /// <param name="propertyName">Name of the property to be changed</param>
        /// <param name="newValue">New value for specified property</param>
        public CommandChangeMarkerProperty(Mission mission, IEnumerable<BaseProperties> properties, string propertyName, object newValue)
        {
            m_mission = mission;
            m_properties = new List<BaseProperties>();
            m_propertyName = propertyName;
            m_newValue = newValue;
            m_data = new List<Data>();
            m_properties.AddRange(properties);            
        }

        /// <summary>
        /// Initializes a new instance of the CommandChangeMarkerProperty
        /// </summary>
        /// <param name="mission">Mission where properties need to be changed</param>
        /// <param name="properties">Collections of properties</param>
        /// <param name="propertyName">Name of the property to be changed</param>
        /// <param name="newValue">New value for specified property</param>
        public CommandChangeMarkerProperty(Mission mission, BaseProperties properties, string propertyName, object newValue)
        {
            m_mission = mission;
            m_properties = new List<BaseProperties>();
            m_propertyName = propertyName;
            m_newValue = newValue;
            m_data = new List<Data>();
            m_properties.Add(properties);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            // On the first execution supporting commands are generated and are executed.
            // On the other executions supporting commands are repeated.
            if (firstDo == true)
            {
                foreach (BaseProperties properties in m_properties)
                {
                    Data data = new Data();
                    data.properties = properties;
                    // The old value is read before the supporting commands run and before the new
                    // value is set, so undo restores the state the user saw.
                    data.oldValue = properties.GetPropertyValue(m_propertyName);                    

                    IEnumerable<Command> commands = m_mission.MarkerManager.GenerateCommandsOnChangeMarkerProperty(properties, m_propertyName, m_newValue);
                    if (commands != null)
                    {
                        foreach (Command command in commands)
                        {
                            command.Do(firstDo);
                            data.supportingCommands.Add(command);
                        }
                    }

                    m_data.Add(data);
                    // The new value is applied after the supporting commands; Undo restores the
                    // old value first and then undoes those commands in reverse.
                    properties.SetPropertyValue(m_propertyName, m_newValue);
                }
            }
            else
            {
                // Redo replays the recorded data instead of generating it again, so it only covers
                // the objects seen on the first execution.
                foreach (Data data in m_data)
                {
                    foreach (Command command in data.supportingCommands)
                    {
                        command.Do(firstDo);
                    }

                    data.properties.SetPropertyValue(m_propertyName, m_newValue);
                }
            }
        }

        public override void Undo()
        {
            for (int i = m_data.Count - 1; i >= 0; --i)
            {
                m_data[i].properties.SetPropertyValue(m_propertyName, m_data[i].oldValue);
                for (int j = m_data[i].supportingCommands.Count - 1; j >= 0; --j)
                {
                    m_data[i].supportingCommands[j].Undo();
                }
            }
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                // The count includes every properties object passed in, for example "Change Name
                // of 3 marker(s)".
                return "Change " + m_propertyName + " of " + m_properties.Count + " marker(s)";
            }
        }
    }

    /// <summary>
    /// Command that move one or more markers in the mission to the specified location.
    /// </summary>
    public class CommandMoveMarkers : Command
    {
        private Mission m_mission;

        private readonly List<Marker> m_markers;
        /// <summary>
        /// Displacement added to each marker position; m_undoDict keeps each marker's position from
        /// before the move.
        /// </summary>
        private SizeF m_move;
        private readonly Dictionary<Marker, PointF> m_undoDict;
        private readonly CompoundCommand m_compoundCommand;
        
        /// <summary>
        /// Initializes a new instance of the CommandMoveMarkers
        /// </summary>
        /// <param name="mission">Mission where markers need to be moved</param>
        /// <param name="markers">Collections of markers</param>
        /// <param name="move">Displacement that need to be applied for markers</param>
        public CommandMoveMarkers(Mission mission, IEnumerable<Marker> markers, SizeF move)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_move = move;
            m_undoDict = new Dictionary<Marker, PointF>();
            m_compoundCommand = new CompoundCommand();

            m_markers.AddRange(markers);
        }

        /// <summary>
        /// Initializes a new instance of the CommandMoveMarkers
        /// </summary>
        /// <param name="mission">Mission where marker need to be moved</param>
        /// <param name="marker">Marker</param>
        /// <param name="move">Displacement that need to be applied for the marker</param>
        public CommandMoveMarkers(Mission mission, Marker marker, SizeF move)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_move = move;
            m_undoDict = new Dictionary<Marker, PointF>();
            m_compoundCommand = new CompoundCommand();

            m_markers.Add(marker);
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        /// <summary>
        /// Each marker's position is recorded on the first execution and every execution moves
        /// from that record, so redo lands where the first move did.
        /// </summary>
        public override void Do(bool firstDo)
        {
            if (firstDo == true)
            {
                foreach (Marker marker in m_markers)
                    m_undoDict[marker] = marker.Position;
            }

            foreach (Marker marker in m_markers)
                marker.Position = m_undoDict[marker] + m_move;
        }

        public override void Undo()
        {
            for (int i = m_markers.Count - 1; i >= 0; --i)
                m_markers[i].Position = m_undoDict[m_markers[i]];
        }

        public override string Name
        {
            get
            {
                return string.Format("Move {0} marker(s)", m_markers.Count);
            }
        }        
    }

    /// <summary>
    /// Command that rotate one or more markers in the mission around specified point.
    /// </summary>
    public class CommandRotateMarkers : Command
    {
        #region Private data
        private Mission m_mission;

        private readonly List<Marker> m_markers = new List<Marker>();
        private PointF m_center;
        /// <summary>
        /// Rotation angle in radians around m_center; UndoData keeps each marker's position and
        /// heading so both can be restored.
        /// </summary>
        private float m_angle;
        private readonly Dictionary<Marker, UndoData> m_undoDict = new Dictionary<Marker, UndoData>();
        private readonly CompoundCommand m_compoundCommand = new CompoundCommand();

        #endregion Private data

        /// <summary>
        /// Initializes a new instance of the CommandRotateMarkers
        /// </summary>
        /// <param name="mission">Mission where markers need to be rotated</param>
        /// <param name="markers">Collections of markers</param>
        /// <param name="center">Center of rotation</param>
        /// <param name="angle">Angle for rotation in radians</param>
        public CommandRotateMarkers(Mission mission, IEnumerable<Marker> markers, PointF center, float angle)
        {
            Initialize(mission, markers, center, angle);
        }

        /// <summary>
        /// Initializes a new instance of the CommandRotateMarkers
        /// </summary>
        /// <param name="mission">Mission where marker need to be rotated</param>
        /// <param name="marker">Marker</param>
        /// <param name="center">Center of rotation</param>
        /// <param name="angle">Angle for rotation in radians</param>
        public CommandRotateMarkers(Mission mission, Marker marker, PointF center, float angle)
        {
            List<Marker> markers = new List<Marker>();
            markers.Add(marker);
            Initialize(mission, markers, center, angle);        
        }

        #region MapObjectCommand Methods

        public override string Name
        {
            get { return string.Format("Rotate {0} marker(s)", m_markers.Count); }
        }

        #endregion MapObjectCommand Methods

        /// <summary>
        /// Shared by both constructors; the markers are copied one by one into the list created by
        /// the field initializer.
        /// </summary>
        private void Initialize(Mission mission, IEnumerable<Marker> markers, PointF center, float angle)
        {
            m_mission = mission;
            m_center = center;
            m_angle = angle;
            foreach (Marker marker in markers)
            {
                m_markers.Add(marker);
            }
        }

        /// <summary>
        /// Turns each marker's position about the center and adds the angle to its heading.
        /// Positions and headings are recorded on the first execution, so redo repeats the same
        /// turn and undo restores both.
        /// </summary>
        public override void Do(bool firstDo)
        {
            if (firstDo == true)
            {
                foreach (Marker marker in m_markers)
                    m_undoDict[marker] = new UndoData(marker.Position, marker.Heading);
            }

            foreach (Marker marker in m_markers)
            {
                UndoData data = m_undoDict[marker];
                marker.Position = MathUtils.Rotate(data.position, m_center, m_angle);
                marker.Heading = data.heading + (float)(m_angle * 180.0 / Math.PI);
            }
        }

        public override void Undo()
        {
            for (int i = m_markers.Count - 1; i >= 0; --i)
            {
                UndoData data = m_undoDict[m_markers[i]];
                m_markers[i].Position = data.position;
                m_markers[i].Heading = data.heading;
            }
        }

        #region Private structures

        private struct UndoData
        {
            public PointF position;
            public float heading;

            public UndoData(PointF position, float heading)
            {
                this.position = position;
                this.heading = heading;
            }
        }

        #endregion Private structures
    }

    /// <summary>
    /// Command that scales one or more markers in the mission around specified point.
    /// </summary>
    public class CommandScaleMarkers : Command
    {
        private Mission m_mission;
        
        private readonly List<Marker> m_markers;
        private PointF m_center;
        /// <summary>
        /// Scale factors for X and Y held as a PointF around m_center; m_undoDict keeps each
        /// marker's position from before scaling.
        /// </summary>
        private PointF m_ratio;
        private readonly Dictionary<Marker, PointF> m_undoDict;
        private readonly CompoundCommand m_compoundCommand;

        /// <summary>
        /// Initializes a new instance of the CommandScaleMarkers
        /// </summary>
        /// <param name="mission">Mission where markers need to be scaled</param>
        /// <param name="markers">Collections of markers</param>
        /// <param name="center">Center of scaling</param>
        /// <param name="ratio">Scale factor</param>
        public CommandScaleMarkers(Mission mission, IEnumerable<Marker> markers, PointF center, PointF ratio)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_center = center;
            m_ratio = ratio;
            m_undoDict = new Dictionary<Marker, PointF>();
            m_compoundCommand = new CompoundCommand();

            m_markers.AddRange(markers);
        }

        /// <summary>
        /// Initializes a new instance of the CommandScaleMarkers
        /// </summary>
        /// <param name="mission">Mission where marker need to be scaled</param>
        /// <param name="marker">Marker</param>
        /// <param name="center">Center of scaling</param>
        /// <param name="ratio">Scale factor</param>
        public CommandScaleMarkers(Mission mission, Marker marker, PointF center, PointF ratio)
        {
            m_mission = mission;
            m_markers = new List<Marker>();
            m_center = center;
            m_ratio = ratio;
            m_undoDict = new Dictionary<Marker, PointF>();
            m_compoundCommand = new CompoundCommand();

            m_markers.Add(marker);
        }

        /// <summary>
        /// Moves each marker away from or towards the center by the ratio on each axis, from the
        /// positions recorded on the first execution.
        /// </summary>
        public override void Do(bool firstDo)
        {
            if (firstDo == true)
            {
                foreach (Marker marker in m_markers)
                    m_undoDict[marker] = marker.Position;
            }

            foreach (Marker marker in m_markers)
            {
                PointF position = m_undoDict[marker];
                marker.Position = new PointF(m_center.X + (position.X - m_center.X) * m_ratio.X, m_center.Y + (position.Y - m_center.Y) * m_ratio.Y);
            }
        }

        public override void Undo()
        {
            for (int i = m_markers.Count - 1; i >= 0; --i)
                m_markers[i].Position = m_undoDict[m_markers[i]];
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                return string.Format("Scale {0} marker(s)", m_markers.Count);
            }
        }        
    }

    /// <summary>
    /// Command that change mission properties.
    /// </summary>
    public class CommandChangeMissionProperties : Command
    {
        private Mission m_mission;
        private MissionProperties m_oldProperties;
        private MissionProperties m_newProperties;

        /// <summary>
        /// Initializes a new instance of the CommandChangeMissionProperties
        /// </summary>
        /// <param name="mission">Mission where properties need to be changed</param>
        /// <param name="properties">New mission properties</param>
        public CommandChangeMissionProperties(Mission mission, MissionProperties properties)
        {
            m_mission = mission;
            m_newProperties = properties;
            // The current properties object is captured when the command is constructed, not when
            // Do runs, so undo restores whatever was set at construction time.
            m_oldProperties = m_mission.MissionProperties;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            // Do and Undo swap whole property objects, so redo needs no firstDo branch.
            m_mission.MissionProperties = m_newProperties;
        }

        public override void Undo()
        {
            m_mission.MissionProperties = m_oldProperties;
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                return "Change mission properties";
            }
        }        
    }

    /// <summary>
    /// Command that cuts currently selected markers into temporary storage (Clipboard) and deletes them from the mission.
    /// </summary>
    public class CommandCut : Command
    {
        private int m_markersCount;
        private readonly List<Marker> m_markers;
        
        private Mission m_mission;
        private readonly CompoundCommand m_command;

        /// <summary>
        /// Initializes a new instance of the CommandCut
        /// </summary>
        /// <param name="mission">Mission</param>
        /// <param name="markers">Collection of markers</param>
        public CommandCut(Mission mission, IEnumerable<Marker> markers)
        {
            m_markers = new List<Marker>();
            m_mission = mission;
            m_command = new CompoundCommand();
            m_markers.AddRange(markers);
        }
        
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            if (firstDo == true)
            {
                // Only the markers returned by the manager are serialized and removed, so this set
                // can differ from the markers passed in.
                ICollection<Marker> copyMarkers = m_mission.MarkerManager.DetermineMarkersToCopy(m_markers.AsReadOnly());

                // This count is stored but never read; Name reports the count of markers passed in
                // instead.
                m_markersCount = copyMarkers.Count;

                // The clipboard is written only on the first execution. Redo removes the markers
                // again but leaves the current clipboard text as it is, and undo never restores
                // it.
                Clipboard.SetText(m_mission.MarkerManager.SerializeMarkersCollectionToString(copyMarkers, null));
                // The removal is wrapped in a compound command built once, so redo and undo go
                // through the same CommandRemoveMarkers instance and keep its record of skipped
                // markers.
                m_command.Commands.Add(new CommandRemoveMarkers(m_mission, copyMarkers));
            }

            m_command.Do(firstDo);
        }

        public override void Undo()
        {
            m_command.Undo();
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                return string.Format("Cut {0} marker(s)", m_markers.Count);
            }
        }        
    }

    /// <summary>
    /// Command that pastes markers.
    /// Pastes the markers' hierarchy from the Clipboard (if the text stored in the Clipboard is empty then nothing will happen),
    /// removes parents that are not in the pasted hierarchy and returns markers to their original coordinates
    /// (original coordinates are token from Clipboard) or shifts markers to the left mouse position
    /// (controls by preserveLocation parameter).
    /// </summary>
    public class CommandPaste : Command
    {
        private Mission m_mission;
        private CommandAddMarkers m_command;
        private EntitySetProperties m_entitySetProperties;

        /// <summary>
        /// Initializes a new instance of the CommandPaste
        /// </summary>
        /// <param name="mission">Mission where markers need to be moved</param>
        /// <param name="location">Coordinates of the left upper corner of the selection frame</param>
        /// <param name="preserveLocation">Indicates whether or not the original coordinates will be stored for the pasting markers</param>
        public CommandPaste(Mission mission, PointF location, EntitySetProperties entitySetProperties, bool preserveLocation)
        {
            m_mission = mission;
            m_entitySetProperties = entitySetProperties;

            // The clipboard is read in the constructor, so the command pastes whatever was there
            // when it was created, even if the clipboard changes before Do runs.
            string text = Clipboard.GetText();
            List<Marker> pasteMarkerList = new List<Marker>();

            // Deserialize the markers stored in the clipboard into a local list
            // when the clipboard text looks like XML.
            if (text.Length > 0 && text[0] == '<')
            {
                // Text that is empty or does not start with '<' is ignored, which leaves an empty
                // list and turns the paste into adding nothing.
                m_mission.MarkerManager.DeserializeMarkersCollectionFromString(text, pasteMarkerList, null, null);
            }

            if (preserveLocation == false)
            {
                // Compute the center of pasted marker list and then offset each one
                // from the center to the left position.
                int count = 0;
                PointF averagePosition = new PointF(0.0f, 0.0f);
                foreach (Marker marker in pasteMarkerList)
                {
                    // We only need to look at the parent marker because supporting already
                    // insures relative location of its children is maintained.
                    if (marker.GetProperties<EntitySetProperties>() == null)
                    {
                        averagePosition.X += marker.Position.X;
                        averagePosition.Y += marker.Position.Y;
                        ++count;
                    }
                }

                // When no marker qualifies, the average stays (0, 0) and the move equals location
                // itself, which avoids dividing by zero.
                if (count > 0)
                {
                    float totalCount = count;
                    averagePosition.X = averagePosition.X / totalCount;
                    averagePosition.Y = averagePosition.Y / totalCount;
                }

                float x = location.X;
                float y = location.Y;
                // Example: markers at (10, 10) and (30, 10) average to (20, 10); pasting at (100,
                // 50) moves every marker by (80, 40), including the markers that were left out of
                // the average.
                SizeF move = new SizeF(x - averagePosition.X, y - averagePosition.Y);

                foreach (Marker marker in pasteMarkerList)
                {
                    PointF updatedPosition = marker.Position + move;
                    marker.Position = updatedPosition;
                }
            }

            // Only remove parent relationship if parent is not in copied marker
            foreach (Marker marker in pasteMarkerList)
            {
                EntityProperties entityProperties = marker.GetProperties<EntityProperties>();

                if (entityProperties != null)
                {
                    // A marker whose parent set is absent or was not pasted along with it is
                    // re-parented to the target entity set, so no pasted marker keeps a parent
                    // outside the pasted group.
                    if (entityProperties.ParentEntitySet == null ||
                        !pasteMarkerList.Contains(entityProperties.ParentEntitySet.GetMarker()))
                    {
                        entityProperties.ParentEntitySet = m_entitySetProperties;
                    }
                }
            }
            
            // Generate add marker command for the new collection markers
            m_command = new CommandAddMarkers(mission, pasteMarkerList);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            m_command.Do(firstDo);
        }

        public override void Undo()
        {
            m_command.Undo();
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get { return string.Format("Paste marker(s)"); }
        }        
    }

    /// <summary>
    /// Command that change attachment count for specific slot.
    /// </summary>
    public class CommandChangeAttachment : Command
    {
        private Mission m_mission;
        private AttachmentsProperties m_properties;
        private Parameter m_slot;
        private int m_count;
        private int m_originalCount;

        /// <summary>
        /// Initializes a new instance of the CommandChangeAttachment
        /// </summary>
        /// <param name="mission">Mission where marker need to be changed</param>
        /// <param name="properties">Attachments properties of the marker</param>
        /// <param name="slot">Nomencalture slot for attachment</param>
        /// <param name="count">Count of attachments in specified slot</param>
        public CommandChangeAttachment(Mission mission, AttachmentsProperties properties, Parameter slot, int count)
        {
            m_mission = mission;
            m_properties = properties;
            m_slot = slot;
            m_count = count;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            if (firstDo == true)
            {
                // The original count is captured only on the first execution, so redo keeps the
                // value from before the first change.
                m_originalCount = m_properties.GetAttachmentForSlot(m_slot).count;
            }

            m_properties.SetAttachmentsCountForSlot(m_slot, m_count);
        }

        public override void Undo()
        {
            m_properties.SetAttachmentsCountForSlot(m_slot, m_originalCount);
        }

        /// <summary>
        /// Gets a string representation for the data encapsulated in the command.
        /// This string will appear in the list of commands in the GUI.
        /// </summary>
        /// <returns>String representation of the data encapsulated in the command</returns>
        public override string Name
        {
            get
            {
                // The name uses the slot's name and the new count, for example "Change attachments
                // count in slot X to 2".
                return "Change attachments count in slot " + m_slot.Name.Text + " to " + m_count;
            }
        }
    }

    /// <summary>
    /// Replaces one element, at m_index, of a list-valued property on each properties object. T
    /// must match the element type of that list, or the casts throw.
    /// </summary>
    public class CommandChangeMarkerPropertyListItem<T> : Command
    {
        private class Data
        {
            public BaseProperties properties;
            public object oldValue;
            public readonly List<Command> supportingCommands = new List<Command>();
        }
        
        private Mission m_mission;
        private readonly List<BaseProperties> m_properties;
        private string m_propertyName;
        private int m_index;
        private object m_newValue;
        private readonly List<Data> m_data;

        #region Command Methods

        public override string Name
        {
            get
            {
                return "Change " + m_propertyName + " of " + m_properties.Count + " marker(s)";
            }
        }

        #endregion Command Methods

        public CommandChangeMarkerPropertyListItem(Mission mission, BaseProperties properties, string propertyName, int index, object newValue)
        {
            m_mission = mission;
            m_properties = new List<BaseProperties>();
            m_propertyName = propertyName;
            m_index = index;
            m_newValue = newValue;
            m_data = new List<Data>();
            m_properties.Add(properties);
        }

        public CommandChangeMarkerPropertyListItem(Mission mission, IEnumerable<BaseProperties> properties, string propertyName, int index, object newValue)
        {
            m_mission = mission;
            m_properties = new List<BaseProperties>();
            m_propertyName = propertyName;
            m_index = index;
            m_newValue = newValue;
            m_data = new List<Data>();
            m_properties.AddRange(properties);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "firstDo")]
        public override void Do(bool firstDo)
        {
            // On the first execution supporting commands are generated and are executed.
            // On the other executions supporting commands are repeated.
            if (firstDo == true)
            {
                foreach (BaseProperties properties in m_properties)
                {
                    // The list is changed in place and then written back through SetPropertyValue,
                    // so the setter sees the change.
                    IList<T> currentValue = (IList<T>)properties.GetPropertyValue(m_propertyName);

                    Data data = new Data();
                    data.properties = properties;
                    // Only the element at m_index is recorded, and an index outside the list
                    // throws here before anything is changed.
                    data.oldValue = currentValue[m_index];

                    // The supporting commands are generated from the new element value, not from
                    // the whole list.
                    IEnumerable<Command> commands = m_mission.MarkerManager.GenerateCommandsOnChangeMarkerProperty(properties, m_propertyName, m_newValue);
                    if (commands != null)
                    {
                        foreach (Command command in commands)
                        {
                            command.Do(firstDo);
                            data.supportingCommands.Add(command);
                        }
                    }

                    m_data.Add(data);

                    currentValue[m_index] = (T)m_newValue;
                    data.properties.SetPropertyValue(m_propertyName, currentValue);
                }
            }
            else
            {
                foreach (Data data in m_data)
                {
                    foreach (Command command in data.supportingCommands)
                    {
                        command.Do(firstDo);
                    }

                    // The list is read again on redo instead of reusing the earlier reference, so
                    // changes made to the property in the meantime are kept.
                    IList<T> currentValue = (IList<T>)data.properties.GetPropertyValue(m_propertyName);
                    currentValue[m_index] = (T)m_newValue;
                    data.properties.SetPropertyValue(m_propertyName, currentValue);
                }
            }
        }

        public override void Undo()
        {
            for (int i = m_data.Count - 1; i >= 0; --i)
            {
                // Only the indexed element is restored, in reverse object order, before that
                // object's supporting commands are undone in reverse.
                IList<T> currentValue = (IList<T>)m_data[i].properties.GetPropertyValue(m_propertyName);
                currentValue[m_index] = (T)m_data[i].oldValue;
                m_data[i].properties.SetPropertyValue(m_propertyName, currentValue);

                for (int j = m_data[i].supportingCommands.Count - 1; j >= 0; --j)
                {
                    m_data[i].supportingCommands[j].Undo();
                }
            }
        }        
    }
}
