/*
 * Stores an entity set's active and exportable flags for a marker and saves or loads them as XML
 * attributes. Member markers are not stored here; each read asks the marker manager's entity-sets
 * aspect manager for them.
 */
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MissionEditor
{
    public class EntitySetProperties: BaseProperties
    {
        private bool m_active;

        public bool Active {
            get { return m_active; }
            set {
                if (value != m_active) {
                    // SetProperty is called only when the value changes.
                    SetProperty("Active", ref m_active, value);
                }
            }
        }

        private bool m_exportable;

        public bool Exportable {
            get { return m_exportable; }
            set {
                if (value != m_exportable) {
                    SetProperty("Exportable", ref m_exportable, value);
                }
            }
        }

        public ReadOnlyCollection<Marker> Markers { 
            get {
                // Looked up on every read rather than cached.
                return GetMarker().MarkerManager.EntitySetsAspectManager.GetMarkersInEntitySet(this);
            } 
        }

        public EntitySetProperties(Marker marker, string name): base(marker, name)
        {            
        }

        public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap) 
        {           
            // bool.ToString writes "True" or "False"; the marker id map is unused here.
            node.SetAttribute("Active", Active.ToString()); 
            node.SetAttribute("Exportable", Exportable.ToString());           
        }

        public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {            
            // Sets the fields directly, so loading skips SetProperty.
            m_active = EntityDatabase.XmlUtils.GetAttributeValue<bool>(node, "Active");
            m_exportable = EntityDatabase.XmlUtils.GetAttributeValue<bool>(node, "Exportable"); 
        }
    }
}
