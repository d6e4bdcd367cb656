using System.Collections.Generic;
using EntityDatabase;
using System.Xml;
using System.Collections.ObjectModel;

namespace MissionEditor
{
    public class VehicleMountProperties : BaseProperties
    {
        public VehicleMountProperties(Marker marker, string name): base(marker, name)
        {
            EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
            // The seat list is fixed from the template when the marker is created and is never
            // serialized.
            m_seats = marker.MarkerManager.VehiclesAspectManager.GetSeats(entityTemplate);
        }



        public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            // virtual crew //
            node.SetAttribute("VirtualCrew", m_virtualCrew.ToString());

            // moving at start //
            node.SetAttribute("MovingAtStart", m_movingAtStart.ToString());
        }



        public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // VirtualCrew is loaded only for templates that can be virtual; otherwise it is forced
            // to false whatever the file says.
            m_movingAtStart = XmlUtils.GetAttributeValue<bool>(node, "MovingAtStart", false);
            EntityTemplate entityTemplate = this.GetMarker().GetProperties<EntityProperties>().EntityTemplate;
            if (GetMarker().MarkerManager.Mission.MarkerManager.VehiclesAspectManager.CanBeVirtual(entityTemplate)) {
                m_virtualCrew = XmlUtils.GetAttributeValue<bool>(node, "VirtualCrew", false);
            }
            else { 
                m_virtualCrew = false;
            }
        }



        /// <summary>
        /// If the crew is moving at the beginnig of mission. It is used for vehicles placed in initial formation,
        /// such as vehicles in column. In this case, the vehicles in the column are created in SCRIPT_INIT phase, 
        /// but they are not set to perform the waypoints in this phase, because their flight path is still moving.
        /// 
        /// SGlobalUnitStatus.m_moving of the entity is set to 1 in SCRIPT INIT phase.
        /// 
        /// With MovingAtStart == true the vehicle can be attached to other entity in SCRIPT_INIT phase.(for example MOTORISED column).
        /// </summary>
        public bool MovingAtStart
        {
            get { return m_movingAtStart; }
            set {
                if (value != m_movingAtStart) {
                    SetProperty("MovingAtStart", ref m_movingAtStart, value);
                }
            }
        }



        public bool VirtualCrew
        {
            get {
                return m_virtualCrew;
            }
            set {
                EntityTemplate entityTemplate = GetMarker().GetProperties<EntityProperties>().EntityTemplate;
                // This keeps the same rule as loading, so VirtualCrew can never be true for a
                // template that cannot be virtual.
                if (!GetMarker().MarkerManager.Mission.MarkerManager.VehiclesAspectManager.CanBeVirtual(entityTemplate)) {
                    // mark it as false anyway.
                    value = false;
                }
                if (value != m_virtualCrew) {
                    SetProperty("VirtualCrew", ref m_virtualCrew, value);
                }
            }
        }



        public ReadOnlyCollection<VehicleSeatInfo> Seats
        {
            get {
                return m_seats;
            }
        }



        private bool m_movingAtStart;
        private bool m_virtualCrew;
        private ReadOnlyCollection<VehicleSeatInfo> m_seats;
    }
}
