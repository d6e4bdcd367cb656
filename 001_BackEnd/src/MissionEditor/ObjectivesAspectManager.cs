/*
 * Keeps each objective type other than Disabled on a single objective marker. A list of every
 * added ObjectiveProperties is updated by OnMarkerAdded and OnMarkerRemoved and read by the other
 * members. A new objective whose type is already taken is disabled directly, while changing an
 * objective's type returns commands that disable the other holders of that type. Removing any
 * marker returns commands that clear LinkedTo on objectives pointing to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandsSystem;

namespace MissionEditor
{
    public class ObjectivesAspectManager : MarkerAspectManager
    {
        /// <summary>
        /// Holds every added objective, including disabled ones. Duplicate entries are treated as
        /// corruption.
        /// </summary>
        private readonly List<ObjectiveProperties> m_objectivesCache = new List<ObjectiveProperties>();

        public ObjectivesAspectManager(MarkerManager markerManager)
            : base(markerManager)
        {
        }

        public override void OnMarkerAdding(Marker marker)
        {
            ObjectiveProperties op = marker.GetProperties<ObjectiveProperties>();
            if (op != null)
            {
                // Disabled never conflicts. For any other type, the new objective's Type is
                // changed to Disabled before it is added, not through a command.
                if (op.Type != ObjectiveType.Disabled)
                {
                    foreach (ObjectiveProperties objectiveProperties in m_objectivesCache)
                    {
                        if (objectiveProperties.Type == op.Type)
                        {
                            // Cannot ever have two of the same type (except for disabled), so disable it.
                            op.Type = ObjectiveType.Disabled;
                            break;
                        }
                    }
                }
            }
        }

        public override void OnMarkerAdded(Marker marker)
        {
            ObjectiveProperties op = marker.GetProperties<ObjectiveProperties>();
            if (op != null)
            {
                // The same properties arriving twice means the marker was added twice without
                // being removed.
                if (m_objectivesCache.Contains(op))
                {
                    throw new InternalError("Objectives cache corrupt.");
                }

                m_objectivesCache.Add(op);
            }
        }

        public override void OnMarkerRemoved(Marker marker)
        {
            ObjectiveProperties op = marker.GetProperties<ObjectiveProperties>();
            if (op != null)
            {
                // A failed Remove means the marker was never recorded in OnMarkerAdded.
                if (!m_objectivesCache.Remove(op))
                {
                    throw new InternalError("Objectives cache corrupt.");
                }
            }
        }

        public override IEnumerable<Command> GenerateCommandsOnChangeMarkerProperty(
            BaseProperties properties, string propertyName, object newValue)
        {
            ObjectiveProperties op = properties as ObjectiveProperties;
            if (op != null)
            {
                if (propertyName == "Type")
                {
                    ObjectiveType newType = (ObjectiveType)newValue;
                    // Changing to Disabled returns null. Any other type returns a list, possibly
                    // empty, that disables every other objective holding that type.
                    if (newType != ObjectiveType.Disabled)
                    {
                        var commands = new List<Command>();
                        foreach (ObjectiveProperties objectiveProperties in m_objectivesCache)
                        {
                            if (objectiveProperties != op)
                            {
                                if (objectiveProperties.Type == newType)
                                {
                                    // Objective already present, disable it.
                                    commands.Add(new CommandChangeMarkerProperty(
                                        this.Mission, objectiveProperties, "Type", ObjectiveType.Disabled));
                                }
                            }
                        }
                        return commands;
                    }
                }
            }

            return null;
        }

        public override IEnumerable<Command> GenerateCommandsOnRemoveMarker(Marker marker)
        {
            var commands = new List<Command>();

            // Runs for every removed marker, objective or not. When nothing is linked to it, an
            // empty list is returned rather than null.
            foreach (ObjectiveProperties objectiveProperties in m_objectivesCache)
            {
                if (objectiveProperties.LinkedTo == marker)
                {
                    commands.Add(new CommandChangeMarkerProperty(this.Mission,
                        objectiveProperties, "LinkedTo", null));
                }
            }

            return commands;
        }

        public ObjectiveProperties GetObjective(ObjectiveType type)
        {
            // Many objectives can be Disabled at once, so a lookup by that type is rejected.
            if (type == ObjectiveType.Disabled)
            {
                throw new InternalError("Invalid objective type");
            }

            // Returns the first objective with this type, or null when no objective holds it.
            foreach (ObjectiveProperties objectiveProperties in m_objectivesCache)
            {
                if (objectiveProperties.Type == type)
                {
                    return objectiveProperties;
                }
            }

            return null;
        }

        public string GetObjectiveTypeName(ObjectiveType type)
        {
            // Gives the display name for each known type. Any other enum value throws
            // InternalError.
            switch (type)
            {
                case ObjectiveType.Disabled:
                    return "Disabled";
                case ObjectiveType.Primary1:
                    return "Primary Objective 1";
                case ObjectiveType.Primary2:
                    return "Primary Objective 2";
                case ObjectiveType.Primary3:
                    return "Primary Objective 3";
                case ObjectiveType.Secondary1:
                    return "Secondary Objective 1";
                case ObjectiveType.Secondary2:
                    return "Secondary Objective 2";
                case ObjectiveType.Secondary3:
                    return "Secondary Objective 3";
                case ObjectiveType.Bonus:
                    return "Bonus Objective";
                default:
                    throw new InternalError("Unknown objective type.");
            }
        }
    }
}
