/*
 * Keeps the Lua script names of mission markers consistent and builds, on demand, one combined Lua
 * script from the waypoint, assignment and offboard-support markers held by the MarkerManager. The
 * marker hooks run in pairs around each change. The "ing" hook checks the incoming name and may
 * rewrite it. The "ed" hook records library names in a used-name table, while mission and
 * secondary names are reserved in a UniqueNameGenerator. Every marker addition, removal or
 * property change, and every mission property change, marks the cached script stale and raises
 * WaypointsScriptChanged. The WaypointsScript getter regenerates the text only on the first read
 * after such a change.
 */
using CodeGenerator;
using CommandsSystem;
using EntityDatabase;
using System;
using System.Collections.Generic;
using UniqueNameGeneration;

namespace MissionEditor
{
    public class LuaScriptAspectManager : MarkerAspectManager
    {
        /// <summary>
        /// Parameterless callback raised after the cached script has been marked stale; subscribers
        /// learn only that it changed and must read WaypointsScript to get the new text.
        /// </summary>
        public delegate void WaypointsScriptChangedEventHandler();

        /// <summary>
        /// Reserves mission and secondary script names so that no two markers share one; its 255
        /// limit matches the length check in ValidateScriptName, which rejects 256 characters or
        /// more.
        /// </summary>
        private readonly UniqueNameGenerator m_missionScriptNamesGenerator;
        /// <summary>
        /// Library script names currently held by markers, used as a set (every stored value is
        /// true); empty names are never stored, so several library markers may all have an empty
        /// name.
        /// </summary>
        private readonly Dictionary<string, bool> m_usedLibraryScriptNames;
        /// <summary>
        /// Dirty flag for m_waypointsScript; while true the cached text is out of date and the next
        /// WaypointsScript read rebuilds it.
        /// </summary>
        private bool m_waypointsScriptInvalid;
        private string m_waypointsScript;

        public event WaypointsScriptChangedEventHandler WaypointsScriptChanged;

        public LuaScriptAspectManager(MarkerManager markerManager)
            : base(markerManager)
        {
            // Starts dirty so the first WaypointsScript read generates the script.
            m_waypointsScriptInvalid = true;
            m_missionScriptNamesGenerator = new UniqueNameGenerator(255/*length of script name attribute*/, '_');
            m_usedLibraryScriptNames = new Dictionary<string, bool>();
            Mission.MissionPropertiesChanged += OnMissionPropertiesChanged;
        }

        public string WaypointsScript
        {
            get
            {
                // Generation walks every marker, so it runs only when some hook has set the flag
                // since the last read, not on each access.
                if (m_waypointsScriptInvalid)
                {
                    m_waypointsScript = GenerateWaypointsScript();
                    m_waypointsScriptInvalid = false;
                }
                return m_waypointsScript;
            }
        }

