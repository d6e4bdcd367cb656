/*
 * Maintains an echelon hierarchy over mission-editor markers: a name index of non-unit echelon
 * markers and a cache from each parent HierarchyProperties to its direct subordinate markers, both
 * updated from the add, remove and property-change hooks of the base class. The "Adding" and
 * "Changing" hooks run before a change and enforce a limit of five direct subordinates, one by
 * detaching the incoming marker and the other by throwing. The "Added", "Removed" and "Changed"
 * hooks then bring the cache into line with the new state. The subordinate, level, role and
 * selection queries read only that cache, so they are only correct while every hierarchy change
 * passes through these hooks. The create methods build fireteams, squads and platoons from
 * template metadata, lay subordinates out in a centred row offset from the echelon, and pass one
 * UniqueNameGenerator down through the nested calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using CommandsSystem;
using DataTypes;
using EntityDatabase;
using UniqueNameGeneration;

namespace MissionEditor
{
    public partial class UnitsAspectManager : MarkerAspectManager
    {
        /// <summary>
        /// Values are ordered so that DetermineLevel can compute an echelon's level as its
        /// subordinates' level plus one; Undefined is -1, outside that sequence, and is also
        /// returned when the sequence would run past Platoon.
        /// </summary>
        public enum Level
        {
            Undefined = -1,
            Soldier,
            Fireteam,
            Squad,
            Platoon,
        }

        /// <summary>
        /// Each defined value matches the count that DetermineRole computes: how many echelons in a
        /// row, going upward, a unit leads (0 for Soldier up to 3 for PlatoonLeader).
        /// </summary>
        public enum Role
        {
            Undefined = -1,
            Soldier,
            FireteamLeader,
            SquadLeader,
            PlatoonLeader,
        }

        public enum Army
        {
            /// <summary>
            /// US is set to 0 explicitly, so PLA is 1 and Neutral is 2, even though Undefined = -1
            /// is listed last.
            /// </summary>
            US = 0,
            PLA,
            Neutral,
            Undefined = -1,
        }

        /// <summary>
        /// Holds only markers whose HierarchyProperties report IsUnit() false. They are keyed by
        /// the Text of their EntityProperties name, and Dictionary.Add throws on a repeated key, so
        /// two echelons with the same name text cannot both be registered.
        /// </summary>
        private readonly Dictionary<string, Marker> m_echelonsByName = new Dictionary<string, Marker>();

        /// <summary>
        /// Maps each parent echelon to its direct subordinates. A list is created when the first
        /// subordinate arrives and removed when it becomes empty, so a missing key always means the
        /// echelon has no subordinates, and the lookups below rely on that.
        /// </summary>
        private readonly Dictionary<HierarchyProperties, List<Marker>> m_subordinatesCache =
          new Dictionary<HierarchyProperties, List<Marker>>();

        public UnitsAspectManager(MarkerManager markerManager) : base(markerManager)
        {
        }

        /// <summary>
        /// Runs before a marker joins the mission. If its intended parent already has five or more
        /// cached subordinates, the marker is not rejected; it is added without a parent. A parent
        /// with no cache entry counts as having zero subordinates.
        /// </summary>
        public override void OnMarkerAdding(Marker markers)
        {
            HierarchyProperties hierarchyProperties = markers.GetProperties<HierarchyProperties>();
            if (hierarchyProperties != null)
            {
                HierarchyProperties parentEchelon = hierarchyProperties.ParentEchelon;
                if (parentEchelon != null)
                {
                    List<Marker> subordinates = null;
                    if (m_subordinatesCache.TryGetValue(parentEchelon, out subordinates) && subordinates.Count >= 5)
                    {
                        hierarchyProperties.ParentEchelon = null;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the new marker: echelons go into the name index, and any marker with a parent
        /// is appended to that parent's list, which is created on first use.
        /// </summary>
        public override void OnMarkerAdded(Marker markers)
        {
            HierarchyProperties hierarchyProperties = markers.GetProperties<HierarchyProperties>();
            if (hierarchyProperties != null)
            {
                if (!hierarchyProperties.IsUnit())
                {
                    ShortName name = markers.GetProperties<EntityProperties>().Name;
                    // Throws ArgumentException if another registered echelon already uses this
                    // name text.
                    m_echelonsByName.Add(name.Text, markers);
                }

                HierarchyProperties parentEchelon = hierarchyProperties.ParentEchelon;
                if (parentEchelon != null)
                {
                    List<Marker> subordinates = null;
                    if (!m_subordinatesCache.TryGetValue(parentEchelon, out subordinates))
                    {
                        subordinates = new List<Marker>();
                        m_subordinatesCache.Add(parentEchelon, subordinates);
                    }

                    subordinates.Add(markers);
                }
            }
        }

        /// <summary>
        /// Undoes the registration made in OnMarkerAdded, using the marker's current name and
        /// parent.
        /// </summary>
        public override void OnMarkerRemoved(Marker marker)
        {
            HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
            if (hierarchyProperties != null)
            {
                if (!hierarchyProperties.IsUnit())
                {
                    ShortName name = marker.GetProperties<EntityProperties>().Name;
                    m_echelonsByName.Remove(name.Text);
                }

                HierarchyProperties parentEchelon = hierarchyProperties.ParentEchelon;
                if (parentEchelon != null)
                {
                    // The indexer throws KeyNotFoundException if the parent has no cache entry, so
                    // the marker must have been registered under this same parent.
                    List<Marker> subordinates = m_subordinatesCache[parentEchelon];
                    subordinates.Remove(marker);
                    // Removing an emptied list keeps the rule that a missing key means no
                    // subordinates.
                    if (subordinates.Count == 0)
                    {
                        m_subordinatesCache.Remove(parentEchelon);
                    }
                }
            }
        }

        /// <summary>
        /// Vetoes a ParentEchelon reassignment by throwing when the new parent already has five
        /// cached subordinates. Membership is not checked, so assigning a marker the parent it
        /// already has in a full echelon is also rejected.
        /// </summary>
        public override void OnMarkerPropertyChanging(Marker marker, BaseProperties properties, string propertyName, ref object newValue)
        {
            // Matches on the property name alone, whatever properties object carries it; a null
            // newValue, which detaches the marker, skips the check.
            if (propertyName == "ParentEchelon")
            {
                HierarchyProperties parentEchelon = newValue as HierarchyProperties;
                if (parentEchelon != null)
                {
                    List<Marker> subordinates = null;

                    if (m_subordinatesCache.TryGetValue(parentEchelon, out subordinates))
                    {
                        if (subordinates.Count >= 5)
                        {
                            throw new Exception("An echelon cannot have more than 5 subordinates.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a change. A Name change on an echelon re-keys the name index, and a
        /// ParentEchelon change moves the marker from the previous parent's list to the new one.
        /// </summary>
        public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
        {
            if (properties is EntityProperties && propertyName == "Name")
            {
                HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
                if (hierarchyProperties != null)
                {
                    if (!hierarchyProperties.IsUnit())
                    {
                        // previousValue must be the old ShortName. The old key is removed before
                        // the new one is added, so renaming to the same text does not collide with
                        // itself.
                        m_echelonsByName.Remove(((ShortName)previousValue).Text);
                        ShortName name = marker.GetProperties<EntityProperties>().Name;
                        m_echelonsByName.Add(name.Text, marker);
                    }
                }
            }
            else if (propertyName == "ParentEchelon")
            {
                HierarchyProperties hierarchyProperties = properties as HierarchyProperties;
                if (hierarchyProperties != null)
                {
                    // The hook passes the old parent in previousValue, while the new parent has
                    // already been stored on the properties object.
                    HierarchyProperties previousEchelon = (HierarchyProperties)previousValue;
                    HierarchyProperties parentEchelon = hierarchyProperties.ParentEchelon;

                    if (previousEchelon != null)
                    {
                        // Throws if the previous parent has no cache entry, which holds as long as
                        // the earlier assignment went through this hook.
                        List<Marker> subordinates = m_subordinatesCache[previousEchelon];
                        subordinates.Remove(marker);
                        if (subordinates.Count == 0)
                        {
                            m_subordinatesCache.Remove(previousEchelon);
                        }
                    }

                    if (parentEchelon != null)
                    {
                        List<Marker> subordinates = null;
                        if (!m_subordinatesCache.TryGetValue(parentEchelon, out subordinates))
                        {
                            subordinates = new List<Marker>();
                            m_subordinatesCache.Add(parentEchelon, subordinates);
                        }
                        subordinates.Add(marker);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one CommandChangeMarkerProperty per direct subordinate that sets its
        /// ParentEchelon to null, so deleting an echelon detaches its children instead of deleting
        /// them. Deeper levels keep their own parents. The commands are only returned, not run, and
        /// the list is empty rather than null when there is nothing to detach.
        /// </summary>
        public override IEnumerable<Command> GenerateCommandsOnRemoveMarker(Marker marker)
        {
            List<Command> commands = new List<Command>();

            HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
            if (hierarchyProperties != null)
            {
                List<Marker> subordinates = null;
                ReadOnlyCollection<Marker> subordinatesOfMarker;

                if (m_subordinatesCache.TryGetValue(hierarchyProperties, out subordinates))
                {
                    subordinatesOfMarker = subordinates.AsReadOnly();
                }
                else
                {
                    subordinatesOfMarker = new List<Marker>().AsReadOnly();
                }

                foreach (Marker subordinateMarker in subordinatesOfMarker)
                {
                    HierarchyProperties subordinateHierarchyProperties = subordinateMarker.GetProperties<HierarchyProperties>();
                    if (subordinateHierarchyProperties != null)
                    {
                        commands.Add(new CommandChangeMarkerProperty(Mission, subordinateHierarchyProperties, "ParentEchelon", null));
                    }
                }
            }

            return commands;
        }

        /// <summary>
        /// Chooses a builder from the first non-null group description in the metadata, checked in
        /// the order fireteam, squad, platoon, and returns null when the template describes none of
        /// them. Each call makes its own UniqueNameGenerator, which the nested create methods then
        /// share.
        /// </summary>
        public override ICollection<Marker> CreateMarkersFromEntityTemplate(EntityTemplate et, PointF position)
        {
            Metadata metadata = Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et);

            if (metadata.fireteam != null)
            {
                return CreateFireteam(et, position, new UniqueNameGenerator(15, 'I'));
            }
            else if (metadata.squad != null)
            {
                return CreateSquad(et, position, new UniqueNameGenerator(15, 'I'));
            }
            else if (metadata.platoon != null)
            {
                return CreatePlatoon(et, position, new UniqueNameGenerator(15, 'I'));
            }

            return null;
        }

        /// <summary>
        /// Expands a click on an echelon into a selection of the echelon plus all of its
        /// descendants. Returns null for markers without HierarchyProperties and for echelons with
        /// no subordinates.
        /// </summary>
        public override ICollection<Marker> DetermineMarkersToSelect(Marker marker)
        {
            // Select subordinates in echelon hierarchy recursively.
            HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
            if (hierarchyProperties != null)
            {
                List<Marker> subordinates = new List<Marker>();
                // Collects every descendant; InternalFindSubordinates throws on a parent cycle or
                // a chain that is too deep.
                subordinates.AddRange(InternalFindSubordinates(hierarchyProperties, false, 0));

                // The loop bound is re-read on each pass, so markers appended during the loop are
                // visited too and can add their own related markers through MarkerManager, which
                // may call other aspect managers as well.
                for (int i = 0; i < subordinates.Count; ++i)
                {
                    if (subordinates.IndexOf(subordinates[i]) < 0)
                    {
                        subordinates.Add(subordinates[i]);
                    }

                    foreach (Marker marke in MarkerManager.DetermineMarkersToSelect(subordinates[i]))
                    {
                        if (subordinates.IndexOf(marke) < 0)
                        {
                            subordinates.Add(marke);
                        }
                    }
                }

                // Stays true only if every gathered marker is already selected.
                bool keepCurrentSelection = true;
                foreach (Marker subMarker in subordinates)
                {
                    if (!subMarker.Selected)
                    {
                        keepCurrentSelection = false;
                        break;
                    }
                }

                if (subordinates.Count > 0)
                {
                    List<Marker> markersToSelect = new List<Marker>();
                    markersToSelect.Add(marker);
                    // Acts as a toggle. Example: a fireteam echelon with 4 soldiers, where the 4
                    // soldiers and the echelon are selected, gives SelectedMarkers.Count 5 = 4 +
                    // 1, so only the echelon is returned and the selection narrows to it. In any
                    // other case the whole group is returned.
                    if (!keepCurrentSelection || MarkerManager.SelectedMarkers.Count != subordinates.Count + 1)
                    {
                        markersToSelect.AddRange(subordinates);
                    }

                    return markersToSelect;
                }
            }

            return null;
        }

        /// <summary>
        /// This returns all echelons in the mission. The collection should not be modified.
        /// </summary>
        public IEnumerable<Marker> Echelons
        {
            // Returns the dictionary's live Values view, so it reflects later additions and
            // removals; enumerating it while echelons are added, removed or renamed throws
            // InvalidOperationException.
            get { return m_echelonsByName.Values; }
        }

        /// <summary>
        /// Walks up the ParentEchelon chain through GetMarker and returns true at the first
        /// selected ancestor. The marker itself is not tested. The walk stops at the root or at an
        /// ancestor marker without HierarchyProperties.
        /// </summary>
        public bool IsAnyParentEchelonSelected(Marker marker)
        {
            HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
            while (hierarchyProperties != null)
            {
                if (hierarchyProperties.ParentEchelon == null)
                {
                    break;
                }

                if (hierarchyProperties.ParentEchelon.GetMarker().Selected)
                {
                    return true;
                }

                marker = hierarchyProperties.ParentEchelon.GetMarker();
                hierarchyProperties = marker.GetProperties<HierarchyProperties>();
            }

            return false;
        }

        /// <summary>
        /// With directSubordinatesOnly true, returns a read-only wrapper over the cached list,
        /// which changes as the hierarchy changes; otherwise it returns a new snapshot of all
        /// descendants.
        /// </summary>
        public ReadOnlyCollection<Marker> FindSubordinates(HierarchyProperties hierarchyProperties, bool directSubordinatesOnly)
        {
            return InternalFindSubordinates(hierarchyProperties, directSubordinatesOnly, 0);
        }

        /// <summary>
        /// Only units get a role. The method counts how many steps up the chain each level leads
        /// its parent echelon. Example: a soldier leads its fireteam, that fireteam echelon leads
        /// its squad, and the squad does not lead its platoon, which gives a count of 2 and so
        /// SquadLeader.
        /// </summary>
        public Role DetermineRole(HierarchyProperties hierarchyProperties)
        {
            if (hierarchyProperties.IsUnit())
            {
                int leaderOfLowerEchelons = 0;
                while (hierarchyProperties != null && IsLeaderOfParentEchelon(hierarchyProperties))
                {
                    ++leaderOfLowerEchelons;
                    hierarchyProperties = hierarchyProperties.ParentEchelon;
                }

                if (leaderOfLowerEchelons == 0)
                {
                    return Role.Soldier;
                }
                if (leaderOfLowerEchelons == 1)
                {
                    return Role.FireteamLeader;
                }
                else if (leaderOfLowerEchelons == 2)
                {
                    return Role.SquadLeader;
                }
                else if (leaderOfLowerEchelons == 3)
                {
                    return Role.PlatoonLeader;
                }
            }

            // Non-units, and counts above 3, fall through to Undefined.
            return Role.Undefined;
        }

        /// <summary>
        /// Units are Soldier. An echelon is one level above the level shared by all its direct
        /// subordinates, computed recursively: four soldiers make a Fireteam, and two such
        /// fireteams make a Squad. Mixed levels give Undefined, and an echelon with no subordinates
        /// falls back to ManualLevel.
        /// </summary>
        public Level DetermineLevel(HierarchyProperties hierarchyProperties)
        {
            if (hierarchyProperties.IsUnit())
            {
                return Level.Soldier;
            }

            // Held as a boxed Enum so that null can mean that no subordinate has been examined
            // yet.
            Enum previousLevel = null;
            List<Marker> subordinates = null;
            ReadOnlyCollection<Marker> subordinatesOfMarker;

            if (m_subordinatesCache.TryGetValue(hierarchyProperties, out subordinates))
            {
                subordinatesOfMarker = subordinates.AsReadOnly();
            }
            else
            {
                subordinatesOfMarker = new List<Marker>().AsReadOnly();
            }

            foreach (Marker subordinateMarker in subordinatesOfMarker)
            {
                Level level = Level.Undefined;

                HierarchyProperties subordinateHierarchyProperties = subordinateMarker.GetProperties<HierarchyProperties>();

                // A subordinate without HierarchyProperties stays Undefined, which makes the
                // result Undefined through either the mismatch test or the final check.
                if (subordinateHierarchyProperties != null)
                {
                    level = DetermineLevel(subordinateHierarchyProperties);
                }

                if (previousLevel != null && level != (Level)previousLevel)
                {
                    return Level.Undefined;
                }

                previousLevel = level;
            }

            if (previousLevel == null)
            {
                return hierarchyProperties.ManualLevel;
            }
            else if ((Level)previousLevel == Level.Undefined || (Level)previousLevel == Level.Platoon)
            {
                return Level.Undefined;
            }
            else
            {
                return (Level)previousLevel + 1;
            }
        }

        /// <summary>
        /// Returns the fireteam echelon marker first, followed by every soldier marker, each
        /// parented to the echelon. Each soldier template goes through
        /// MarkerManager.CreateMarkersFromEntityTemplate, which may produce several markers; all of
        /// them are renamed and parented. Throws when the template is not a fireteam, when the
        /// echelon or a soldier template is missing from the database, when the echelon template
        /// has no non-unit hierarchy component, or when a created soldier has no
        /// HierarchyProperties.
        /// </summary>
        private List<Marker> CreateFireteam(EntityTemplate et, PointF position, UniqueNameGenerator idGenerator)
        {
            Metadata metadata = Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et);
            if (metadata.fireteam == null)
            {
                throw new Exception("Error creating fireteam. Template \"" + et.Name.Text + "\" is not a fireteam.");
            }

            List<Marker> markers = new List<Marker>();

            EntityTemplate echelonTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(metadata.fireteam.echelon));
            if (echelonTemplate != null)
            {
                Marker echelonMarker = new Marker(Mission.MarkerManager, echelonTemplate.Name, echelonTemplate);
                HierarchyProperties parentEchelon = echelonMarker.GetProperties<HierarchyProperties>();

                if (parentEchelon != null && !parentEchelon.IsUnit())
                {
                    echelonMarker.Name = new ShortName(idGenerator.MakeNameUnique(echelonMarker.GetProperties<EntityProperties>().Name.Text));
                    echelonMarker.Position = position;

                    // Copy display names from the metadata to the game object component.
                    GameObjectProperties gameObjectProperties = echelonMarker.GetProperties<GameObjectProperties>();
                    if (gameObjectProperties != null)
                    {
                        if (metadata.fireteam.uiName != null)
                        {
                            gameObjectProperties.UIName = metadata.fireteam.uiName;
                        }
                        if (metadata.fireteam.uiArtName != null)
                        {
                            gameObjectProperties.UIArtName = metadata.fireteam.uiArtName;
                        }
                        if (metadata.fireteam.uiEchelonName != null)
                        {
                            gameObjectProperties.UIEchelonName = metadata.fireteam.uiEchelonName;
                        }
                    }

                    markers.Add(echelonMarker);

                    // If the echelon can have direct subordinates, create them.
                    int soldierIndex = 0;
                    int soldierCount = metadata.fireteam.soldiers.Count;
                    // Used when the metadata gives no spacing.
                    Float2 spacing = metadata.fireteam.spacing ?? new Float2(3f, 4f);
                    foreach (string soldierTemplateName in metadata.fireteam.soldiers)
                    {
                        EntityTemplate soldierTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(soldierTemplateName));
                        if (soldierTemplate != null)
                        {
                            // Centres the row on position.X. Example: 4 soldiers with spacing.X 3
                            // at X 100 start at 100 - 3 * 3 * 0.5 = 95.5 and land at 95.5, 98.5,
                            // 101.5 and 104.5. Every soldier is offset from the echelon by
                            // spacing.Y on the Y axis.
                            float xPosition = soldierCount == 0 ? position.X : (float)(position.X - spacing.X * (soldierCount - 1) * 0.5 + spacing.X * soldierIndex);
                            PointF subordinatePosition = new PointF(xPosition, (float)(position.Y - spacing.Y));
                            ICollection<Marker> subordinateMarkers = MarkerManager.CreateMarkersFromEntityTemplate(soldierTemplate, subordinatePosition);

                            if (subordinateMarkers.Count > 0)
                            {
                                foreach (Marker subordinateMarker in subordinateMarkers)
                                {
                                    subordinateMarker.Name = new ShortName(idGenerator.MakeNameUnique(subordinateMarker.Name.Text));
                                    markers.Add(subordinateMarker);
                                    HierarchyProperties hierarchyProperties = subordinateMarker.GetProperties<HierarchyProperties>();
                                    if (hierarchyProperties == null)
                                    {
                                        throw new Exception("Error creating fireteam. Soldier " + subordinateMarker.EntityTemplate.Name.Text + " does not have Unit component");
                                    }
                                    hierarchyProperties.ParentEchelon = parentEchelon;
                                }
                                // The index moves forward only when a template produced markers,
                                // so empty results leave no gap in the row.
                                ++soldierIndex;
                            }
                        }
                        else
                        {
                            throw new Exception("Error creating fireteam. One of the soldiers uses template \"" + soldierTemplateName + "\", which does not exist in the database.");
                        }
                    }

                    if (markers.Count == 0)
                    {
                        throw new Exception("Error creating fireteam. The fireteam template contains no soldiers.");
                    }

                    return markers;
                }
                else
                {
                    throw new Exception("Error creating fireteam. The fireteam uses echelon \"" + metadata.fireteam.echelon + "\", which does not have Echelon component.");
                }
            }
            else
            {
                throw new Exception("Error creating fireteam. The fireteam uses echelon \"" + metadata.fireteam.echelon + "\", which does not exist in the database.");
            }
        }

        /// <summary>
        /// Same pattern one level up: each listed fireteam is built through CreateFireteam with the
        /// shared idGenerator, and its echelon, the first marker in the returned list, is parented
        /// to the squad echelon, while its soldiers stay under the fireteam. The squad echelon is
        /// renamed before its component is checked.
        /// </summary>
        private List<Marker> CreateSquad(EntityTemplate et, PointF position, UniqueNameGenerator idGenerator)
        {
            Metadata metadata = Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et);
            if (metadata.squad == null)
            {
                throw new Exception("Error creating squad. Template \"" + et.Name.Text + "\" is not a squad.");
            }

            List<Marker> markers = new List<Marker>();

            EntityTemplate echelonTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(metadata.squad.echelon));
            if (echelonTemplate != null)
            {
                Marker echelonMarker = new Marker(Mission.MarkerManager, echelonTemplate.Name, echelonTemplate);
                ShortName name = new ShortName(idGenerator.MakeNameUnique(echelonMarker.GetProperties<EntityProperties>().Name.Text));
                echelonMarker.GetProperties<EntityProperties>().Name = name;
                HierarchyProperties parentEchelon = echelonMarker.GetProperties<HierarchyProperties>();

                if (parentEchelon != null && !parentEchelon.IsUnit())
                {
                    echelonMarker.Position = position;

                    // Copy display names from the metadata to the game object component.
                    GameObjectProperties gameObjectProperties = echelonMarker.GetProperties<GameObjectProperties>();
                    if (gameObjectProperties != null)
                    {
                        if (metadata.squad.uiName != null)
                        {
                            gameObjectProperties.UIName = metadata.squad.uiName;
                        }
                        if (metadata.squad.uiArtName != null)
                        {
                            gameObjectProperties.UIArtName = metadata.squad.uiArtName;
                        }
                        if (metadata.squad.uiEchelonName != null)
                        {
                            gameObjectProperties.UIEchelonName = metadata.squad.uiEchelonName;
                        }
                    }

                    markers.Add(echelonMarker);

                    // If the echelon can have direct subordinates, create them.
                    int subordinateIndex = 0;
                    int subordinateCount = metadata.squad.fireteams.Count;
                    // The wider default spaces whole fireteams apart; with 2 fireteams at X 0 they
                    // sit at -10 and 10.
                    Float2 spacing = metadata.squad.spacing ?? new Float2(20f, 6f);
                    foreach (string subordinateTemplateName in metadata.squad.fireteams)
                    {
                        EntityTemplate entityTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(subordinateTemplateName));
                        if (entityTemplate != null)
                        {
                            PointF subordinatePosition = new PointF();
                            float xPosition = subordinateCount == 0 ? position.X : (float)(position.X - spacing.X * (subordinateCount - 1) * 0.5 + spacing.X * subordinateIndex);
                            subordinatePosition.X = xPosition;
                            subordinatePosition.Y = (float)(position.Y - spacing.Y);
                            // CreateFireteam throws for any template that is not a fireteam, and
                            // its exceptions propagate, so no partial list is returned.
                            List<Marker> subordinateMarkers = CreateFireteam(entityTemplate, subordinatePosition, idGenerator);
                            markers.AddRange(subordinateMarkers);
                            // CreateFireteam always puts its echelon at index 0.
                            Marker subordinateEchelonMarker = subordinateMarkers[0];
                            HierarchyProperties hierarchyProperties = subordinateEchelonMarker.GetProperties<HierarchyProperties>();
                            if (hierarchyProperties == null)
                            {
                                EntityTemplate subordinateTemplate = subordinateEchelonMarker.GetProperties<EntityProperties>().EntityTemplate;
                                throw new Exception("Error creating squad. Fireateam echelon " + subordinateTemplate.Name.Text + " does not have Echelon component.");
                            }
                            hierarchyProperties.ParentEchelon = parentEchelon;
                            ++subordinateIndex;
                        }
                        else
                        {
                            throw new Exception("Error creating squad. One of the fireteams uses template \"" + subordinateTemplateName + "\", which does not exist in the database.");
                        }
                    }

                    if (markers.Count == 0)
                    {
                        throw new Exception("Error creating squad. The squad template contains no fireteams.");
                    }

                    return markers;
                }
                else
                {
                    throw new Exception("Error creating squad. The squad uses echelon \"" + metadata.squad.echelon + "\", which does not have Echelon component.");
                }
            }
            else
            {
                throw new Exception("Error creating squad. The squad uses echelon \"" + metadata.squad.echelon + "\", which does not exist in the database.");
            }
        }

        /// <summary>
        /// Builds a platoon by calling CreateSquad for each listed squad, which in turn builds
        /// fireteams, all sharing idGenerator. Each squad echelon, at index 0 of the returned list,
        /// is parented to the platoon echelon.
        /// </summary>
        private List<Marker> CreatePlatoon(EntityTemplate et, PointF position, UniqueNameGenerator idGenerator)
        {
            Metadata metadata = Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et);
            if (metadata.platoon == null)
            {
                throw new Exception("Error creating platoon. Template \"" + et.Name.Text + "\" is not a platoon.");
            }

            List<Marker> markers = new List<Marker>();

            EntityTemplate echelonTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(metadata.platoon.echelon));
            if (echelonTemplate != null)
            {
                Marker echelonMarker = new Marker(Mission.MarkerManager, echelonTemplate.Name, echelonTemplate);
                ShortName name = new ShortName(idGenerator.MakeNameUnique(echelonMarker.GetProperties<EntityProperties>().Name.Text));
                echelonMarker.GetProperties<EntityProperties>().Name = name;
                HierarchyProperties parentEchelon = echelonMarker.GetProperties<HierarchyProperties>();

                if (parentEchelon != null && !parentEchelon.IsUnit())
                {
                    echelonMarker.Position = position;

                    // Copy display names from the metadata to the game object component.
                    GameObjectProperties gameObjectProperties = echelonMarker.GetProperties<GameObjectProperties>();
                    if (gameObjectProperties != null)
                    {
                        if (metadata.platoon.uiName != null)
                        {
                            gameObjectProperties.UIName = metadata.platoon.uiName;
                        }
                        if (metadata.platoon.uiArtName != null)
                        {
                            gameObjectProperties.UIArtName = metadata.platoon.uiArtName;
                        }
                        if (metadata.platoon.uiEchelonName != null)
                        {
                            gameObjectProperties.UIEchelonName = metadata.platoon.uiEchelonName;
                        }
                    }

                    markers.Add(echelonMarker);

                    // If the echelon can have direct subordinates, create them.
                    int subordinateIndex = 0;
                    int subordinateCount = metadata.platoon.squads.Count;
                    // With 3 squads at X 0 and this default, the squads sit at -120, 0 and 120,
                    // each offset 6 from the platoon echelon on the Y axis.
                    Float2 spacing = metadata.platoon.spacing ?? new Float2(120f, 6f);
                    foreach (string subordinateTemplateName in metadata.platoon.squads)
                    {
                        EntityTemplate entityTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(subordinateTemplateName));
                        if (entityTemplate != null)
                        {
                            PointF subordinatePosition = new PointF();
                            float xPosition = subordinateCount == 0 ? position.X : (float)(position.X - spacing.X * (subordinateCount - 1) * 0.5 + spacing.X * subordinateIndex);
                            subordinatePosition.X = xPosition;
                            subordinatePosition.Y = (float)(position.Y - spacing.Y);
                            List<Marker> subordinateMarkers = CreateSquad(entityTemplate, subordinatePosition, idGenerator);
                            markers.AddRange(subordinateMarkers);
                            Marker subordinateEchelonMarker = subordinateMarkers[0];
                            HierarchyProperties hierarchyProperties = subordinateEchelonMarker.GetProperties<HierarchyProperties>();
                            if (hierarchyProperties == null)
                            {
                                EntityTemplate subordinateTemplate = subordinateEchelonMarker.GetProperties<EntityProperties>().EntityTemplate;
                                throw new Exception("Error creating platoon. Squad echelon " + subordinateTemplate.Name.Text + " does not have Echelon component.");
                            }
                            hierarchyProperties.ParentEchelon = parentEchelon;
                            ++subordinateIndex;
                        }
                        else
                        {
                            throw new Exception("Error creating platoon. One of the squads uses template \"" + subordinateTemplateName + "\", which does not exist in the database.");
                        }
                    }

                    if (markers.Count == 0)
                    {
                        throw new Exception("Error creating platoon. The platoon template contains no squads.");
                    }

                    return markers;
                }
                else
                {
                    throw new Exception("Error creating platoon. The platoon uses echelon \"" + metadata.platoon.echelon + "\", which does not have Echelon component.");
                }
            }
            else
            {
                throw new Exception("Error creating platoon. The platoon uses echelon \"" + metadata.platoon.echelon + "\", which does not exist in the database.");
            }
        }

        /// <summary>
        /// Returns the direct subordinates first, then each subordinate's descendants appended in
        /// order. A subordinate without HierarchyProperties is included but is not searched
        /// further, and an echelon with no cache entry gives an empty collection.
        /// </summary>
        private ReadOnlyCollection<Marker> InternalFindSubordinates(HierarchyProperties hierarchyProperties, bool directSubordinatesOnly, int depth)
        {
            // Each recursive call adds 1 to depth, so the call at depth 9 throws. A cycle in
            // parent links always reaches this point, because every trip around the cycle
            // increases depth.
            if (depth > 8)
            {
                ShortName name = hierarchyProperties.GetMarker().GetProperties<EntityProperties>().Name;
                throw new Exception("Recursive or too deep parent echelon specification when searching for subordinates of echelon \"" + name.Text + "\".");
            }

            List<Marker> subordinates = null;
            if (m_subordinatesCache.TryGetValue(hierarchyProperties, out subordinates))
            {
                if (directSubordinatesOnly)
                {
                    // Wraps the cached list directly, so callers see later changes to it.
                    return subordinates.AsReadOnly();
                }
                else
                {
                    List<Marker> subordinatesOfSubordinates = new List<Marker>();
                    subordinatesOfSubordinates.AddRange(subordinates);

                    // Find subordinates recursively.
                    foreach (Marker subordinateMarker in subordinates)
                    {
                        HierarchyProperties subordinateProperties = subordinateMarker.GetProperties<HierarchyProperties>();
                        if (subordinateProperties != null)
                        {
                            subordinatesOfSubordinates.AddRange(InternalFindSubordinates(subordinateProperties, false, depth + 1));
                        }
                    }

                    return subordinatesOfSubordinates.AsReadOnly();
                }
            }

            return new List<Marker>().AsReadOnly();
        }

        /// <summary>
        /// True when the unit has a parent and every other direct subordinate of that parent has
        /// strictly lower GetLeadership. Two siblings with equal leadership are both non-leaders,
        /// and an only child is the leader. A unit with no parent returns false.
        /// </summary>
        private bool IsLeaderOfParentEchelon(HierarchyProperties hierarchyProperties)
        {
            HierarchyProperties parentEchelon = hierarchyProperties.ParentEchelon;
            if (parentEchelon != null)
            {
                List<Marker> siblings = null;
                ReadOnlyCollection<Marker> subordinatesOfEchelon;

                if (m_subordinatesCache.TryGetValue(parentEchelon, out siblings))
                {
                    subordinatesOfEchelon = siblings.AsReadOnly();
                }
                else
                {
                    subordinatesOfEchelon = new List<Marker>().AsReadOnly();
                }

                foreach (Marker sibling in subordinatesOfEchelon)
                {
                    HierarchyProperties siblingProperties = sibling.GetProperties<HierarchyProperties>();

                    // Skip yourself, obviously.
                    if (siblingProperties == hierarchyProperties)
                    {
                        continue;
                    }

                    // Another echelon has greater leadership than yourself.
                    if (siblingProperties.GetLeadership() >= hierarchyProperties.GetLeadership())
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
