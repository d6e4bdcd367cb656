/*
 * Builds, for a mission marker, an ordered list of property groups chosen from the components of
 * its entity template, or of a substitute template named in that template's metadata. It then
 * serves lookups, position and heading, change events and XML round-tripping through that list.
 * The constructor fills the list, subscribes to each group's change events so they are re-raised
 * with the marker as sender, and builds a 256-slot hash table for GetProperties<T>. Position and
 * Heading go through TransformProperties when present, else PolygonProperties, else a clamped
 * local point. Serialize writes one child element per group named after its runtime type, and
 * Deserialize and PostDeserialize find the children by those same names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using EntityDatabase;
using DataTypes;
using DataItems;
using DataItems.ObjectItems;
using CommandsSystem;

namespace MissionEditor
{
    /// <summary>
    /// A marker is an instance of a given entity template placed inside a mission.
    /// The entity template must have the MissionMarkerContainer component in order to be able to declare this relationship.
    /// Each marker keeps a reference to the entity template from which it was derived, in order to simplify access to template properties.
    /// A marker also defines a set of properties which allow users to define the values for each property of the entity template.
    /// The marker keeps the values defined by the user, which get serialized along with the mission.
    /// A set of properties are available by default, and are specified in this class
    /// The other properties may be specified by plug-ins specific to certain entity types.
    /// </summary>
    public class Marker
    {
        #region Public Instance Methods
        public Marker(MarkerManager manager, ShortName name, EntityTemplate et)
        {
            m_markerManager = manager;
            m_properties = new List<BaseProperties>();
            // When the metadata names a substitute template, every later step uses it, including
            // the EntityProperties group, so EntityTemplate and Icon reflect the substitute rather
            // than the argument.
            MissionEditorMetadata missionEditorTemplateBehaviour = manager.Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et).missionEditor;
            if (missionEditorTemplateBehaviour.substituteEt != null)
            {
                et = missionEditorTemplateBehaviour.substituteEt;
            }

            // EntityProperties is added unconditionally and first; Name, Description,
            // EntityTemplate, Icon and the duplicate-type error message all depend on it being
            // present.
            m_properties.Add(new EntityProperties(this, name, et));
            // Attachment properties appear only when the database holds at least one attachment
            // entry for the template.
            if (manager.AttachmentsAspectManager.GetDatabaseAttachmentsData(et).Count > 0)
                m_properties.Add(new AttachmentsProperties(this, ""));
            
            // The template name is compared lowercased, so any capitalisation of the name matches.
            if (et.Name.Text.ToLower() == "entityset")
            {
                m_properties.Add(new EntitySetProperties(this, ""));
            }

            // Own and inherited components are merged into one list so every check below treats
            // them alike; the capacity of 100 is only an initial size.
            List<EntityTemplateComponent> templateComponents = new List<EntityTemplateComponent>(100);
            foreach (EntityTemplateComponent component in et.EntityTemplateComponents)
            {
                templateComponents.Add(component);
            }
            foreach (InheritedEntityTemplateComponent component in et.InheritedEntityTemplateComponents)
            {
                templateComponents.Add(component);
            }
            // A trigger zone makes the marker polygon-based: the flag stops TransformProperties
            // from being added, so Position falls through to the polygon center.
            bool polygonPropertiesCreated = false;
            foreach (var component in templateComponents)
            {
                if (component.Component.Name.Text.ToLower() == "triggerzone")
                {
                    m_properties.Add(new PolygonProperties(this, ""));
                    polygonPropertiesCreated = true;
                }
            }
            // Groups are appended in component order, and this order is also the order of
            // serialization; a single component name can add two groups, as character and
            // smartspawnpoint do.
            foreach (EntityTemplateComponent component in templateComponents)
            {
                string lowercaseComponentName = component.Component.Name.Text.ToLower();
                if (!polygonPropertiesCreated && lowercaseComponentName == "transform")
                {
                    m_properties.Add(new TransformProperties(this, ""));
                }
                if (lowercaseComponentName == "groupmember")
                {
                    m_properties.Add(new GroupMemberProperties(this, ""));
                }
                if (lowercaseComponentName == "character")
                {
                    m_properties.Add(new CharacterProperties(this, ""));
                    m_properties.Add(new PersonaProperties(this, ""));
                }
                if (lowercaseComponentName == "waypoint")
                {
                    m_properties.Add(new WaypointProperties(this, ""));
                }
                if (lowercaseComponentName == "luascript")
                {
                    m_properties.Add(new LuaScriptProperties(this, ""));
                }
                if (lowercaseComponentName == "dangerhint")
                {
                    m_properties.Add(new DangerHintProperties(this, ""));
                }
                if (lowercaseComponentName == "audiotriggered")
                {
                    // The component ID becomes the group name, which GetProperties(Type, string)
                    // can use to tell such groups apart.
                    m_properties.Add(new AudioTriggeredProperties(this, component.ID.Text));
                }
                if (lowercaseComponentName == "vehiclemount" || lowercaseComponentName == "emplacedmount")
                {
                    m_properties.Add(new VehicleMountProperties(this, ""));
                }
                // A sequence component adds nothing unless the template defines at least one
                // sequence variable.
                if (lowercaseComponentName == "sequence" && m_markerManager.SequencesAspectManager.GetSequenceVariables(et).Count > 0)
                {
                    m_properties.Add(new SequenceProperties(this, ""));
                }
                if (lowercaseComponentName == "objective")
                {
                    m_properties.Add(new ObjectiveProperties(this, ""));
                }
                if (lowercaseComponentName == "smartspawnpoint")
                {
                    m_properties.Add(new SmartSpawnpointProperties(this, ""));
                    m_properties.Add(new AssignedWaypointProperties(this, "", false));
                }
                if (lowercaseComponentName == "particlesystem")
                {
                    m_properties.Add(new ParticleSystemProperties(this, ""));
                }
                if (lowercaseComponentName == "echelon")
                {
                    m_properties.Add(new GameObjectProperties(this, ""));
                }
                if (lowercaseComponentName == "offboardsupport")
                {
                    m_properties.Add(new OffboardSupportProperties(this, ""));
                }
                if (lowercaseComponentName == "checkpoint")
                {
                    m_properties.Add(new CheckpointProperties(this, ""));
                }
                if (lowercaseComponentName == "spawnpoint")
                {
                    m_properties.Add(new SpawnPointProperties(this, ""));
                }
                if (lowercaseComponentName == "basemarker")
                {
                    m_properties.Add(new MultiplayerBaseProperties(this, ""));
                }
                if (lowercaseComponentName == "rvpoint")
                {
                    m_properties.Add(new RVPointProperties(this, ""));
                }
            }
            // Only the first AI-related component in list order adds groups, because each branch
            // breaks. For example, a list holding aivehicle before echelon yields only one
            // AssignedWaypointProperties and no HierarchyProperties.
            foreach (EntityTemplateComponent component in templateComponents)
            {
                string lowercaseComponentName = component.Component.Name.Text.ToLower();
                if (lowercaseComponentName == "aisoldier")
                {
                    m_properties.Add(new AssignedWaypointProperties(this, "", true));
                    m_properties.Add(new HierarchyProperties(this, component.ID.Text, true));
                    break;
                }
                else if (lowercaseComponentName == "aivehicle")
                {
                    m_properties.Add(new AssignedWaypointProperties(this, "", true));
                    break;
                }
                else if (lowercaseComponentName == "echelon")
                {
                    m_properties.Add(new AssignedWaypointProperties(this, "", true));
                    m_properties.Add(new HierarchyProperties(this, component.ID.Text, false));
                    break;
                }
            }
            // At most one AlternateTemplateProperties is added, even when both character and
            // vehiclemount are present.
            foreach (EntityTemplateComponent component in templateComponents)
            {
                if (component.Component.Name.Text.ToLower() == "character" || component.Component.Name.Text.ToLower() == "vehiclemount")
                {
                    m_properties.Add(new AlternateTemplateProperties(this, ""));
                    break;
                }
            }
            // property changes
            foreach (BaseProperties properties in m_properties)
            {
                // Subscriptions are made once, after the list is complete; the list is only filled
                // in this constructor.
                properties.PropertyChanging += OnPropertyChanging;
                properties.PropertyChanged += OnPropertyChanged;
            }

            // Make look up table to improve performance of the GetProperties function.
            if (m_properties.Count < 256)
            {
                m_quickCache = new BaseProperties[256];
                foreach (BaseProperties prop in m_properties)
                {
                    // The home slot is the low 8 bits of the runtime type's hash. Collisions probe
                    // linearly with wraparound: if slot 255 is taken, the next try is (255 + 1) &
                    // 255 = 0.
                    int baseIndex = prop.GetType().GetHashCode() & 255;
                    int index = baseIndex;
                    if (m_quickCache[index] != null)
                    {
                        // This loop always ends because fewer than 256 entries guarantees a free
                        // slot.
                        do
                        {
                            index = (index + 1) & 255;
                        } while (m_quickCache[index] != null);
                    }
                    // Two groups of the same type share a home slot, and the one added earlier
                    // sits earlier on the probe chain, so the table lookup returns that one.
                    m_quickCache[index] = prop;
                }
            }
        }
        #endregion

        #region Public Delegates and Events
        /// <summary>
        /// Raised only when the value actually changes, not on every assignment.
        /// </summary>
        public delegate void SelectedChangedEventHandler(Marker sender);
        /// <summary>
        /// This event occurs when the selected state changes
        /// </summary>
        public event SelectedChangedEventHandler SelectedChanged;
        #endregion

        #region Public Events
        /// <summary>
        /// Both events re-raise the groups' own events with the marker prepended. The fallback
        /// Position setter also raises PropertyChanged with a null group and an empty name, so
        /// handlers must accept a null group.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public Instance Properties
        public Mission Mission
        {
            // Returns null rather than throwing when no manager is set.
            get { return m_markerManager == null ? null : m_markerManager.Mission; }
        }

        public MarkerManager MarkerManager
        {
            get { return m_markerManager; }
        }

        public ShortName Name
        {
            // Name, Description and EntityTemplate delegate to the EntityProperties group that the
            // constructor always adds.
            get { return GetProperties<EntityProperties>().Name; }
            set { GetProperties<EntityProperties>().Name = value; }
        }

        public string Description
        {
            get { return GetProperties<EntityProperties>().Description; }
            set { GetProperties<EntityProperties>().Description = value; }
        }

        public EntityTemplate EntityTemplate
        {
            get { return GetProperties<EntityProperties>().EntityTemplate; }
        }
        
        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (value != m_selected)
                {
                    m_selected = value;
                    if (SelectedChanged != null)
                        SelectedChanged(this);
                }
            }
        }

        public PointF Position
        {
            // Reading order is transform position, then polygon center, then the stored fallback
            // point, which is (0,0) until something sets it.
            get
            {
                TransformProperties transformProperties = GetProperties<TransformProperties>();
                if (transformProperties != null)
                {
                    return transformProperties.Position;
                }

                PolygonProperties polygonProperties = GetProperties<PolygonProperties>();
                if (polygonProperties != null)
                {
                    return polygonProperties.Center;
                }

                return m_dummyPosition;
            }
            set
            {
                TransformProperties transformProperties = GetProperties<TransformProperties>();
                if (transformProperties != null)
                {
                    transformProperties.Position = value;
                }
                else
                {
                    PolygonProperties polygonProperties = GetProperties<PolygonProperties>();
                    if (polygonProperties != null)
                    {
                        polygonProperties.Center = value;
                    }
                    else
                    {
                        // The fallback point is clamped to the map rectangle grown by half its
                        // size on every side. For a map spanning 0 to 100 on both axes, the bounds
                        // become -50 to 150, so (200, -80) is stored as (150, -50). Min and Max
                        // normalise the edges in case width or height is negative.
                        var worldRect = Mission.DatabaseManager.MapManager.MapWorldRect;
                        worldRect.Inflate(worldRect.Width * 0.5f, worldRect.Height * 0.5f);
                        float minx = Math.Min(worldRect.Left, worldRect.Right);
                        float miny = Math.Min(worldRect.Top, worldRect.Bottom);
                        float maxx = Math.Max(worldRect.Left, worldRect.Right);
                        float maxy = Math.Max(worldRect.Top, worldRect.Bottom);
                        value.X = Math.Min(Math.Max(value.X, minx), maxx);
                        value.Y = Math.Min(Math.Max(value.Y, miny), maxy);
                        m_dummyPosition = value;

                        // No group owns this value, so the event carries null properties, an empty
                        // name and no previous value.
                        if (PropertyChanged != null)
                            PropertyChanged(this, null, "", null);
                    }
                }
            }
        }

        public float Heading
        {
            get
            {
                TransformProperties transformProperties = GetProperties<TransformProperties>();
                // Markers without a transform report a heading of zero, and the setter below
                // ignores writes for them.
                return transformProperties == null ? 0.0f : transformProperties.Heading;
            }
            set
            {
                TransformProperties transformProperties = GetProperties<TransformProperties>();
                if (transformProperties != null)
                {
                    transformProperties.Heading = value;
                }
            }
        }

        public Image Icon
        {
            get
            {
                EntityTemplate et = GetProperties<EntityProperties>().EntityTemplate;
                // The icon comes from the metadata of the template held by EntityProperties, which
                // is the substitute when one replaced the original.
                return Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et).missionEditor.GetIcon();
            }
        }
        #endregion

        #region Public Instance Methods
        /// <summary>
        /// Linear scan that matches the exact runtime type, not subclasses, together with the group
        /// name; returns null when nothing matches.
        /// </summary>
        public BaseProperties GetProperties(Type type, string name)
        {
            for (int i = 0; i < m_properties.Count; ++i)
            {
                BaseProperties propertiesBase = m_properties[i];
                if (propertiesBase.GetType() == type && propertiesBase.GetName() == name)
                {
                    return propertiesBase;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the exact runtime type only, so asking for a base class finds nothing unless a
        /// group is of exactly that type.
        /// </summary>
        public T GetProperties<T>() where T : BaseProperties
        {
            if (m_quickCache != null)
            {
                // Make look up table to improve performance of the GetProperties function.
                int baseIndex = typeof(T).GetHashCode() & 255;
                int index = baseIndex;
                while (true)
                {
                    BaseProperties properties = m_quickCache[index];
                    // An empty slot on the probe chain proves the type is absent, so null is
                    // returned without scanning the list.
                    if (properties == null)
                        return null;
                    if (properties.GetType() == typeof(T))
                        return (T)properties;
                    index = (index + 1) & 255;
                    // After a full circle with no match, control falls through to the list scan
                    // below.
                    if (index == baseIndex)
                        break; // something wrong.
                }
            }

            // Without a table, the list scan rejects more than one group of type T by throwing,
            // whereas the table path returns the first.
            T result = null;
            for (int i = 0; i < m_properties.Count; ++i)
            {
                BaseProperties properties = m_properties[i];
                if (typeof(T) == properties.GetType())
                {
                    if (result != null)
                    {
                        throw new Exception("Marker \"" + GetProperties<EntityProperties>().Name +
                                            "\" has more than one instance of " + typeof(T).Name + ", but at most one instance is allowed.");
                    }
                    result = (T)properties;
                }
            }
            return result;
        }

        public ReadOnlyCollection<BaseProperties> GetPropertiesList()
        {
            // A read-only view over the live list; it exposes the same group instances, not
            // copies.
            return m_properties.AsReadOnly();
        }

        public virtual void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            // Position goes through the Position getter, so transform, polygon or fallback
            // coordinates are written the same way.
            node.SetAttribute("X", this.Position.X.ToString());
            node.SetAttribute("Y", this.Position.Y.ToString());

            foreach (BaseProperties properties in m_properties)
            {
                // The element is named after the group's runtime type, and Deserialize relies on
                // this name to find the group's data; the marker-to-id map is passed unchanged to
                // each group.
                XmlElement propertiesNode = node.OwnerDocument.CreateElement(properties.GetType().Name);
                properties.Serialize(propertiesNode, markerIdsMap);
                node.AppendChild(propertiesNode);
            }
        }

        public virtual void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            // Position is applied first and only when both attributes exist; it goes through the
            // Position setter, so it may be clamped or fire change events.
            if (node.HasAttribute("X") && node.HasAttribute("Y"))
            {
                float x = XmlUtils.GetAttributeValue<float>(node, "X");
                float y = XmlUtils.GetAttributeValue<float>(node, "Y");
                PointF position = new PointF(x, y);
                this.Position = position;
            }
            foreach (BaseProperties properties in m_properties)
            {
                // A group with no matching child element keeps its constructor state. The indexer
                // returns the first child with that name, so groups of the same type all read the
                // same element.
                XmlElement propertiesNode = node[properties.GetType().Name];
                if (propertiesNode != null)
                {
                    properties.Deserialize(propertiesNode, markerIdsMap);
                }
            }
        }

        public virtual void PostDeserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
        {
            foreach (BaseProperties properties in m_properties)
            {
                // A second pass over the same children by type name, with the id-to-marker map
                // again available to each group.
                XmlElement propertiesNode = node[properties.GetType().Name];
                if (propertiesNode != null)
                {
                    properties.PostDeserialize(propertiesNode, markerIdsMap);
                }
            }
        }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Triggers a PropertyChange(ing) event for every property changed in the Properties list
        /// </summary>
        /// <param name="properties">The BaseProperties object whose properties were changed</param>
        /// <param name="propertyName"></param>
        /// <param name="newValue"></param>
        private void OnPropertyChanging(BaseProperties properties, string propertyName, ref object newValue)
        {
            // newValue is passed by reference, so a replacement made by a handler of the marker's
            // event is what the group sees afterwards.
            if (PropertyChanging != null)
                PropertyChanging(this, properties, propertyName, ref newValue);
        }

        private void OnPropertyChanged(BaseProperties properties, string propertyName, object previousValue)
        {
            // The group and previous value are forwarded unchanged, with the marker added as the
            // first argument.
            if (PropertyChanged != null)
                PropertyChanged(this, properties, propertyName, previousValue);
        }
        #endregion

        #region Public Delegates
        public delegate void PropertyChangingEventHandler(Marker marker, BaseProperties properties, string propertyName, ref object newValue);
        public delegate void PropertyChangedEventHandler(Marker marker, BaseProperties properties, string propertyName, object previousValue);
        #endregion
        #region Private Instance Fields
        /// <summary>
        /// Assigned only in the constructor; Mission still checks it for null.
        /// </summary>
        private MarkerManager m_markerManager;

        private bool m_selected;

        /// <summary>
        /// Used only by markers that have neither a transform nor a polygon group.
        /// </summary>
        private PointF m_dummyPosition;

        private readonly List<BaseProperties> m_properties;

        // For speeding up GetProperties.
        private BaseProperties[] m_quickCache;
        #endregion
    }
}
