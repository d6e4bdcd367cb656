/*
 * Defines several per-marker property sets for a mission editor, each built on BaseProperties and
 * each overriding Serialize and Deserialize to write and read XML attributes on a marker's
 * element. References to other markers, such as the seating vehicle, the next waypoint and signal
 * waypoints, are written as integer ids looked up in a Marker-to-int map. They are read back
 * through the reverse map, so loading only restores a link when the referenced marker is already
 * in that map. Public setters compare against the stored value and then pass the property name and
 * field to SetProperty, and some of them validate first and throw. Deserialize assigns fields
 * directly rather than going through the setters. Several lookups, such as template parameters,
 * script sources and entity templates, go through the marker's MarkerManager, then its Mission,
 * then its DatabaseManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EntityDatabase;

namespace MissionEditor
{
    #region GroupMemberProperties
    /// <summary>
    /// Holds the list of group names a marker belongs to.
    /// </summary>
    public class GroupMemberProperties : BaseProperties
    {
        public GroupMemberProperties(Marker marker, string name)
            : base(marker, name)
        {
        }

        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            {
                // Groups are numbered from one in list order, so ["Alpha", "Bravo"] becomes
                // Group1="Alpha" and Group2="Bravo"; Deserialize relies on the same numbering.
                int i = 1;
                foreach (string group in new List<string>(m_groups))
                {
                    node.SetAttribute("Group" + i.ToString(), group);
                    ++i;
                }
            }
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // Reads Group1, Group2 and onward until the first missing number, so a gap ends
            // reading: Group1 and Group3 without Group2 yields only Group1. Names are appended to
            // the current list without clearing it, and they are not run through the Groups
            // setter's checks.
            int i = 1;
            if (node.HasAttribute("Group" + i.ToString()))
                do
                {
                    m_groups.Add(XmlUtils.GetAttributeValue<string>(node, "Group" + i.ToString()));
                    ++i;
                } while (node.HasAttribute("Group" + i.ToString()));
        }


        public IList<string> Groups
        {
            // Returns a copy, so callers cannot change the stored list without going through the
            // setter.
            get { return new List<string>(m_groups); }
            set
            {
                {
                    {
                        // Duplicates are detected after ToLower, so "Alpha" followed by "alpha"
                        // throws. Every name is checked before anything is stored, so a failing
                        // value leaves the current groups untouched.
                        Dictionary<string, bool> tempGroupsForTest = new Dictionary<string, bool>();
                        foreach (string group in value)
                        {
                            if (tempGroupsForTest.ContainsKey(group.ToLower()))
                                throw new Exception("Group \"" + group + "\" assigned more than once.");
                            else if (!EntityNamesAspectManager.VerifyEntityName(group))
                                throw new Exception("Invalid group name. Group name must be a valid Lua identifier and must not contain underscores.");

                            tempGroupsForTest.Add(group.ToLower(), true);
                        }
                    }

                    // Stores a fresh list rather than the caller's list.
                    List<string> newValue = new List<string>();
                    newValue.AddRange(value);

                    SetProperty("Groups", ref m_groups, newValue);
                }
            }
        }

        public bool ContainsGroup(string group)
        {
            // This lookup uses ordinary case-sensitive string equality, unlike the case-folded
            // duplicate check in the Groups setter.
            return m_groups.Contains(group);
        }

        private List<string> m_groups = new List<string>();
    }
    #endregion

    #region CharacterProperties

    /// <summary>
    /// Stores the nullable vehicle/seat/mounted indicator triple.
    /// </summary>
    public class CharacterSeating
    {
        /// <summary>
        /// Stores the three values exactly as given, with no checks.
        /// </summary>
        public CharacterSeating(VehicleMountProperties vehicle, string seatName, bool mounted)
        {
            m_vehicle = vehicle;
            m_seatName = seatName;
            m_mounted = mounted;
        }

        /// <summary>
        /// The empty form has a null vehicle, a null seat name and mounted false, which
        /// CharacterProperties treats as not seated.
        /// </summary>
        public CharacterSeating()
        {
        }

        public VehicleMountProperties Vehicle
        {
            get { return m_vehicle; }
        }

        public string SeatName
        {
            get { return m_seatName; }
        }

        public bool Mounted
        {
            get { return m_mounted; }
        }

        /// <summary>
        /// There are only getters, so an instance never changes after construction; a new seating
        /// is applied by assigning a new instance to CharacterProperties.Seating.
        /// </summary>
        private VehicleMountProperties m_vehicle;
        private string m_seatName;
        private bool m_mounted;
    }


    public class CharacterProperties : BaseProperties
    {
        /// <summary>
        /// Starts as AI-controlled and unseated, with experience taken from the database rather
        /// than overridden.
        /// </summary>
        public CharacterProperties(Marker marker, string name)
            : base(marker, name)
        {
            m_controlMode = CharacterControlMode.AI;
            m_seating = new CharacterSeating();
            m_experienceOverridden = false;
        }

        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            {
                CharacterControlMode temp = m_controlMode;
                // ControlMode is always written, as the enum member's name.
                node.SetAttribute("ControlMode", temp.ToString());
            }

            // Experience is written only while overridden, so on load the attribute's presence
            // alone restores the override flag.
            if (m_experienceOverridden)
            {
                {
                    CharacterExperience temp = m_experience;
                    node.SetAttribute("Experience", temp.ToString());
                }
            }

            {
                CharacterSeating seating = m_seating;
                int id;
                // Seating is written only when a vehicle is set and its marker has an id in the
                // map. Otherwise no seating attributes are written, and the character loads
                // unseated.
                if (seating.Vehicle != null && markerIdsMap.TryGetValue(seating.Vehicle.GetMarker(), out id))
                {
                    {
                        int temp = id;
                        node.SetAttribute("VehicleID", temp.ToString());
                    }
                    node.SetAttribute("SeatName", m_seating.SeatName);
                    {
                        bool temp = m_seating.Mounted;
                        node.SetAttribute("Mounted", temp.ToString());
                    }
                }
            }
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // ControlMode is read without a default, while Experience falls back to Green when
            // absent.
            m_controlMode = XmlUtils.GetAttributeValue<CharacterControlMode>(node, "ControlMode");
            m_experience = XmlUtils.GetAttributeValue<CharacterExperience>(node, "Experience", CharacterExperience.Green);
            m_experienceOverridden = node.HasAttribute("Experience");

            // A VehicleID of 0, meaning none was written, or an id not in the map leaves the
            // seating as the constructor created it.
            int vehicleID = XmlUtils.GetAttributeValue<int>(node, "VehicleID", 0);
            Marker vehicle;
            if (vehicleID != 0 && markerIdsMap.TryGetValue(vehicleID, out vehicle))
            {
                // The seat refers to the vehicle marker's VehicleMountProperties, matching what
                // Serialize resolves back to a marker.
                VehicleMountProperties vehicleMountProperties = vehicle.GetProperties<VehicleMountProperties>();
                string seatName = XmlUtils.GetAttributeValue<string>(node, "SeatName");
                bool mounted = XmlUtils.GetAttributeValue<bool>(node, "Mounted");
                m_seating = new CharacterSeating(vehicleMountProperties, seatName, mounted);
            }
        }


        /// <summary>
        /// How the character is controlled - is it player, AI or scenario script?
        /// </summary>
        public CharacterControlMode ControlMode
        {
            get { return m_controlMode; }
            set { if (value != m_controlMode) SetProperty("ControlMode", ref m_controlMode, value); }
        }

        /// <summary>
        /// Records whether this character starts out mounted in a vehicle, and which one.
        /// </summary>
        public CharacterSeating Seating
        {
            get { return m_seating; }
            set
            {
                {
                    CharacterSeating temp = m_seating;
                    // Compares field by field, with the vehicle compared by reference, so
                    // assigning a new but equal seating does not call SetProperty. The value must
                    // not be null, since its members are read.
                    if ((object)value.Vehicle != (object)temp.Vehicle || value.SeatName != temp.SeatName || value.Mounted != m_seating.Mounted)
                        SetProperty("Seating", ref m_seating, value);
                }
            }
        }

        /// <summary>
        /// Soldier experience.
        /// </summary>
        public CharacterExperience Experience
        {
            // When not overridden, the getter reports the database value and ignores m_experience.
            // Setting Experience alone therefore changes the field but not what the getter returns
            // until ExperienceOverridden is true. The setter compares against the field, not
            // against the getter's result.
            get { return m_experienceOverridden ? m_experience : GetDatabaseExperience(GetMarker()); }
            set { if (value != m_experience) SetProperty("Experience", ref m_experience, value); }
        }

        /// <summary>
        /// Are you using soldier experience override?
        /// </summary>
        public bool ExperienceOverridden
        {
            get { return m_experienceOverridden; }
            set { if (value != m_experienceOverridden) SetProperty("ExperienceOverridden", ref m_experienceOverridden, value); }
        }

        /// <summary>
        /// Looks up a parameter of the marker's entity template through the mission's
        /// DatabaseManager, using the listed short names. Its value is cast to int and then to the
        /// enum, and Green is returned when no parameter is found.
        /// </summary>
        private CharacterExperience GetDatabaseExperience(Marker marker)
        {
            {
                EntityDatabase.EntityTemplate template = marker.GetProperties<EntityProperties>().EntityTemplate;
                Parameter p = ((marker.MarkerManager != null) ? marker.MarkerManager.Mission : null).DatabaseManager.GetParameter(
                    template,
                    new DataTypes.ShortName("AISoldier"),
                    new DataTypes.ShortName("experience"), new DataTypes.ShortName("morale"), new DataTypes.ShortName("UnitAI"));
                if (p != null)
                    return (CharacterExperience)(int)p.Value;
            }
            return CharacterExperience.Green;
        }

        private CharacterControlMode m_controlMode;
        private CharacterSeating m_seating;

        private CharacterExperience m_experience;
        private bool m_experienceOverridden;
    }
    #endregion

    #region WaypointProperties
    /// <summary>
    /// Holds a waypoint's link to the next waypoint, its movement and script settings, the
    /// waypoints it signals, its blocker logic, a delay and a user script.
    /// </summary>
    public class WaypointProperties : BaseProperties
    {
        public WaypointProperties(Marker marker, string name)
            : base(marker, name)
        {
        }

        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            // The next waypoint is saved as its marker's id, and only when it is set and that
            // marker is in the map.
            if (m_nextWaypoint != null)
            {
                WaypointProperties temp = m_nextWaypoint;
                int id;
                if (markerIdsMap.TryGetValue(temp.GetMarker(), out id))
                {
                    {
                        int temp_0 = id;
                        node.SetAttribute("NextWaypoint", temp_0.ToString());
                    }
                }
            }

            {
                // RapidMove is always written, in bool.ToString form.
                bool temp = m_rapidMove;
                node.SetAttribute("RapidMove", temp.ToString());
            }

            {
                // Stance, Doctrine and Formation are saved by name and omitted when null;
                // Deserialize resolves the names back through the ScriptManager.
                ScriptManager.ScriptSourceInfo temp = m_stance;
                if (temp != null)
                    node.SetAttribute("Stance", temp.name);
            }

            {
                ScriptManager.ScriptSourceInfo temp = m_doctrine;
                if (temp != null)
                    node.SetAttribute("Doctrine", temp.name);
            }

            {
                ScriptManager.ScriptSourceInfo temp = m_formation;
                if (temp != null)
                    node.SetAttribute("Formation", temp.name);
            }

            {
                // Signals are written as Signal0, Signal1 and onward, numbered from zero by their
                // position in the list. This differs from the one-based Group numbering used
                // above.
                for (int i = 0; i < new List<WaypointProperties>(m_signals).Count; ++i)
                {
                    List<WaypointProperties> temp_signals = new List<WaypointProperties>();
                    temp_signals.AddRange(m_signals);
                    {
                        int id;
                        // A signal whose marker has no id in the map gets no attribute at its
                        // index.
                        if (markerIdsMap.TryGetValue(temp_signals[i].GetMarker(), out id))
                        {
                            {
                                int temp_0 = id;
                                int temp_i = i;
                                node.SetAttribute("Signal" + temp_i.ToString(), temp_0.ToString());
                            }
                        }
                    }
                }
            }

            {
                WaypointBlockerLogic temp = m_blockerLogic;
                node.SetAttribute("BlockerLogic", temp.ToString());
            }

            {
                float temp = m_delay;
                node.SetAttribute("Delay", temp.ToString());
            }

            // UserScript is always written, as an empty string when no script is set.
            node.SetAttribute("UserScript", m_userScript);
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // A missing attribute gives id 0. An id that is not in the map leaves the current next
            // waypoint unchanged.
            int nextWaypointID = XmlUtils.GetAttributeValue<int>(node, "NextWaypoint", 0);
            Marker nextWaypoint;
            if (markerIdsMap.TryGetValue(nextWaypointID, out nextWaypoint))
                m_nextWaypoint = nextWaypoint.GetProperties<WaypointProperties>();

            m_rapidMove = XmlUtils.GetAttributeValue<bool>(node, "RapidMove", false);


            // Each script name is resolved through the mission's ScriptManager with the matching
            // Get...ScriptSourceInfo call, and only when the attribute exists.
            string stanceName = XmlUtils.GetAttributeValue<string>(node, "Stance", null);
            if (stanceName != null)
                m_stance = ((GetMarker().MarkerManager != null) ? GetMarker().MarkerManager.Mission : null).DatabaseManager.ScriptManager.GetStanceScriptSourceInfo(stanceName);

            string doctrineName = XmlUtils.GetAttributeValue<string>(node, "Doctrine", null);
            if (doctrineName != null)
                m_doctrine = ((GetMarker().MarkerManager != null) ? GetMarker().MarkerManager.Mission : null).DatabaseManager.ScriptManager.GetDoctrineScriptSourceInfo(doctrineName);

            string formationName = XmlUtils.GetAttributeValue<string>(node, "Formation", null);
            if (formationName != null)
                m_formation = ((GetMarker().MarkerManager != null) ? GetMarker().MarkerManager.Mission : null).DatabaseManager.ScriptManager.GetFormationScriptSourceInfo(formationName);

            {
                {
                    int i = 0;
                    int signal;
                    // Reads Signal0 onward until an attribute is missing or holds 0. Ids not found
                    // in the map are skipped, but the index still advances, and found waypoints
                    // are appended to the current list.
                    while ((signal = XmlUtils.GetAttributeValue<int>(node, "Signal" + i.ToString(), 0)) != 0)
                    {
                        Marker markerSignal;
                        if (markerIdsMap.TryGetValue(signal, out markerSignal))
                            m_signals.Add(markerSignal.GetProperties<WaypointProperties>());
                        ++i;
                    }
                }
            }
            // Defaults when absent: BlockerLogic And, Delay 0 and UserScript empty.
            m_blockerLogic = XmlUtils.GetAttributeValue<WaypointBlockerLogic>(node, "BlockerLogic", WaypointBlockerLogic.And);

            m_delay = XmlUtils.GetAttributeValue<float>(node, "Delay", 0);

            m_userScript = XmlUtils.GetAttributeValue<string>(node, "UserScript", "");
        }


        public WaypointProperties NextWaypoint
        {
            get { return m_nextWaypoint; }
            set { if (value != m_nextWaypoint) SetProperty("NextWaypoint", ref m_nextWaypoint, value); }
        }

        public bool RapidMove
        {
            get { return m_rapidMove; }
            set { if (value != m_rapidMove) SetProperty("RapidMove", ref m_rapidMove, value); }
        }

        public ScriptManager.ScriptSourceInfo Stance
        {
            get { return m_stance; }
            set { if (value != m_stance) SetProperty("Stance", ref m_stance, value); }
        }
        public ScriptManager.ScriptSourceInfo Doctrine
        {
            get { return m_doctrine; }
            set { if (value != m_doctrine) SetProperty("Doctrine", ref m_doctrine, value); }
        }
        public ScriptManager.ScriptSourceInfo Formation
        {
            get { return m_formation; }
            set { if (value != m_formation) SetProperty("Formation", ref m_formation, value); }
        }

        public List<WaypointProperties> Signals
        {
            // Returns a copy, so changes to the returned list do not reach the stored signals.
            get { return new List<WaypointProperties>(m_signals); }
            set
            {
                {
                    // Drops nulls and repeats while keeping the first-seen order, so [A, null, B,
                    // A] becomes [A, B]. SetProperty is called even when the result equals the
                    // current list.
                    List<WaypointProperties> signals = new List<WaypointProperties>();
                    {
                        foreach (WaypointProperties wp in value)
                        {
                            if (wp != null && !signals.Contains(wp))
                                signals.Add(wp);
                        }
                    }
                    SetProperty("Signals", ref m_signals, signals);
                }
            }
        }

        public WaypointBlockerLogic BlockerLogic
        {
            get { return m_blockerLogic; }
            set { if (value != m_blockerLogic) SetProperty("BlockerLogic", ref m_blockerLogic, value); }
        }

        public float Delay
        {
            get { return m_delay; }
            set { if (value != m_delay) SetProperty("Delay", ref m_delay, value); }
        }

        public string UserScript
        {
            get { return m_userScript; }
            set { if (value != m_userScript) SetProperty("UserScript", ref m_userScript, value); }
        }


        // private attributes.
        private WaypointProperties m_nextWaypoint;
        /// <summary>
        /// Fields start at their type defaults; m_userScript starts empty, so Serialize has a
        /// string to write even if no script was ever set.
        /// </summary>
        private bool m_rapidMove;
        private ScriptManager.ScriptSourceInfo m_stance;
        private ScriptManager.ScriptSourceInfo m_doctrine;
        private ScriptManager.ScriptSourceInfo m_formation;
        private WaypointBlockerLogic m_blockerLogic;
        private float m_delay;
        private List<WaypointProperties> m_signals = new List<WaypointProperties>();
        private string m_userScript = "";
    }
    #endregion

    #region AreaProperties
    /// <summary>
    /// Holds the box size of an area marker as width, height and length.
    /// </summary>
    public class AreaProperties : BaseProperties
    {
        public AreaProperties(Marker marker, string name)
            : base(marker, name)
        {
        }

        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            // Packs the size as X=width, Y=height, Z=length; Deserialize and the Size property use
            // the same order.
            DataTypes.Float3 size = new DataTypes.Float3(m_width, m_height, m_length);
            node.SetAttribute("Size", size.ToString());
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // Size is read without a default, and its components are unpacked in the order
            // Serialize packed them.
            DataTypes.Float3 size = XmlUtils.GetAttributeValue<DataTypes.Float3>(node, "Size");
            m_width = size.X;
            m_height = size.Y;
            m_length = size.Z;
        }

        public float Width
        {
            get { return m_width; }
            set { if (value != m_width) SetProperty("Width", ref m_width, value); }
        }
        public float Length
        {
            get { return m_length; }
            set { if (value != m_length) SetProperty("Length", ref m_length, value); }
        }
        public float Height
        {
            get { return m_height; }
            set { if (value != m_height) SetProperty("Height", ref m_height, value); }
        }

        public DataTypes.Float3 Size
        {
            // Builds a new Float3 from the three fields on every read.
            get { return new DataTypes.Float3(m_width, m_height, m_length); }
            set
            {
                {
                    // Each axis is applied on its own, under its own property name, and only when
                    // it differs. Setting (1000, 50, 1000) on the defaults therefore calls
                    // SetProperty only for Height.
                    float temp = value.X;
                    if (temp != m_width)
                        SetProperty("Width", ref m_width, temp);
                }
                {
                    float temp = value.Y;
                    if (temp != m_height)
                        SetProperty("Height", ref m_height, temp);
                }
                {
                    float temp = value.Z;
                    if (temp != m_length)
                        SetProperty("Length", ref m_length, temp);
                }
            }
        }


        /// <summary>
        /// Defaults: width and length 1000, height 10000.
        /// </summary>
        private float m_width = 1000;
        private float m_length = 1000;
        private float m_height = 10000;
    };
    #endregion

    #region LuaScriptProperties
    public class LuaScriptProperties : BaseProperties
    {
        /// <summary>
        /// The category comes from a string parameter of the marker's entity template, read once
        /// here. "mission" maps to Mission with script name "level", "secondary" maps to Secondary
        /// with script name "secondary", "library" and "editor" map to categories with an empty
        /// name, and any other string throws. Category is never serialized, so on load it still
        /// comes from this lookup.
        /// </summary>
        public LuaScriptProperties(Marker marker, string name) : base(marker, name)
        {
            m_script = "-- Write your LUA script here\n";
            string category = ((marker.MarkerManager != null) ? marker.MarkerManager.Mission : null).DatabaseManager.GetParameter(
                marker.GetProperties<EntityProperties>().EntityTemplate,
                new DataTypes.ShortName("LuaScript"),
                new DataTypes.ShortName("category"), new DataTypes.ShortName("LuaScript"), (DataTypes.ShortName)null).ValueString;
            if (category == "mission")
            {
                m_category = ScriptCategory.Mission;
                m_scriptName = "level";
            }
            else if (category == "secondary")
            {
                m_category = ScriptCategory.Secondary;
                m_scriptName = "secondary";
            }
            else if (category == "library")
            {
                m_category = ScriptCategory.Library;
                m_scriptName = "";
            }
            else if (category == "editor")
            {
                m_category = ScriptCategory.Editor;
                m_scriptName = "";
            }
            else
                throw new Exception("Unknown script category + \"" + category + "\".");
        }

        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            node.SetAttribute("ScriptName", m_scriptName);
            // Only Mission and Secondary scripts save their text, as the inner text of a child
            // Script element; Library and Editor scripts save only ScriptName.
            switch (m_category)
            {
                case ScriptCategory.Mission:
                case ScriptCategory.Secondary:
                    {
                        XmlElement element = node.OwnerDocument.CreateElement("Script");
                        node.AppendChild(element);
                        element.InnerText = m_script;
                        break;
                    }
            }
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // ScriptName is read without a default, and the script text is loaded only for the
            // categories that Serialize writes it for.
            m_scriptName = XmlUtils.GetAttributeValue<string>(node, "ScriptName");
            switch (m_category)
            {
                case ScriptCategory.Mission:
                case ScriptCategory.Secondary:
                    {
                        {
                            // Prefers the child Script element. When it is missing, the text is
                            // read from a Script attribute, falling back to the same placeholder
                            // text the constructor sets.
                            XmlElement element = node["Script"];
                            if (element != null)
                                m_script = element.InnerText;
                            else
                                m_script = XmlUtils.GetAttributeValue<string>(node, "Script", "-- Write your LUA script here\n");
                        }
                        break;
                    }
            }
        }

        public ScriptCategory Category
        {
            get { return m_category; }
        }

        public string ScriptName
        {
            get { return m_scriptName; }
            // Also calls SetProperty when the current name is null, even if the new value is null
            // as well.
            set { if (m_scriptName == null || value != m_scriptName) SetProperty("ScriptName", ref m_scriptName, value); }
        }

        public string Script
        {
            get { return m_script; }
            set
            {
                // Library scripts reject any change and throw before the value is compared; Editor
                // scripts can be changed.
                if (m_category == ScriptCategory.Library)
                    throw new Exception("Cannot change library script.");
                if (value != m_script)
                    SetProperty("Script", ref m_script, value);
            }
        }

        /// <summary>
        /// Fixed at construction and exposed only through a getter.
        /// </summary>
        private ScriptCategory m_category;
        private string m_scriptName;
        private string m_script;
    }
    #endregion

    #region AlternateTemplateProperties
    public class AlternateTemplateProperties : BaseProperties
    {
        public AlternateTemplateProperties(Marker marker, string name)
            : base(marker, name)
        {
            // Two null slots, so the list always has exactly two entries for Serialize to index.
            m_alternateTemplates.Add(null);
            m_alternateTemplates.Add(null);
        }


        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            {
                // Each slot is saved by its template ID, as AlternateTemplate1 for slot 0 and
                // AlternateTemplate2 for slot 1, and omitted when the slot is null.
                if (m_alternateTemplates[0] != null)
                {
                    {
                        long temp = m_alternateTemplates[0].ID;
                        node.SetAttribute("AlternateTemplate1", temp.ToString());
                    }
                }
            }

            {
                if (m_alternateTemplates[1] != null)
                {
                    {
                        long temp = m_alternateTemplates[1].ID;
                        node.SetAttribute("AlternateTemplate2", temp.ToString());
                    }
                }
            }
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // Clears the list and adds exactly two results from Find, keeping the two-slot shape.
            // A missing attribute passes 0 to Find.
            m_alternateTemplates.Clear();
            long templateID1 = XmlUtils.GetAttributeValue<long>(node, "AlternateTemplate1", 0);
            long templateID2 = XmlUtils.GetAttributeValue<long>(node, "AlternateTemplate2", 0);

            m_alternateTemplates.Add(((GetMarker().MarkerManager != null) ? GetMarker().MarkerManager.Mission : null).DatabaseManager.Database.TableEntityTemplate.Find(templateID1));
            m_alternateTemplates.Add(((GetMarker().MarkerManager != null) ? GetMarker().MarkerManager.Mission : null).DatabaseManager.Database.TableEntityTemplate.Find(templateID2));
        }


        public List<EntityTemplate> AlternateTemplates
        {
            get { return new List<EntityTemplate>(m_alternateTemplates); }
            set
            {
                {
                    {
                        // The value must have exactly two entries, and neither may be the marker's
                        // own base template; either failure throws before SetProperty is called.
                        if (value.Count != 2)
                            throw new Exception("Alternate templates list does not have 2 elements.");
                        for (int i = 0; i < value.Count; ++i)
                        {
                            EntityTemplate t = GetMarker().GetProperties<EntityProperties>().EntityTemplate;
                            // The error message reads value[i].Name, which is the base template
                            // itself.
                            if (value[i] == t)
                                throw new Exception("Alternate template " + (i + 1) + " cannot be the same as the base template \"" + value[i].Name.Text + "\".");
                        }
                    }

                    SetProperty("AlternateTemplates", ref m_alternateTemplates, value);
                }
            }
        }

        /// <summary>
        /// Returns the templates whose mission-editor altTempGroup tag equals the base template's
        /// tag, in table order, excluding the base template by reference. An empty or null base tag
        /// gives an empty list, so untagged templates have no allowed alternates.
        /// </summary>
        static public List<EntityTemplate> GetAllowedAlternateTemplates(DatabaseManager databaseManager, EntityTemplate baseEt)
        {
            List<EntityTemplate> result = new List<EntityTemplate>();

            string baseMethaTag = databaseManager.TemplateMetadataManager.GetTemplateMetadata(baseEt).missionEditor.altTempGroup;

            if (!string.IsNullOrEmpty(baseMethaTag))
            {
                foreach (EntityTemplate et in databaseManager.Database.TableEntityTemplate.Wrappers)
                {
                    if (databaseManager.TemplateMetadataManager.GetTemplateMetadata(et).missionEditor.altTempGroup == baseMethaTag &&
                        (object)et != (object)baseEt)
                    {
                        result.Add(et);
                    }
                }
            }

            return result;
        }

        private List<EntityTemplate> m_alternateTemplates = new List<EntityTemplate>();
    }
    #endregion

    #region DangerHintProperties
    /// <summary>
    /// Holds the radius of a danger hint and the army it affects.
    /// </summary>
    public class DangerHintProperties : BaseProperties
    {
        public DangerHintProperties(Marker marker, string name)
            : base(marker, name)
        {
        }

        override public void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            {
                // Radius and AffectedArmy are always written, and Deserialize reads both without
                // defaults.
                float temp = m_radius;
                node.SetAttribute("Radius", temp.ToString());
            }

            {
                DataTypes.ShortName temp = m_affectedArmy;
                node.SetAttribute("AffectedArmy", temp.ToString());
            }
        }

        override public void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            m_radius = XmlUtils.GetAttributeValue<float>(node, "Radius");
            m_affectedArmy = XmlUtils.GetAttributeValue<DataTypes.ShortName>(node, "AffectedArmy");
        }


        public float Radius
        {
            get { return m_radius; }
            set { if (value != m_radius) SetProperty("Radius", ref m_radius, value); }
        }

        public DataTypes.ShortName AffectedArmy
        {
            get { return m_affectedArmy; }
            set
            {
                DataTypes.ShortName temp = m_affectedArmy;
                // Compares by Text, so a different ShortName instance with the same text is not
                // applied; SetProperty is always reached while the current value is null. The
                // value must not be null, since its Text is read.
                if (temp == null || value.Text != temp.Text)
                    SetProperty("AffectedArmy", ref m_affectedArmy, value);
            }
        }


        /// <summary>
        /// Defaults: radius 100 and affected army "Army0".
        /// </summary>
        private float m_radius = 100;
        private DataTypes.ShortName m_affectedArmy = new DataTypes.ShortName("Army0");
    }
    #endregion
}
