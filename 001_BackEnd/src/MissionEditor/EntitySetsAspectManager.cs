/*
 * Tracks which markers belong to which entity set, tracks the active set, and clears Exportable on
 * related sets so that exportable sets are not nested. A cache maps each set to its direct child
 * markers, and markers with no parent set go in a separate root list. OnMarkerAdded,
 * OnMarkerRemoved and OnMarkerPropertyChanged keep this cache current and throw InternalError when
 * it disagrees. A new marker that is not a set is placed in the active set, and adding it fails if
 * no set is active, so OnMissionCreated adds an active, exportable Startup set. The
 * GenerateCommands methods return extra commands, or null: they deactivate the previous active
 * set, clear Exportable on ancestors and descendants, and remove a set's children along with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommandsSystem;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
    /// <summary>
    /// Manages everything related to EntitySets.
    /// </summary>
    public class EntitySetsAspectManager : MarkerAspectManager
    {
        /// <summary>
        /// Looked up from the database on first use of EntitySetEntityTemplate and kept after that.
        /// </summary>
        private EntityTemplate m_entitySetEt;
        /// <summary>
        /// Set when a set becomes active through adding or a property change. Cleared when that set
        /// is deactivated or removed.
        /// </summary>
        private EntitySetProperties m_activeEntitySetProperties = null;
        /// <summary>
        /// Holds direct children only. A list is created when the first child of a set is cached
        /// and is kept even when it becomes empty.
        /// </summary>
        private readonly Dictionary<EntitySetProperties, List<Marker>> m_markersInEntitySet = new Dictionary<EntitySetProperties, List<Marker>>();
        /// <summary>
        /// Holds markers whose EntityProperties have no parent set, such as entity sets added at
        /// top level.
        /// </summary>
        private readonly List<Marker> m_rootMarkers = new List<Marker>();

        public EntitySetsAspectManager(MarkerManager markerManager)
            : base(markerManager)
        {
        }

        public override void  OnMissionCreated()
        {
            // The Startup marker is itself an entity set, so OnMarkerAdding does not require an
            // active set for it. Because it is marked Active here, OnMarkerAdded records it as the
            // active set, provided no set was active before.
            Marker marker = new Marker(this.MarkerManager, new ShortName("Startup"), this.EntitySetEntityTemplate);

            EntitySetProperties props = marker.GetProperties<EntitySetProperties>();
            if (props != null)
            {
                props.Active = true;
                props.Exportable = true;
            }

            this.MarkerManager.AddMarker(marker);
        }

        public EntityTemplate EntitySetEntityTemplate
        {
            get
            {
                // The lookup happens once. A missing EntitySet template throws each time the
                // property is read, so no set can be created without it.
                if (m_entitySetEt == null)
                {
                    m_entitySetEt = this.Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName("EntitySet"));
                    if (m_entitySetEt == null)
                    {
                        throw new Exception("EntitySet template not found in the database.");
                    }
                }

                return m_entitySetEt;
            }
        }

        public EntitySetProperties ActiveEntitySet
        {
            get
            {
                return m_activeEntitySetProperties;
            }
        }

        /// <summary>
        /// Gets the markers in the entityset.
        /// </summary>
        /// <param name="entitySetProperties">The properties to find the markers in.</param>
        /// <returns>The collection of markers in the entityset. If properties is null, it will return all the root markers (not inside any entityset).</returns>
        public ReadOnlyCollection<Marker> GetMarkersInEntitySet(EntitySetProperties entitySetProperties)
        {
            List<Marker> markers = null;

            // A null argument selects the root list. A set with no children yet has no cache
            // entry, so a new empty list is returned and no cache entry is created.
            if (entitySetProperties != null)
            {
                // Fast cache search.
                if (!m_markersInEntitySet.TryGetValue(entitySetProperties, out markers))
                {
                    // If not found, return an empty list.
                    return new List<Marker>().AsReadOnly();
                }
            }
            else
            {
                markers = m_rootMarkers;
            }

            // AsReadOnly wraps the cached list without copying it, so the returned collection
            // shows later additions and removals for that set.
            return markers.AsReadOnly();
        }

        /// <summary>
        /// Recursively gets all the markers in an entityset. Avoid using this method and use GetMarkersInEntitySet instead.
        /// </summary>
        public ReadOnlyCollection<Marker> GetAllMarkersInEntitySet(EntitySetProperties entitySetProperties)
        {
            // Builds a depth-first list in which each child set is followed by its whole contents.
            // Example: set A holds m1 and set B, and B holds m2, giving [m1, B, m2]. A null
            // argument walks the entire mission from the root list.
            List<Marker> markers = new List<Marker>();

            foreach (Marker marker in GetMarkersInEntitySet(entitySetProperties))
            {
                markers.Add(marker);

                EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();
                if (esp != null)
                {
                    markers.AddRange(GetAllMarkersInEntitySet(esp));
                }
            }

            return markers.AsReadOnly();
        }

        /// <summary>
        /// Gets a list of all the parent entity sets of an entity set.
        /// </summary>
        /// <param name="entitySetProperties">The properties of the entityset to get the parent properties for.</param>
        /// <returns>A list of entitysets, including the entityset given in the parameter. First item is the entityset itself, last item is the root entity set.</returns>
        public IList<EntitySetProperties> GetParentEntitySets(EntitySetProperties entitySetProperties)
        {
            // Walks upward through each set's marker EntityProperties.ParentEntitySet. It stops at
            // a set with no parent, or at a set whose marker has no EntityProperties. A null
            // argument gives an empty list.
            List<EntitySetProperties> parentEntitySets = new List<EntitySetProperties>();

            if (entitySetProperties != null)
            {
                do
                {
                    parentEntitySets.Add(entitySetProperties);
                    
                    EntityProperties entityProperties = entitySetProperties.GetMarker().GetProperties<EntityProperties>();
                    if (entityProperties == null)
                    {
                        break;
                    }

                    entitySetProperties = entityProperties.ParentEntitySet;
                }
                while (entitySetProperties != null);
            }

            return parentEntitySets;
        }

        /// <summary>
        /// Returns true when the set is the marker's direct or indirect parent. Every marker on the
        /// chain must have EntityProperties. With a null set, every chain ends at the root, so the
        /// result is true.
        /// </summary>
        public bool IsParentOf(EntitySetProperties entitySetProperties, Marker marker)
        {
            EntityProperties ep = marker.GetProperties<EntityProperties>(); // Should never return null.
            if (ep.ParentEntitySet != entitySetProperties)
            {
                do
                {
                    if (ep.ParentEntitySet == null)
                    {
                        return false;
                    }

                    marker = ep.ParentEntitySet.GetMarker();
                    ep = marker.GetProperties<EntityProperties>();
                }
                while (ep.ParentEntitySet != entitySetProperties);
            }

            return true;
        }

        /// <summary>
        /// Only markers that are not sets are placed in the active set, and only when they have no
        /// parent yet. If no set is active the parent stays null, and the check below throws.
        /// </summary>
        public override void OnMarkerAdding(Marker marker)
        {
            EntityProperties ep = marker.GetProperties<EntityProperties>();
            // Set an active entityset as parent in the marker that is being created.
            if (marker.GetProperties<EntitySetProperties>() == null)
            {
                if (ep != null && ep.ParentEntitySet == null)
                {
                        ep.ParentEntitySet = m_activeEntitySetProperties;
                }
            }

            if (marker.GetProperties<EntitySetProperties>() == null)
            {
                if (ep != null && ep.ParentEntitySet == null)
                {
                    throw new Exception("You must designate an active entity set to be able to create new markers.");
                }
            }

            // A new set is made inactive when another set is already active, so the current active
            // set keeps its role. This change is made directly, not through a command.
            EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();
            if (esp != null && m_activeEntitySetProperties != null)
            {
                esp.Active = false;
            }
        }

        /// <summary>
        /// A marker with a null parent goes into the root list. Adding the same marker twice
        /// throws.
        /// </summary>
        public override void OnMarkerAdded(Marker marker)
        {
            EntityProperties ep = marker.GetProperties<EntityProperties>();
            if (ep != null)
            {
                AddMarkerToCache(ep.ParentEntitySet, marker);
            }

            EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();
            if (esp != null)
            {
                // A set that is still Active here, after OnMarkerAdding may have cleared the flag,
                // becomes the active set.
                if (esp.Active)
                {
                    m_activeEntitySetProperties = esp;
                }
            }
        }

        public override void OnMarkerRemoved(Marker marker)
        {
            EntityProperties ep = marker.GetProperties<EntityProperties>();
            if (ep != null)
            {
                RemoveMarkerFromCache(ep.ParentEntitySet, marker);
            }

            EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();

            // After the active set is removed, no set is active, and adding markers that are not
            // sets throws until another set is activated.
            if (esp != null)
            {
                if (esp.Active)
                {
                    m_activeEntitySetProperties = null;
                }
            }
        }

        public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
        {
            EntityProperties ep = properties as EntityProperties;
            // previousValue is the old parent, which may be null for the root list. Both cache
            // updates run, so a marker is never left in two lists.
            if (ep != null)
            {
                // PropertyChanged event happens after it changes, so ep.ParentEntitySet refers to the new entityset.
                if (propertyName == "ParentEntitySet")
                {
                    RemoveMarkerFromCache((EntitySetProperties)previousValue, marker);
                    AddMarkerToCache(ep.ParentEntitySet, marker);
                }
            }

            EntitySetProperties esp = properties as EntitySetProperties;
            if (esp != null)
            {
                if (propertyName == "Active")
                {
                    // Activating a set only records it here. The previously active set is switched
                    // off by the command from GenerateCommandsOnChangeMarkerProperty.
                    if (esp.Active)
                    {
                        m_activeEntitySetProperties = esp;
                    }
                    else
                    {
                        if (m_activeEntitySetProperties == esp)
                        {
                            m_activeEntitySetProperties = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the extra commands needed before a marker property is changed.
        /// </summary>
        public override IEnumerable<Command> GenerateCommandsOnChangeMarkerProperty(BaseProperties properties, string propertyName, object newValue)
        {
            bool enable = true;

            EntitySetProperties esp = properties as EntitySetProperties;
            if (esp != null)
            {

                // The command is generated only when a different set becomes active. Activating
                // the already active set, or deactivating any set, produces nothing from this
                // block.
                if (propertyName == "Active" &&
                    (bool)newValue == enable)
                {
                    // Set previous one to not be active.
                    if (m_activeEntitySetProperties != null &&
                        esp != m_activeEntitySetProperties)
                    {
                        var commands = new List<Command>();
                        commands.Add(new CommandChangeMarkerProperty(this.Mission,
                            m_activeEntitySetProperties, "Active", false));
                        return commands;
                    }
                }

                // GetParentEntitySets includes esp itself, which is skipped. Only the nearest
                // exportable ancestor is cleared, but every exportable descendant is cleared.
                // Example: Root (exportable) holds A, which holds B; making B exportable clears
                // Root and any exportable sets below B.
                if (propertyName == "Exportable" &&
                    (bool)newValue == enable)
                {
                    // Make all the parents, direct and indirect, to be non exportable
                    // if they are.
                    var commands =
                    new List<Command>();

                    foreach (EntitySetProperties parentEsp in this.GetParentEntitySets(esp))
                    {
                        if (parentEsp.Exportable && parentEsp != esp)
                        {
                            commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                parentEsp, "Exportable", false));
                            break; // Only one can be exportable, there is no need to overly check.
                        }
                    }

                    // Make all the child, direct and indirect, to be non exportable
                    // if they are.
                    foreach (Marker childMarker in this.GetAllMarkersInEntitySet(esp))
                    {
                        EntitySetProperties childEsp = childMarker.GetProperties<EntitySetProperties>();

                        if (childEsp != null)
                        {

                            if (childEsp.Exportable)
                            {
                                commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                    childEsp, "Exportable", false));
                            }
                        }
                    }

                    // An empty list is not returned; execution falls through to the checks below
                    // and ends in null.
                    if (commands.Count > 0)
                    {
                        return commands;
                    }
                }
            }

            // Logic for moving an property into another entity set.
            if (properties as EntityProperties != null)
            {
                // A move matters only when the moved marker is itself a set; oldEsp is that moved
                // set. If the destination or any of its ancestors is exportable, the moved set and
                // every exportable set inside it are cleared. A null destination gives no
                // ancestors and so no commands.
                if (propertyName == "ParentEntitySet")
                {
                    EntitySetProperties oldEsp = properties.GetMarker().GetProperties<EntitySetProperties>();

                    if (oldEsp != null)
                    {


                        // Check if parent exportable.
                        bool hasExportableParent = false;
                        foreach (EntitySetProperties parentEsp in
                            this.GetParentEntitySets(newValue as EntitySetProperties))
                        {
                            if (parentEsp.Exportable)
                            {
                                hasExportableParent = true;
                                break;
                            }
                        }

                        if (hasExportableParent)
                        {
                            var commands =
                            new List<Command>();

                            if (oldEsp.Exportable)
                            {
                                commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                    oldEsp, "Exportable", false));
                            }

                            // Make childs not exportable.
                            foreach (Marker childMarker in this.GetAllMarkersInEntitySet(oldEsp))
                            {
                                EntitySetProperties childEsp = childMarker.GetProperties<EntitySetProperties>();

                                if (childEsp != null)
                                {

                                    if (childEsp.Exportable)
                                    {
                                        commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                            childEsp, "Exportable", false));
                                    }
                                }
                            }

                            if (commands.Count > 0)
                            {
                                return commands;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks from the new set upward. The first exportable ancestor other than the set itself
        /// causes the new set's own Exportable flag to be cleared.
        /// </summary>
        public override IEnumerable<Command> GenerateCommandsOnAddMarker(Marker marker)
        {
            // Make the new entityset NOT exportable if a parent is exportable.
            EntitySetProperties exportableSetProps = marker.GetProperties<EntitySetProperties>();
            if (exportableSetProps != null)
            {
                if (!exportableSetProps.Exportable)
                {
                    return null;
                }
                if (exportableSetProps.Exportable)
                {

                    EntitySetProperties esp = exportableSetProps;
                    // The first pass checks the new set itself, which the inequality skips. The
                    // walk stops at a marker with no EntityProperties or a set with no parent.
                    do
                    {
                        if (esp.Exportable && esp != exportableSetProps)
                        {
                            var commands =
                            new List<Command>();
                            commands.Add(new CommandChangeMarkerProperty(this.Mission, exportableSetProps, "Exportable", false));
                            return commands;
                        }

                        EntityProperties ep = esp.GetMarker().GetProperties<EntityProperties>();
                        if (ep == null)
                        {
                            break;
                        }
                        esp = ep.ParentEntitySet;
                    }
                    while (esp != null);
                }
            }

            return null;
        }

        /// <summary>
        /// Only the set's direct children are passed to CommandRemoveMarkers. The collection is the
        /// live read-only view from GetMarkersInEntitySet.
        /// </summary>
        public override IEnumerable<Command> GenerateCommandsOnRemoveMarker(Marker marker)
        {
            EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();
            if (esp != null)
            {
                var commands = new List<Command>();

                // Remove all the markers in the entityset.
                ReadOnlyCollection<Marker> markersInEntitySet =
                    esp.GetMarker().MarkerManager.EntitySetsAspectManager.GetMarkersInEntitySet(esp);

                commands.Add(new CommandRemoveMarkers(this.Mission, markersInEntitySet));

                return commands;
            }

            return null;
        }

        /// <summary>
        /// A null set selects the root list. A set's child list is created on its first child.
        /// Adding a marker that is already in the list throws.
        /// </summary>
        private void AddMarkerToCache(EntitySetProperties entitySet, Marker marker)
        {
            List<Marker> markers = null;

            // If Properties is not null - NOT root.
            if (entitySet != null)
            {
                if (!m_markersInEntitySet.TryGetValue(entitySet, out markers))
                {
                    // If it's not found, it means it's a new entityset that just got created.
                    // So we need to allocate a new list to hold the markers in it.
                    markers = new List<Marker>();
                    m_markersInEntitySet.Add(entitySet, markers);
                }
            }
            else
            {
                markers = m_rootMarkers;
            }

            // Sanity checking for faster algorithm.
            if (!markers.Contains(marker))
            {
                markers.Add(marker);
            }
            else
            {
                // Special case for startup marker or bad database logic.
                throw new InternalError("Marker already in EntitySet while adding.");
            }

        }

        /// <summary>
        /// If the set has no cache entry, Remove runs on a temporary empty list, so it fails and
        /// InternalError is thrown.
        /// </summary>
        private void RemoveMarkerFromCache(EntitySetProperties entitySet, Marker marker)
        {
            List<Marker> markers = null;

            if (entitySet != null)
            {
                if (!m_markersInEntitySet.TryGetValue(entitySet, out markers))
                {
                    markers = new List<Marker>();
                }
            }
            else
            {
                markers = m_rootMarkers;
            }
            bool removed = markers.Remove(marker);
            if (!removed)
            {
                throw new InternalError("Marker not found in EntitySet while removing.");
            }

        }

        /// <summary>
        /// For a set, the result is the set marker followed by its full recursive contents. For any
        /// other marker, the list is empty.
        /// </summary>
        public override ICollection<Marker> DetermineMarkersToCopy(Marker marker)
        {
            List<Marker> markers = new List<Marker>();

            EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();
            if (esp != null)
            {
                markers.Add(marker);
                markers.AddRange(this.GetAllMarkersInEntitySet(esp));
            }

            return markers;
        }
    }
}
