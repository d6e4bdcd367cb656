/*
 * Holds the settings of an audio-triggered marker: an audio-event name and group, a trigger range,
 * and two flags. The constructor seeds the name and group from the entity template's
 * "AudioTriggered" parameters in the mission database, and falls back to empty ShortNames. The
 * range and the flags start at their type defaults, 0 and false. Serialize writes all five values
 * as attributes and Deserialize reads them back under the same names. The setters clamp or compare
 * values before calling SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EntityDatabase;
using DataTypes;

namespace MissionEditor
{
    public class AudioTriggeredProperties : BaseProperties
    {
        public AudioTriggeredProperties(Marker marker, string name): base(marker, name)
        {
            m_name = new ShortName();
            EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
            Parameter param = GetMarker().MarkerManager.Mission.DatabaseManager.GetParameter(entityTemplate, new ShortName("AudioTriggered"), new ShortName("AE_Name"), new ShortName("AudioTriggered"));
            // If the AE_Name parameter is missing or its value is not a ShortName, the empty
            // ShortName assigned above stays in place.
            if (param != null) {
                ShortName paramValue = param.Value as ShortName;
                if (paramValue != null) {
                    m_name = paramValue;
                }
            }

            m_group = new ShortName();
            entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
            param = GetMarker().MarkerManager.Mission.DatabaseManager.GetParameter(entityTemplate, new ShortName("AudioTriggered"), new ShortName("AE_Group"), new ShortName("AudioTriggered"));
            // AE_Group follows the same fallback, keeping an empty ShortName when the parameter is
            // absent or has another value type.
            if (param != null) {
                ShortName paramValue = param.Value as ShortName;
                if (paramValue != null) {
                    m_group = paramValue;
                }
            }
        }



        public override void Serialize(XmlElement node, Dictionary<Marker,int> markerIdsMap)
        {
            node.SetAttribute("Name", m_name.ToString());
            node.SetAttribute("Group", m_group.ToString());

            // An unset range is written as 0, because only the Range setter applies the clamp from
            // 10 to 10000.
            node.SetAttribute("Range", m_range.ToString());

            // bool.ToString writes "True" or "False".
            node.SetAttribute("KeyoffOnExit", m_keyoffOnExit.ToString());

            node.SetAttribute("TriggerOnce", m_triggerOnce.ToString());
        }



        public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // Deserialize assigns the fields directly, bypassing SetProperty and the Range clamp,
            // so a stored Range of 5 loads as 5 and raises no change event.
            m_name = XmlUtils.GetAttributeValue<ShortName>(node, "Name");
            m_group = XmlUtils.GetAttributeValue<ShortName>(node, "Group");

            m_range = XmlUtils.GetAttributeValue<float>(node, "Range");

            m_keyoffOnExit = XmlUtils.GetAttributeValue<bool>(node, "KeyoffOnExit");

            m_triggerOnce = XmlUtils.GetAttributeValue<bool>(node, "TriggerOnce");
        }



        /// <summary>
        /// Represents AE name.
        /// </summary>
        public ShortName Name
        {
            get {
                return m_name;
            }
            set {
                ShortName oldValue = m_name;
                // The comparison is on Text, so a different ShortName object with the same text is
                // ignored. Assigning null while a name is set throws when value.Text is read.
                if (oldValue == null || value.Text != oldValue.Text) {
                    SetProperty("Name", ref m_name, value);
                }
            }
        }



        /// <summary>
        /// Represents AE group.
        /// </summary>
        public ShortName Group
        {
            get {
                return m_group;
            }
            set {
                ShortName oldValue = m_group;
                // Same rule as Name: a new group with equal text is ignored, and a null value
                // throws once a group exists.
                if (oldValue == null || value.Text != oldValue.Text) {
                    SetProperty("Group", ref m_group, value);
                }
            }
        }



        /// <summary>
        /// Represents area of effect.
        /// </summary>
        public float Range
        {
            get {
                return m_range;
            }
            set {
                // Clamps the value into the range 10 to 10000 before comparing it. For example, 5
                // becomes 10, 20000 becomes 10000, and 500 stays 500.
                value = Math.Min(Math.Max(value, 10), 10000);
                if (value != m_range) {
                    SetProperty("Range", ref m_range, value);
                }
            }
        }



        public bool KeyoffOnExit
        {
            get {
                return m_keyoffOnExit;
            }
            set {
                // SetProperty is only reached on a real change, so reassigning the current value
                // does nothing.
                if (value != m_keyoffOnExit) {
                    SetProperty("KeyoffOnExit", ref m_keyoffOnExit, value);
                }
            }
        }



        /// <summary>
        /// If it can be triggered once. 
        /// </summary>
        public bool TriggerOnce
        {
            get {
                return m_triggerOnce;
            }
            set {
                if (value != m_triggerOnce) {
                    SetProperty("TriggerOnce", ref m_triggerOnce, value);
                }
            }
        }




        private ShortName m_name;
        private ShortName m_group;
        private float m_range;
        private bool m_keyoffOnExit;
        private bool m_triggerOnce;
    }
}
