/*
 * Places a marker in a command hierarchy. It stores a reference to the parent echelon's
 * HierarchyProperties, a base leadership value, a manual echelon level, a TOO-only flag and a
 * unit-or-group flag that is fixed at construction. Base leadership starts from
 * UnitsAspectManager's database value for the entity template, and the level starts at Fireteam.
 * Serialize stores the parent as an integer id from the caller's map. Deserialize accepts either a
 * ParentEchelon name, matched against entity names, or that id. GetLeadership totals leadership
 * recursively by walking subordinates through UnitsAspectManager.FindSubordinates.
 */
using System;
using System.Collections.Generic;
using EntityDatabase;
using System.Xml;
using DataTypes;

namespace MissionEditor
{
    public class HierarchyProperties : BaseProperties
    {
        public HierarchyProperties(Marker marker, string name, bool isUnit)
            : base(marker, name)
        {
            m_isUnit = isUnit;
            m_tooOnly = false;
            m_parentEchelon = null;
            Marker currentMarker = marker;
            EntityTemplate entityTemplate = currentMarker.GetProperties<EntityProperties>().EntityTemplate;
            UnitsAspectManager unitAspect = currentMarker.MarkerManager.UnitsAspectManager;
            m_baseLeadership = unitAspect.GetDatabaseLeadership(entityTemplate);
            m_manualLevel = UnitsAspectManager.Level.Fireteam;
        }



        public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            HierarchyProperties currentParent = m_parentEchelon;
            int parentID = 0;
            if (currentParent != null) {
                // A parent that is not in the map is saved as id 0, the same as having no parent.
                markerIdsMap.TryGetValue(currentParent.GetMarker(), out parentID);
            }
            node.SetAttribute("ParentEchelonID", parentID.ToString());
            node.SetAttribute("BaseLeadership", m_baseLeadership.ToString());
            // The level is stored as its integer value, and Deserialize casts it back.
            node.SetAttribute("ManualLevel", ((int)m_manualLevel).ToString());
            node.SetAttribute("TooOnly", m_tooOnly.ToString());
        }



        public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // Read parent Id and retrieve it from marker dictionary.
            ShortName parentEchelonName = XmlUtils.GetAttributeValue<ShortName>(node, "ParentEchelon", null);
            // A ParentEchelon name attribute takes priority over ParentEchelonID. The first marker
            // in the map whose entity name text matches becomes the parent, so with duplicate
            // names the result depends on the dictionary's enumeration order. If nothing matches,
            // the parent stays unchanged.
            if (parentEchelonName != null) {
                foreach (Marker echelonMarker in markerIdsMap.Values) {
                    if (echelonMarker.GetProperties<EntityProperties>().Name.Text == parentEchelonName.Text) {
                        m_parentEchelon = echelonMarker.GetProperties<HierarchyProperties>();
                        break;
                    }
                }
            }
            else {
                int parentID = XmlUtils.GetAttributeValue<int>(node, "ParentEchelonID");
                // Id 0 or an unknown id leaves the current parent unchanged.
                if (parentID != 0) {
                    Marker marker;
                    if (markerIdsMap.TryGetValue(parentID, out marker)) {
                        m_parentEchelon = marker.GetProperties<HierarchyProperties>();
                    }
                }
            }

