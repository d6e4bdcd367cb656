/*
 * Builds the export data for one mission and checks it for problems. MissionExportData stores the
 * mission and creates a VariantExportData for variant 0. That constructor collects the templates
 * marked always-export and builds an EntitySetExportData for each exportable entity set marker. It
 * then runs checks on group counts, playable characters, squad membership, unit sizes and leaders.
 * Every object reaches shared state through its ved and med back references: the problems list,
 * the template metadata and the autoInstanceCounter that names generated markers.
 */
using System;
using System.Collections.Generic;
using EntityDatabase;
using NamedPipes;
using DataTypes;

namespace MissionEditor
{
    /// <summary>
    /// Export data for one entity set: the entities and scripts made from the set's markers, plus
    /// markers the exporter adds itself.
    /// </summary>
    public class EntitySetExportData
    {
        /// <summary>
        /// Back reference that gives access to the variant's counters and, through ved.med, to the
        /// mission and its problems list.
        /// </summary>
        public VariantExportData ved;
        public string entitySetName;
        public readonly List<EntityExportData> eeds = new List<EntityExportData>();
        public readonly List<ScriptExportData> seds = new List<ScriptExportData>();

        /// <summary>
        /// Runs in three stages: filter the given markers, add generated markers for a startup set,
        /// then expand every marker into entity and script export data.
        /// </summary>
        public EntitySetExportData(String name, IEnumerable<Marker> markers, VariantExportData ved)
        {
            this.ved = ved;
            entitySetName = name;

            List<Marker> newMarkers = new List<Marker>();
            foreach (Marker marker in markers)
            {
                // A marker whose template is disabled in the editor metadata is reported as a
                // blocking problem and left out of the rest of the export.
                if (ved.med.mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(marker.EntityTemplate).missionEditor.disabled)
                {
                    ved.med.problems.Add(new MissionExportProblem(string.Format("Marker \"{0}\" uses disabled template \"{1}\".", marker.Name.Text, marker.EntityTemplate.Name.Text), marker, true));
                    continue;
                }
                newMarkers.Add(marker);
            }

            // The comparison lowercases the name first, so "Startup" and "STARTUP" both get the
            // generated markers.
            if (name.ToLower() == "startup")
            {
                EntityDatabase.EntityTemplate template = ved.med.mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName("waypointsScript"));
                if (template != null)
                {
                    // The post-increment uses the counter shared by the whole variant. Because it
                    // starts at 1, the first generated marker is "autoinstance1", the next
                    // "autoinstance2", and so on across all entity sets.
                    Marker waypointsScriptMarker = new Marker(ved.med.mission.MarkerManager, new ShortName("autoinstance" + ved.autoInstanceCounter++), template);
                    LuaScriptProperties sp = waypointsScriptMarker.GetProperties<LuaScriptProperties>();
                    if (sp != null)
                    {
                        sp.ScriptName = "waypoints";
                        sp.Script = ved.med.mission.MarkerManager.LuaScriptAspectManager.WaypointsScript;
                        // The waypoints marker is added only if its template carries a Lua script
                        // component. Otherwise nothing is added and only a warning is logged.
                        newMarkers.Add(waypointsScriptMarker);
                    }
                    else
                    {
                        Logger.Log(LogType.Warning, "waypointsScript template does not have LuaScript component. It is required to be able to automatically run waypoints script. Script template was not exported.");
                    }
                }
                else
                {
                    Logger.Log(LogType.Warning, "waypointsScript template not found in the database. It is required to be able to export waypoints script. Script template was not exported.");
                }

                // Every template whose metadata asks for auto-instantiation gets one marker. A
                // template named "player" (in any case) is named "player1" and does not use up a
                // counter value.
                foreach (EntityDatabase.EntityTemplate t in ved.med.mission.DatabaseManager.Database.TableEntityTemplate.Wrappers)
                {
                    var metadata = ved.med.mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(t);
                    if( metadata != null && metadata.missionEditor.autoInstantiate)
                    {
                        string name2 = t.Name.Text.ToLower() == "player" ? "player1" : "autoinstance" + ved.autoInstanceCounter++;
                        
                        Marker autoInstance = new Marker(ved.med.mission.MarkerManager, new ShortName(name2), t);
                        TransformProperties tp = autoInstance.GetProperties<TransformProperties>();
                        if (tp != null)
                        {
                            // Generated markers have no placed position, so a transform, if
                            // present, is set to sea-level altitude mode.
                            tp.AltitudeMode = AltitudeMode.SeaLevel;
                        }
                        newMarkers.Add(autoInstance);
                    }
                }
            }
            
