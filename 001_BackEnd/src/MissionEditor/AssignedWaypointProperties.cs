/*
 * Stores an optional link from this marker's property set to another marker's WaypointProperties,
 * along with a read-only flag that is fixed at construction. Serialize writes the linked marker's
 * integer id from the caller's marker-to-id map. Deserialize turns that id back into a marker with
 * an id-to-marker map, so both maps must come from the same numbering. Changes to the link go
 * through the inherited SetProperty.
 */
using System.Collections.Generic;
using System.Xml;
using EntityDatabase;

namespace MissionEditor
{
    public class AssignedWaypointProperties : BaseProperties
    {
        public AssignedWaypointProperties(Marker marker, string name, bool affectsLuaScript)
            : base(marker, name)
        {
            m_affectsLuaScript = affectsLuaScript;
            m_assignedWaypoint = null;
        }



        public override void Serialize(XmlElement node, Dictionary<Marker,int> markerIdsMap)
        {
            WaypointProperties assignedWaypoint = m_assignedWaypoint;
            int waypointId = 0;
            if (assignedWaypoint != null) {
                // TryGetValue leaves waypointId at 0 when the marker is missing from the map, so
                // an unmapped waypoint is saved the same way as no waypoint.
                markerIdsMap.TryGetValue(assignedWaypoint.GetMarker(), out waypointId);
            }
            node.SetAttribute("AssignedWaypointID", waypointId.ToString());
        }



        public override void Deserialize(XmlElement node, Dictionary<int,Marker> markerIdsMap)
        {
            int waypointId = XmlUtils.GetAttributeValue<int>(node, "AssignedWaypointID", 0);
            Marker waypoint = null;
            // Id 0 means no waypoint. An id that is not in the map leaves the current link
            // unchanged, which is null after construction.
            if (waypointId != 0 && markerIdsMap.TryGetValue(waypointId, out waypoint)) {
                m_assignedWaypoint = waypoint.GetProperties<WaypointProperties>();
            }
        }



        /// <summary>
        /// Represents the assigned waypoint.
        /// </summary>
        public WaypointProperties AssignedWaypoint
        {
            get { return m_assignedWaypoint; }
            set
            {
                // This is a reference comparison, so assigning the same object again skips
                // SetProperty.
                if (value != m_assignedWaypoint) {
                    SetProperty("AssignedWaypoint", ref m_assignedWaypoint, value);
                }
            }
        }



        
        /// <summary>
        /// If this perperty affects Lua script.
        /// </summary>
        public bool AffectsLuaScript
        {
            get { return m_affectsLuaScript; }
        }


        
        private WaypointProperties m_assignedWaypoint;
        private bool m_affectsLuaScript;
    }
}