            EntityTemplate entityTemplate = GetMarker().GetProperties<EntityProperties>().EntityTemplate;
            // A missing BaseLeadership attribute falls back to the template's database leadership,
            // the same value the constructor uses.
            m_baseLeadership = XmlUtils.GetAttributeValue<int>(node, "BaseLeadership", GetMarker().MarkerManager.UnitsAspectManager.GetDatabaseLeadership(entityTemplate));
            // A missing ManualLevel attribute reads as the integer 1, which is then cast to Level.
            m_manualLevel = (UnitsAspectManager.Level)XmlUtils.GetAttributeValue<int>(node, "ManualLevel", 1);
            m_tooOnly = XmlUtils.GetAttributeValue<bool>(node, "TooOnly", false);
        }



        /// <summary>
        /// Represents the parent echelon.
        /// </summary>
        public HierarchyProperties ParentEchelon
        {
            get { return m_parentEchelon; }
            set
            {
                if (value != m_parentEchelon) {
                    SetProperty("ParentEchelon", ref m_parentEchelon, value);
                }
            }
        }



        /// <summary>
        /// Represents the base leadership points for this unit.
        /// </summary>
        public int BaseLeadership
        {
            get { return m_baseLeadership; }
            set {
                // A negative value works as a reset: for example, assigning -1 restores the
                // template's database leadership before the change check.
                if (value < 0) {
                    // Store base leadership of the given entity. 
                    // This will be used for counting the 'Total Leadership' for this echelon.
                    EntityTemplate entityTemplate = GetMarker().GetProperties<EntityProperties>().EntityTemplate;
                    value = GetMarker().MarkerManager.UnitsAspectManager.GetDatabaseLeadership(entityTemplate);
                }
                if (value != m_baseLeadership) {
                    SetProperty("BaseLeadership", ref m_baseLeadership, value);
                }
            }
        }



        /// <summary>
        /// Represents the manual echelon level  configured for this unit.
        /// </summary>
        public UnitsAspectManager.Level ManualLevel
        {
            get { return m_manualLevel; }
            set
            {
                if (value != m_manualLevel) {
                    SetProperty("ManualLevel", ref m_manualLevel, value);
                }
            }
        }



        /// <summary>
        /// Get or set TOO-only value.
        /// </summary>
        public bool TooOnly
        {
            get { return m_tooOnly; }
            set
            {
                if (value != m_tooOnly) {
                    SetProperty("TooOnly", ref m_tooOnly, value);
                }
            }
        }
        


        /// <summary>
        /// True if this is a unit (as opposed to a group).
        /// </summary>
        public bool IsUnit()
        {
            return m_isUnit;
        }



        /// <summary>
        /// Total leadership for this unit, including IncLeadership from subordinates. 
        /// </summary>
        public int GetLeadership()
        {
            // A marker with no parent contributes only its base leadership.
            if (m_parentEchelon !=null) {
                int tmpIncLeadership = 0;
                foreach (Marker subordinateMarker in GetMarker().MarkerManager.UnitsAspectManager.FindSubordinates(this, true)) {
                    HierarchyProperties subordinateHierarachy = subordinateMarker.GetProperties<HierarchyProperties>();
                    // Takes the largest total among this marker's subordinates, not their sum.
                    // Each subordinate's GetLeadership also walks its own subordinates and peers.
                    tmpIncLeadership = Math.Max(tmpIncLeadership, subordinateHierarachy.GetLeadership());
                }

                // count peers
                int subordinateIndex;
                int subordinateCount;
                List<Marker> subordinates = new List<Marker>();
                HierarchyProperties parent = m_parentEchelon;
                subordinates.AddRange(GetMarker().MarkerManager.UnitsAspectManager.FindSubordinates(parent, true));
                // Peers are the parent's subordinates, sorted by entity name, and this marker is
                // one of them. The count is how many peers sort after this marker. With peers A, B
                // and C, marker A has index 0, giving a count of 3 - 0 - 1 = 2, while C gets 0.
                subordinates.Sort(CompareHierarchyProperties);
                subordinateIndex = subordinates.IndexOf(GetMarker());
                if (subordinateIndex >= 0) {
                    subordinateCount = subordinates.Count - subordinateIndex - 1;
                } else {
                    subordinateCount = 0; ;
                }

                // Example: a base of 5, two later-sorted peers and a best subordinate total of 7
                // give 5 + 2 + 7 = 14.
                return (m_baseLeadership + subordinateCount + tmpIncLeadership);
            }

            return m_baseLeadership;

        }



        /// <summary>
        /// Compare two HierarchyProperties by the name of their entities.
        /// </summary>
        private static int CompareHierarchyProperties(Marker a, Marker b)
        {
            DataTypes.ShortName name2 = b.GetProperties<EntityProperties>().Name;
            // string.Compare without options compares with the current culture, so the peer order,
            // and with it the leadership totals, follow that culture's sort rules.
            return string.Compare(a.GetProperties<EntityProperties>().Name.Text, name2.Text);
        }



        private HierarchyProperties m_parentEchelon;
        private UnitsAspectManager.Level m_manualLevel;
        private int m_baseLeadership;
        /// <summary>
        /// Set only by the constructor and not written by Serialize.
        /// </summary>
        private bool m_isUnit;
        private bool m_tooOnly;
    }
}