        // LuaScriptAspectManager interface
        public override void OnMarkerAdding(Marker marker)
        {
            // Runs before the marker is stored; throwing here rejects the addition, and whatever
            // ScriptName this method leaves is what OnMarkerAdded later records. Markers without
            // LuaScriptProperties pass unchecked.
            LuaScriptProperties scriptProperties = marker.GetProperties<LuaScriptProperties>();
            if (scriptProperties != null)
            {
                // Script numbers.
                int scriptsInMission = 0;
                // Counts the markers MarkerManager already holds that carry script properties;
                // once that count reaches 20, the addition throws.
                foreach(Marker mrk in MarkerManager.Markers)
                {
                    if (mrk.GetProperties<LuaScriptProperties>() != null)
                    {
                        scriptsInMission += 1;
                    }
                }
                if (scriptsInMission >= 20)
                {
                    throw new Exception("Too many scripts in mission.");
                }

                // Script name.
                if (scriptProperties.Category == ScriptCategory.Mission ||
                    scriptProperties.Category == ScriptCategory.Secondary)
                {
                    // Mission and secondary names are made unique by the generator, which pairs
                    // with the FreeName calls in OnMarkerRemoved and OnMarkerPropertyChanging.
                    scriptProperties.ScriptName = m_missionScriptNamesGenerator.MakeNameUnique(scriptProperties.ScriptName);
                }
                else if (scriptProperties.Category == ScriptCategory.Library)
                {
                    // A library name already used by another marker is not altered but cleared to
                    // an empty string; the name enters m_usedLibraryScriptNames only in
                    // OnMarkerAdded, after the addition has gone through.
                    if (m_usedLibraryScriptNames.ContainsKey(scriptProperties.ScriptName))
                    {
                        scriptProperties.ScriptName = "";
                    }
                }
                // Validation comes after the rewriting, so it checks the name that will actually
                // be stored; an empty name passes.
                if (!ValidateScriptName(scriptProperties.ScriptName))
                {
                    throw new Exception("Invalid script name \"" + scriptProperties.ScriptName + "\".");
                }
            }
        }
        public override void OnMarkerAdded(Marker markers)
        {
            LuaScriptProperties scriptProperties = markers.GetProperties<LuaScriptProperties>();
            if (scriptProperties != null)
            {
                // Dictionary.Add throws on an existing key, so this relies on OnMarkerAdding
                // having cleared library names already in use.
                if (scriptProperties.Category == ScriptCategory.Library)
                {
                    if (!String.IsNullOrEmpty(scriptProperties.ScriptName))
                    {
                        m_usedLibraryScriptNames.Add(scriptProperties.ScriptName, true);
                    }
                }
            }
            // Every added marker marks the script stale, not only script markers, since waypoint,
            // assignment and offboard-support markers all feed GenerateWaypointsScript.
            m_waypointsScriptInvalid = true;
            if (WaypointsScriptChanged != null)
            {
                WaypointsScriptChanged();
            }
        }
        public override void OnMarkerRemoved(Marker marker)
        {
            LuaScriptProperties scriptProperties = marker.GetProperties<LuaScriptProperties>();
            if (scriptProperties != null)
            {
                if (scriptProperties.Category == ScriptCategory.Mission ||
                    scriptProperties.Category == ScriptCategory.Secondary)
                {
                    // Releases the mission or secondary name so a later marker can take it.
                    m_missionScriptNamesGenerator.FreeName(scriptProperties.ScriptName);
                }
                else if (scriptProperties.Category == ScriptCategory.Library)
                {
                    if (!String.IsNullOrEmpty(scriptProperties.ScriptName)) // Do not remove empty script name.
                    {
                        m_usedLibraryScriptNames.Remove(scriptProperties.ScriptName);
                    }
                }
            }
            m_waypointsScriptInvalid = true;
            if (WaypointsScriptChanged != null)
            {
                WaypointsScriptChanged();
            }
        }
        public override void OnMarkerPropertyChanging(Marker marker, BaseProperties properties, String propertyName, ref object newValue)
        {
            // Runs before a property is written and can replace the value through the ref
            // parameter; only ScriptName on script markers is handled.
            LuaScriptProperties scriptProperties = marker.GetProperties<LuaScriptProperties>();
            if (scriptProperties != null && propertyName == "ScriptName")
            {
                string scriptName = (string)newValue;
                // The requested name is validated before any uniqueness rewrite, so an invalid
                // request throws while the old name is still reserved in the generator.
                if (!ValidateScriptName(scriptName))
                {
                    throw new Exception("Invalid script name \"" + scriptName + "\".");
                }

                if (scriptProperties.Category == ScriptCategory.Mission ||
                    scriptProperties.Category == ScriptCategory.Secondary)
                {
                    // The old name is released first, so it is available to the generator again
                    // when the new name is made unique.
                    m_missionScriptNamesGenerator.FreeName(scriptProperties.ScriptName);
                    newValue = m_missionScriptNamesGenerator.MakeNameUnique(scriptName);
                }
                else if (scriptProperties.Category == ScriptCategory.Library)
                {
                    // A library name already in use becomes empty; the used-name table itself is
                    // updated only in OnMarkerPropertyChanged, after the write has happened.
                    if (m_usedLibraryScriptNames.ContainsKey(scriptName))
                    {
                        newValue = "";
                    }
                }
            }
        }
        public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, String propertyName, object previousValue)
        {
            LuaScriptProperties scriptProperties = marker.GetProperties<LuaScriptProperties>();
            if (scriptProperties != null && propertyName == "ScriptName")
            {
                // Moves the library marker's entry from its previous name to the stored one;
                // mission and secondary names were already swapped in the generator during
                // OnMarkerPropertyChanging.
                if (scriptProperties.Category == ScriptCategory.Library)
                {
                    if (!String.IsNullOrEmpty((string)previousValue)) // Do not remove empty script name.
                    {
                        m_usedLibraryScriptNames.Remove((string)previousValue);
                    }
                    if (!String.IsNullOrEmpty(scriptProperties.ScriptName)) // Do not add empty script name.
                    {
                        m_usedLibraryScriptNames.Add(scriptProperties.ScriptName, true);
                    }
                }
            }
            // Invalidates for any property change on any marker, since waypoint settings, links
            // and names all reach the generated script.
            m_waypointsScriptInvalid = true;
            if (WaypointsScriptChanged != null)
            {
                WaypointsScriptChanged();
            }
        }
        /// <summary>
        /// Accepts names of at most 255 characters made of letters or digits (Unicode, per
        /// Char.IsLetterOrDigit), '_', '/' and '.'; for example "lib/intro.lua" passes and "my
        /// script" fails on the space. An empty string passes because the loop never runs.
        /// </summary>
        public bool ValidateScriptName(string scriptName)
        {
            if (scriptName.Length >= 256)
            {
                return false;
            }
            for (int i = 0; i < scriptName.Length; ++i)
            {
                if (!Char.IsLetterOrDigit(scriptName[i]) && scriptName[i] != '_' && scriptName[i] != '/' && scriptName[i] != '.')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects one Code fragment per script template in each category, each named after its
        /// marker plus a suffix and bound to a list of named constants. It then hands them all to
        /// the Root code, whose Generate call produces the final text. Within each waypoint,
        /// fragments are added in this order: waypoint, stance, doctrine, formation, move, signals,
        /// user script, delay, blocker. Assignment fragments follow after all waypoints.
        /// </summary>
        private string GenerateWaypointsScript()
        {
            List<Variable> constants;

            // Root script.
            List<Code> codes = new List<Code>();

            foreach (Marker marker in MarkerManager.Markers)
            {
                WaypointProperties waypointProperties = marker.GetProperties<WaypointProperties>();
                if (waypointProperties != null)
                {
                    // Waypoint constants.
                    List<Variable> waypointConstants = new List<Variable>();
                    // Marker names are lower-cased here and in every other name constant below, so
                    // "Alpha" becomes "alpha".
                    waypointConstants.Add(new Variable("WaypointName", marker.Name.Text.ToLower()));
                    string nextWaypointName;
                    if (waypointProperties.NextWaypoint != null)
                    {
                        nextWaypointName = waypointProperties.NextWaypoint.GetMarker().Name.Text.ToLower();
                    }
                    else
                    {
                        // A waypoint with no NextWaypoint gets an empty NextWaypointName.
                        nextWaypointName = "";
                    }
                    waypointConstants.Add(new Variable("NextWaypointName", nextWaypointName));

                    // Waypoint.
                    foreach(ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.WaypointScriptSourceInfo.scriptInfos)
                    {
                        // The waypoint, stance, doctrine and formation fragments share this one
                        // waypointConstants list; every later category that adds its own constants
                        // copies the list first, so its additions do not reach the shared one.
                        codes.Add(new Code(marker.Name + "-Waypoint", scriptInfo.code, scriptInfo.field, waypointConstants));
                    }

                    // Stance.
                    {
                        // Stance, doctrine and formation templates come from the waypoint's own
                        // properties and may be null, in which case that category adds nothing.
                        ScriptManager.ScriptSourceInfo sourceInfo = waypointProperties.Stance;
                        if (sourceInfo != null)
                        {
                            foreach (ScriptManager.ScriptInfo scriptInfo in sourceInfo.scriptInfos)
                            {
                                codes.Add(new Code(marker.Name + "-Stance", scriptInfo.code, scriptInfo.field, waypointConstants));
                            }
                        }
                    }

                    // Doctrine.
                    {
                        ScriptManager.ScriptSourceInfo sourceInfo = waypointProperties.Doctrine;
                        if (sourceInfo != null)
                        {
                            foreach (ScriptManager.ScriptInfo scriptInfo in sourceInfo.scriptInfos)
                            {
                                codes.Add(new Code(marker.Name + "-Doctrine", scriptInfo.code, scriptInfo.field, waypointConstants));
                            }
                        }
                    }

                    // Formation.
                    {
                        ScriptManager.ScriptSourceInfo sourceInfo = waypointProperties.Formation;
                        if (sourceInfo != null)
                        {
                            foreach (ScriptManager.ScriptInfo scriptInfo in sourceInfo.scriptInfos)
                            {
                                codes.Add(new Code(marker.Name + "-Formation", scriptInfo.code, scriptInfo.field, waypointConstants));
                            }
                        }
                    }

                    // Move.
                    foreach(ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.MoveScriptSourceInfo.scriptInfos)
                    {
                        // A fresh copy for each move template, with RapidMove as the literal text
                        // "true" or "false".
                        List<Variable> moveConstants = new List<Variable>(waypointConstants);
                        string rapidMove;
                        if (waypointProperties.RapidMove)
                        {
                            rapidMove = "true";
                        }
                        else
                        {
                            rapidMove = "false";
                        }
                        moveConstants.Add(new Variable("RapidMove", rapidMove));
                        codes.Add(new Code(marker.Name + "-Move", scriptInfo.code, scriptInfo.field, moveConstants));
                    }

                    // Signal(s).
                    {
                        // Signals are numbered from 1 in the order of waypointProperties.Signals;
                        // a waypoint signalling two others yields fragments suffixed "-Signal1"
                        // and "-Signal2" with SignalIndex "1" and "2".
                        int signalIndex = 1;
                        foreach (WaypointProperties signalledWaypointProperties in waypointProperties.Signals)
                        {
                            List<Variable> signalConstants = new List<Variable>(waypointConstants);
                            int localSignalIndex = signalIndex;
                            signalConstants.Add(new Variable("SignalIndex", localSignalIndex.ToString()));
                            signalConstants.Add(new Variable("SignalledWaypointName", signalledWaypointProperties.GetMarker().Name.Text.ToLower()));
                            foreach (ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.SignalScriptSourceInfo.scriptInfos)
                            {
                                int localSignalIndex1 = signalIndex;
                                codes.Add(new Code(marker.Name + "-Signal" + localSignalIndex1, scriptInfo.code, scriptInfo.field, signalConstants));
                            }
                            signalIndex += 1;
                        }
                    }

                    // UserScript.
                    if (waypointProperties.UserScript.Trim().Length > 0)
                    {
                        List<Variable> userScriptConstants = new List<Variable>(waypointConstants);
                        userScriptConstants.Add(new Variable("UserScript", waypointProperties.UserScript.Trim() + "\n"));
                        foreach (ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.UserScriptSourceInfo.scriptInfos)
                        {
                            codes.Add(new Code(marker.Name + "-UserScript", scriptInfo.code, scriptInfo.field, userScriptConstants));
                        }
                    }

                    // Delay.
                    if (waypointProperties.Delay > 0.0f)
                    {
                        List<Variable> delayConstants = new List<Variable>(waypointConstants);
                        // Delay seconds become whole milliseconds by truncation: 2.25 gives 2250
                        // and 0.0005 gives 0. Non-positive delays produce no fragment.
                        int delayMilliseconds = (int)(waypointProperties.Delay * 1000.0);
                        delayConstants.Add(new Variable("Delay", delayMilliseconds.ToString()));
                        foreach (ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.DelayScriptSourceInfo.scriptInfos)
                        {
                            codes.Add(new Code(marker.Name + "-Delay", scriptInfo.code, scriptInfo.field, delayConstants));
                        }
                    }

                    // Blocker.
                    if (MarkerManager.WaypointsAspectManager.GetSignallingWaypoints(waypointProperties).Count > 0)
                    {
                        // Reached only when at least one waypoint signals this one; BlockerLogic
                        // becomes "AND" or "OR", and any other enum value throws InternalError.
                        List<Variable> blockerConstants = new List<Variable>(waypointConstants);
                        string blockerLogic;
                        switch (waypointProperties.BlockerLogic)
                        {
                            case WaypointBlockerLogic.And:
                                blockerLogic = "AND";
                                break;
                            case WaypointBlockerLogic.Or:
                                blockerLogic = "OR";
                                break;
                            default:
                                throw new InternalError("Invalid blocker logic.");
                        }
                        blockerConstants.Add(new Variable("BlockerLogic", blockerLogic));
                        foreach (ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.BlockerScriptSourceInfo.scriptInfos)
                        {
                            codes.Add(new Code(marker.Name + "-Blocker", scriptInfo.code, scriptInfo.field, blockerConstants));
                        }
                    }
                }
            }

            // Assignments.
            foreach (Marker marker in MarkerManager.Markers)
            {
                // Second pass over all markers: an actor marker with AffectsLuaScript set and an
                // assigned waypoint produces fragments binding ActorName and WaypointName, both
                // lower-cased.
                AssignedWaypointProperties assignedWaypointProperties = marker.GetProperties<AssignedWaypointProperties>();
                if (assignedWaypointProperties != null && assignedWaypointProperties.AffectsLuaScript)
                {
                    if (assignedWaypointProperties.AssignedWaypoint != null)
                    {
                        List<Variable> assignmentConstants = new List<Variable>();
                        assignmentConstants.Add(new Variable("ActorName", marker.Name.Text.ToLower()));
                        assignmentConstants.Add(new Variable("WaypointName", assignedWaypointProperties.AssignedWaypoint.GetMarker().Name.Text.ToLower()));
                        foreach (ScriptManager.ScriptInfo scriptInfo in Mission.DatabaseManager.ScriptManager.AssignmentScriptSourceInfo.scriptInfos)
                        {
                            codes.Add(new Code(marker.Name + "-Assignment", scriptInfo.code, scriptInfo.field, assignmentConstants));
                        }
                    }
                }
            }

            // Root script constants.
            constants = new List<Variable>();
            // Root constants take the mission start time split into hour, minute and second, plus
            // the initial weather as its ToString text.
            constants.Add(new Variable("Hours", Mission.MissionProperties.Time.Hour.ToString()));
            constants.Add(new Variable("Minutes", Mission.MissionProperties.Time.Minute.ToString()));
            constants.Add(new Variable("Seconds", Mission.MissionProperties.Time.Second.ToString()));
            constants.Add(new Variable("WeatherTypeIndex", Mission.MissionProperties.InitialWeather.ToString()));

            OffboardSupportProperties offboardSupportProps = null;
            // Only the first marker carrying OffboardSupportProperties is used; any further ones
            // are ignored.
            foreach (var marker in MarkerManager.Markers)
            {
                OffboardSupportProperties maybeProps = marker.GetProperties<OffboardSupportProperties>();
                if (maybeProps != null)
                {
                    offboardSupportProps = maybeProps;
                    break;
                }
            }

            OffboardSupport offboardSupport;
            // With no such marker, or with it disabled, a default-constructed OffboardSupport
            // supplies the counts, so the count constants are still emitted alongside
            // OffboardSupportEnabled "false".
            if (offboardSupportProps != null && offboardSupportProps.Enabled)
            {
                offboardSupport = offboardSupportProps.Support;
            }
            else
            {
                offboardSupport = new OffboardSupport();
            }
            constants.Add(new Variable("OffboardSupportEnabled", offboardSupportProps != null && offboardSupportProps.Enabled ? "true" : "false"));
            constants.Add(new Variable("OffboardSupportMortarCount", offboardSupport.MediumMortar.ToString()));
            constants.Add(new Variable("OffboardSupportHeavyMortarCount", offboardSupport.HeavyMortar.ToString()));
            constants.Add(new Variable("OffboardSupportHowitzerCount", offboardSupport.Howitzer.ToString()));
            constants.Add(new Variable("OffboardSupportSmallAirStrikeCount", offboardSupport.SmallAirToGround.ToString()));
            constants.Add(new Variable("OffboardSupportLargeAirStrikeCount", offboardSupport.LargeAirToGround.ToString()));
            constants.Add(new Variable("OffboardSupportJDAMAirStrikeCount", offboardSupport.JDAM.ToString()));

            // Generate on the Root code combines every collected fragment into the final script
            // text, which the WaypointsScript getter then caches.
            string rootScript = new Code("Root", Mission.DatabaseManager.ScriptManager.RootCode, "", constants).Generate(codes);
            return rootScript;
        }
        private void OnMissionPropertiesChanged(object sender, EventArgs e)
        {
            // Mission time and weather feed the root constants, so mission property changes also
            // make the cached script stale.
            m_waypointsScriptInvalid = true;
            if (WaypointsScriptChanged != null)
            {
                WaypointsScriptChanged();
            }
        }
    }
}