            // The loop re-reads Count on every pass, so markers appended at the AddRange below are
            // expanded as well. A foreach would throw when the list changes during the loop.
            for (int i = 0; i < newMarkers.Count; ++i)
            {
                List<Marker> ms = new List<Marker>();
                EntityExportData eed = new EntityExportData(newMarkers[i], ms, ved);
                // A marker flagged doNotExport is skipped together with any extra markers its
                // EntityExportData produced in ms.
                if (eed.doNotExport)
                {
                    continue;
                }

                newMarkers.AddRange(ms);
                eeds.Add(eed);

                // Only scripts in the Mission, Secondary or Editor categories are exported. Only
                // the script named "waypoints", such as the generated one above, is marked to run
                // at startup.
                LuaScriptProperties sp = newMarkers[i].GetProperties<LuaScriptProperties>();
                if (sp != null && (sp.Category == ScriptCategory.Mission || sp.Category == ScriptCategory.Secondary || sp.Category == ScriptCategory.Editor))
                {
                    bool runAtStartup = sp.ScriptName == "waypoints";
                    seds.Add(new ScriptExportData(sp.ScriptName, sp.Script, runAtStartup, ved));
                }
            }
        }
    }

    /// <summary>
    /// One issue found during export. problemSource is the offending marker, or null for
    /// mission-wide issues. blocker separates blocking problems from warnings.
    /// </summary>
    public class MissionExportProblem
    {
        public string message;
        public object problemSource;
        public bool blocker;

        public MissionExportProblem(string message, object problemSource, bool blocker)
        {
            this.message = message;
            this.problemSource = problemSource;
            this.blocker = blocker;
        }
    }

    /// <summary>
    /// Shared per variant. The Count of groups is tested against a limit of 10000 only after all
    /// entity sets have been built.
    /// </summary>
    public class MissionExportCounters
    {
        public readonly Dictionary<string, bool> groups = new Dictionary<string, bool>();
    }

    public class MissionExportData
    {
        public Mission mission;

        public readonly List<String> verifiedScripts = new List<string>();

        public readonly List<MissionExportProblem> problems = new List<MissionExportProblem>();

        public readonly List<VariantExportData> veds = new List<VariantExportData>();

        /// <summary>
        /// The mission must be assigned before the variant is created, because the
        /// VariantExportData constructor reads med.mission. The variant is added to veds only after
        /// its constructor finishes.
        /// </summary>
        public MissionExportData(Mission mission)
        {
            this.mission = mission;

            veds.Add(new VariantExportData(0, this));
        }
    }

    /// <summary>
    /// Export data for one template variant of the mission. Its constructor does all the collecting
    /// and validation, adding every issue to med.problems.
    /// </summary>
    public class VariantExportData
    {
        public readonly Dictionary<string, EntitySetExportData> eseds = new Dictionary<string, EntitySetExportData>();
        public readonly Dictionary<string, EntityTemplateExportData> eteds = new Dictionary<string, EntityTemplateExportData>();
        public readonly Dictionary<string, ComponentExportData> ceds = new Dictionary<string, ComponentExportData>();
        public readonly MissionExportCounters counters = new MissionExportCounters();

        public int variant;
        public MissionExportData med;
        /// <summary>
        /// Naming counter for generated markers, starting at 1 and shared by all entity sets of
        /// this variant.
        /// </summary>
        public int autoInstanceCounter;

        public VariantExportData(int variant, MissionExportData med)
        {
            this.variant = variant;
            this.med = med;
            autoInstanceCounter = 1;

            // Templates flagged alwaysExport are exported even when no marker uses them. When two
            // templates give the same export name, the first one is kept.
            foreach (EntityDatabase.EntityTemplate t in med.mission.DatabaseManager.Database.TableEntityTemplate.Wrappers)
            {
                MissionEditorMetadata md = med.mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(t).missionEditor;
                if (md != null && md.alwaysExport)
                {
                    EntityTemplateExportData eted = new EntityTemplateExportData(t, this);
                    if (!eteds.ContainsKey(eted.entityTemplateName))
                    {
                        eteds.Add(eted.entityTemplateName, eted);
                    }
                }
            }

            // Each exportable entity set marker gets an entry keyed by its name. Dictionary.Add
            // throws if two such markers share a name.
            foreach (Marker marker in med.mission.MarkerManager.Markers)
            {
                EntitySetProperties esp = marker.GetProperties<EntitySetProperties>();
                if (esp != null)
                {
                    if (esp.Exportable)
                    {
                        IEnumerable<Marker> markers = med.mission.MarkerManager.EntitySetsAspectManager.GetAllMarkersInEntitySet(esp);
                        eseds.Add(marker.Name.Text, new EntitySetExportData(marker.Name.Text, markers, this));
                    }
                    else
                    {
                        // A non-exportable set is still covered when any parent set is exportable.
                        // Otherwise a warning is added for each direct member that is not itself
                        // an entity set.
                        bool someParentExportable = false;
                        foreach (var usp in med.mission.MarkerManager.EntitySetsAspectManager.GetParentEntitySets(esp))
                        {
                            if (usp.Exportable)
                            {
                                someParentExportable = true;
                                break;
                            }
                        }

                        if (!someParentExportable)
                        {
                            foreach( var m in med.mission.MarkerManager.EntitySetsAspectManager.GetMarkersInEntitySet(esp) )
                            {
                                if (m.GetProperties<EntitySetProperties>() == null)
                                {
                                    med.problems.Add(new MissionExportProblem(string.Format("Marker \"{0}\" will not be exported because all its parent entity sets are non-exportable.", m.Name.Text), m, false));
                                }
                            }
                        }
                    }
                }
            }

            // The check is strict, so 10000 groups pass and 10001 block the export.
            if (counters.groups.Count > 10000)
            {
                int maxGroupCount = 10000;
                int currentGroupCount = counters.groups.Count;
                med.problems.Add(new MissionExportProblem("There are " + currentGroupCount.ToString() + " groups in the mission (including implicit waypoint path groups). The limit is " + maxGroupCount.ToString() + ".", null, true));
            }

            {
                // Looks for at least one player-controlled or multiplayer-playable character.
                // Characters whose hierarchy has TooOnly set do not count, so a mission made only
                // of those still reports no playable characters.
                bool noPCsPresent = true;
                foreach (Marker marker in med.mission.MarkerManager.Markers)
                {
                    CharacterProperties cp = marker.GetProperties<CharacterProperties>();
                    if ((cp != null) && (cp.ControlMode == CharacterControlMode.Player || cp.ControlMode == CharacterControlMode.MultiplayerPlayable))
                    {
                        HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
                        if (hierarchyProperties != null && hierarchyProperties.TooOnly)
                        {
                            continue;
                        }

                        noPCsPresent = false;
                        break;
                    }
                }

                if (noPCsPresent)
                {
                    med.problems.Add(new MissionExportProblem(string.Format("There are no playable characters in the mission."), null, true));
                }
            }
            
            {
                // Maps each army to the squad of the first playable character found in it. Later
                // playable characters of the same army must resolve to that same
                // HierarchyProperties object, or a blocking problem is added for each one that
                // does not.
                Dictionary<UnitsAspectManager.Army, HierarchyProperties> armies = new Dictionary<UnitsAspectManager.Army, HierarchyProperties>();
                foreach (Marker marker in med.mission.MarkerManager.Markers)
                {
                    CharacterProperties cp = marker.GetProperties<CharacterProperties>();
                    if ((cp != null) && (cp.ControlMode == CharacterControlMode.Player || cp.ControlMode == CharacterControlMode.MultiplayerPlayable))
                    {
                        HierarchyProperties hip = marker.GetProperties<HierarchyProperties>();

                        if (hip != null)
                        {
                            // Climbs parent echelons until one is at squad level or higher, or
                            // until the top echelon is reached. A character with no parent echelon
                            // gets a null squad, and two such characters in one army count as
                            // matching.
                            HierarchyProperties squad = hip.ParentEchelon;
                            while (squad != null && squad.ParentEchelon != null && med.mission.MarkerManager.UnitsAspectManager.DetermineLevel(squad) < UnitsAspectManager.Level.Squad)
                            {
                                squad = squad.ParentEchelon;
                            }

                            UnitsAspectManager.Army army = med.mission.MarkerManager.UnitsAspectManager.DetermineArmy(marker);
                            HierarchyProperties squad2;

                            if (armies.TryGetValue(army, out squad2))
                            {
                                if (squad != squad2)
                                {
                                    med.problems.Add(new MissionExportProblem(string.Format("All playable characters must be in the same squad."), marker, true));
                                }
                            }
                            else
                            {
                                armies[army] = squad;
                            }
                        }
                    }
                }
            }

            foreach (Marker marker in med.mission.MarkerManager.Markers)
            {
                HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
                if (hierarchyProperties != null)
                {
                    // Size limits by level: at most 5 subordinates for a fireteam, 5 for a squad
                    // and 4 for a platoon. For example, a platoon with 5 subordinates adds a
                    // blocking problem on its marker.
                    if(med.mission.MarkerManager.UnitsAspectManager.DetermineLevel(hierarchyProperties) == UnitsAspectManager.Level.Fireteam &&
                        med.mission.MarkerManager.UnitsAspectManager.FindSubordinates(hierarchyProperties, true).Count > 5 )
                    {
                        med.problems.Add(new MissionExportProblem(string.Format("A fireteam cannot have more than 5 soldiers."), marker, true));
                    }

                    if (med.mission.MarkerManager.UnitsAspectManager.DetermineLevel(hierarchyProperties) == UnitsAspectManager.Level.Squad &&
                        med.mission.MarkerManager.UnitsAspectManager.FindSubordinates(hierarchyProperties, true).Count > 5)
                    {
                        med.problems.Add(new MissionExportProblem(string.Format("A squad cannot have more than 5 fireteams."), marker, true));
                    }

                    if (med.mission.MarkerManager.UnitsAspectManager.DetermineLevel(hierarchyProperties) == UnitsAspectManager.Level.Platoon &&
                        med.mission.MarkerManager.UnitsAspectManager.FindSubordinates(hierarchyProperties, true).Count > 4)
                    {
                        med.problems.Add(new MissionExportProblem(string.Format("A platoon cannot have more than 4 squads."), marker, true));
                    }
                }
            }

            // Leader check. Every marker with a hierarchy and at least one direct subordinate
            // (FindSubordinates with false) needs a subordinate whose role is high enough to lead
            // it.
            foreach (Marker marker in med.mission.MarkerManager.Markers)
            {
                HierarchyProperties hip = marker.GetProperties<HierarchyProperties>();
                if (hip == null)
                {
                    continue;
                }

                UnitsAspectManager.Level level = med.mission.MarkerManager.UnitsAspectManager.DetermineLevel(hip);
                IList<Marker> subordinates = med.mission.MarkerManager.UnitsAspectManager.FindSubordinates(hip, false);

                if (subordinates.Count == 0)
                {
                    continue;
                }

                bool foundLeader = false;
                foreach (Marker subordinate in subordinates)
                {
                    HierarchyProperties sip = subordinate.GetProperties<HierarchyProperties>();
                    // Compares the numeric values of two different enums, so the check depends on
                    // the Role and Level enums being declared in matching order.
                    if ((int)med.mission.MarkerManager.UnitsAspectManager.DetermineRole(sip) >= (int)level)
                    {
                        foundLeader = true;
                        break;
                    }
                }

                // A missing leader is only a warning, and the message names the level and the
                // marker.
                if (!foundLeader)
                {
                    med.problems.Add(new MissionExportProblem(
                        string.Format("{0} \"{1}\" has no leader. Change leadership values of subordinates so that a leader can be determined.", 
                            level.ToString(), marker.Name.Text), marker, false));
                }
            }
        }

        /// <summary>
        /// Picks a marker's template for a variant. Variant 0 is always the base template. Variant
        /// n reads AlternateTemplates[n-1]; for example, variant 2 reads index 1. A missing list, a
        /// list that is too short or a null entry falls back to the base template.
        /// </summary>
        public static EntityDatabase.EntityTemplate GetEntityTemplateForVariant(Marker marker, int variant)
        {
            if (variant == 0)
            {
                return marker.GetProperties<EntityProperties>().EntityTemplate;
            }
            
            AlternateTemplateProperties atp = marker.GetProperties<AlternateTemplateProperties>();
            if (atp != null)
            {
                int i = variant - 1;
                if (atp.AlternateTemplates.Count > i && atp.AlternateTemplates[i] != null)
                {
                    return atp.AlternateTemplates[i];
                }
            }

            return marker.GetProperties<EntityProperties>().EntityTemplate;
        }
    }
}
