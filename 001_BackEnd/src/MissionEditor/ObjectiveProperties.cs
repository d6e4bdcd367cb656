/*
 * Stores a mission objective's display text keys, its type, its visibility, an optional linked
 * marker and an army. The defaults are resource-style text keys, the Disabled type and visible.
 * Serialize writes each value as an attribute, storing the linked marker as an id from the
 * caller's map and the army as an integer. Deserialize reads the values back, deriving a default
 * game text from the text when GameText is absent. The setters compare values before calling
 * SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EntityDatabase;
using DataTypes;

namespace MissionEditor
{
    public class ObjectiveProperties : BaseProperties
    {
        public ObjectiveProperties(Marker marker, string name)
            : base(marker, name)
        {
            m_text = "#ofp_objective_default";
            m_gameText = "#ofp_objective_default_game";
            m_type = ObjectiveType.Disabled;
            m_visible = true;
        }



        public override void Serialize(XmlElement node, Dictionary<Marker,int> markerIdsMap)
        {
            // text
            node.SetAttribute("Text", m_text.ToString());
            node.SetAttribute("GameText", m_gameText.ToString());

            // type
            node.SetAttribute("Type", ((ObjectiveType)m_type).ToString());

            // visible flag
            node.SetAttribute("Visible", m_visible.ToString());

            // linked to
            int linkedToId = 0;
            if (m_linkedTo != null) {
                // An unset link, or a marker that is not in the map, is saved as id 0.
                markerIdsMap.TryGetValue(m_linkedTo, out linkedToId);
            }
            node.SetAttribute("LinkedToID", linkedToId.ToString());

            // army
            node.SetAttribute("Army", ((int)m_army).ToString());
        }



        public override void Deserialize(XmlElement node, Dictionary<int,Marker> markerIdsMap)
        {
            // text
            string text = XmlUtils.GetAttributeValue<string>(node, "Text");
            m_text = text;

            string gameTextDefault;
            // The default game text is derived from the text. "#obj_1" becomes "#obj_1_game",
            // plain text such as "Capture hill" is reused as it is, and null or empty text is
            // passed through unchanged.
            if (!String.IsNullOrEmpty(text) && m_text.StartsWith("#")) {
                // the default value is text resource id with _game suffix.
                gameTextDefault = m_text + "_game";
            }
            else {
                gameTextDefault = m_text;
            }

            // The derived value is only used when the GameText attribute is absent.
            m_gameText = XmlUtils.GetAttributeValue<string>(node, "GameText", gameTextDefault);

            // type
            m_type = XmlUtils.GetAttributeValue<ObjectiveType>(node, "Type");

            // visible flag
            m_visible = XmlUtils.GetAttributeValue<bool>(node, "Visible", true);

            // objective links 
            int savedLinkedToId = XmlUtils.GetAttributeValue<Int32>(node, "LinkedToID", 0);
            Marker tmpLinkedTo = null;
            // Id 0, or an id that is not in the map, makes TryGetValue yield null, so loading
            // clears any existing link.
            markerIdsMap.TryGetValue(savedLinkedToId, out tmpLinkedTo);
            m_linkedTo = tmpLinkedTo;

            // army 
            m_army = (UnitsAspectManager.Army)XmlUtils.GetAttributeValue<int>(node, "Army", 0);
        }



        public string Text
        {
            get {
                return m_text;
            }
            set {
                string oldValue = m_text;
                // While the current text is null, every assignment calls SetProperty, even when it
                // assigns null again.
                if (oldValue == null || value != oldValue) {
                    SetProperty("Text", ref m_text, value);
                }
            }
        }



        public string GameText
        {
            get {
                return m_gameText;
            }
            set {
                string oldValue = m_gameText;
                if (oldValue == null || value != oldValue) {
                    SetProperty("GameText", ref m_gameText, value);
                }
            }
        }



        /// <summary>
        /// Get or set objective type.
        /// </summary>
        public ObjectiveType Type
        {
            get { return m_type; }
            set {
                if (value != m_type) {
                    SetProperty("Type", ref m_type, value);
                }
            }
        }



        /// <summary>
        /// Get or set if objective is visible.
        /// </summary>
        public bool Visible
        {
            get { return m_visible; }
            set {
                if (value != m_visible) {
                    SetProperty("Visible", ref m_visible, value);
                }
            }
        }



        /// <summary>
        /// Get or set marker, to which is this objective linked.
        /// </summary>
        public Marker LinkedTo
        {
            get { return m_linkedTo; }
            set
            {
                // This is a reference comparison on the marker, so assigning the same marker again
                // does nothing.
                if (value != m_linkedTo) {
                    SetProperty("LinkedTo", ref m_linkedTo, value);
                }
            }
        }
        


        /// <summary>
        /// Get or set Army value.
        /// </summary>
        public UnitsAspectManager.Army Army
        {
            get { return m_army; }
            set
            {
                if (value != m_army) {
                    SetProperty("Army", ref m_army, value);
                }
            }
        }



        private string m_text;
        private string m_gameText;
        private ObjectiveType m_type;
        private bool m_visible;
        private Marker m_linkedTo;
        private UnitsAspectManager.Army m_army;
    }
}
