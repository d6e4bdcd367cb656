/*
 * Tracks which markers are sequences and keeps, per entity template, cached lookups of the
 * sequence parameter-set nesting and its variable list. OnMarkerAdded and OnMarkerRemoved keep the
 * m_sequences set in step with the markers holding SequenceProperties.
 * GenerateCommandsOnRemoveMarker uses that set to null out sequence variables that point at a
 * marker being removed. GetSequenceVariables builds on GetSequenceNesting, and both cache their
 * result per template, including empty or null results, until OnDatabaseChanged clears them.
 */
using CommandsSystem;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DataTypes;
using EntityDatabase;
using System;

namespace MissionEditor
{
    /// <summary>
    /// Immutable pairing of a sequence parameter with its value; changing a value means building a
    /// new instance, as GenerateCommandsOnRemoveMarker does.
    /// </summary>
    public class SequenceVariable
    {
        private Parameter m_param;
        private object m_value;
        public SequenceVariable(Parameter param, object value)
        {
            m_param = param;
            m_value = value;
        }
        public Parameter Parameter
        {
            get { return m_param; }
        }
        public object Value
        {
            get { return m_value; }
        }
    }

    public class SequencesAspectManager : MarkerAspectManager
    {
        /// <summary>
        /// Per-template result of GetSequenceNesting; a null entry records that the template has no
        /// sequence nesting.
        /// </summary>
        private readonly Dictionary<EntityTemplate, ParameterSetNesting> m_sequencesCache;
        /// <summary>
        /// Per-template variable lists from GetSequenceVariables; callers only ever see them
        /// through a read-only wrapper.
        /// </summary>
        private readonly Dictionary<EntityTemplate, List<SequenceVariable>> m_variablesCache;
        /// <summary>
        /// Set of sequence markers (every stored value is true), filled and emptied by the add and
        /// remove hooks.
        /// </summary>
        private readonly Dictionary<Marker, bool> m_sequences;

        public SequencesAspectManager(MarkerManager markerManager)
            : base(markerManager)
        {
            // Setup underlying structures.
            m_sequencesCache = new Dictionary<EntityTemplate, ParameterSetNesting>();
            m_variablesCache = new Dictionary<EntityTemplate, List<SequenceVariable>>();
            m_sequences = new Dictionary<Marker, bool>();
        }

        // MarkerAspectManager interface
        public override void OnMarkerAdded(Marker markers)
        {
            if (markers.GetProperties<SequenceProperties>() != null)
            {
                // Dictionary.Add throws if the same marker is added twice.
                m_sequences.Add(markers, true);
            }
        }
        public override void OnMarkerRemoved(Marker marker)
        {
            if (marker.GetProperties<SequenceProperties>() != null)
            {
                // Every sequence marker is expected to have been recorded by OnMarkerAdded; a miss
                // means the set and the marker list have drifted apart.
                if (!m_sequences.Remove(marker))
                {
                    throw new InternalError("Removing sequence which is not in the cache.");
                }
            }
        }
        public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, String propertyName, object previousValue)
        {
        }
        public override IEnumerable<CommandsSystem.Command> GenerateCommandsOnRemoveMarker(Marker marker)
        {
            // Builds a replacement Variables list for each sequence that references the removed
            // marker, with that variable's value set to null, and emits one
            // CommandChangeMarkerProperty per affected sequence. Sequences without such a
            // reference produce no command, and non-marker values never match because the as-cast
            // yields null.
            List<CommandsSystem.Command> commands = new List<CommandsSystem.Command>();
            foreach(Marker sequenceMarker in m_sequences.Keys)
            {
                SequenceProperties sequenceProperties = sequenceMarker.GetProperties<SequenceProperties>();
                if (sequenceProperties != null)
                {
                    bool generateCommand = false;
                    List<SequenceVariable> newVariables = new List<SequenceVariable>();
                    foreach (SequenceVariable variable in sequenceProperties.Variables)
                    {
                        if (variable.Value as Marker == marker)
                        {
                            newVariables.Add(new SequenceVariable(variable.Parameter, null));
                            generateCommand = true;
                        }
                        else
                        {
                            newVariables.Add(variable);
                        }
                    }
                    if (generateCommand)
                    {
                        commands.Add(new CommandChangeMarkerProperty(Mission, sequenceProperties, "Variables", newVariables));
                    }
                }
            }
            return commands;
        }

        // SequencesAspectManager interface
        public ParameterSetNesting GetSequenceNesting(EntityTemplate et)
        {
            // Looks for a nesting, direct or inherited, in the template's "Sequence" parameter set
            // whose parameter block itself nests a block named "Sequence".
            ParameterSetNesting sn = null;
            if (!m_sequencesCache.TryGetValue(et, out sn))
            {
                // Sequence parameter set.
                ShortName sequenceParameterSetName = new ShortName("Sequence");
                ParameterSet parameterSet = Mission.DatabaseManager.GetParameterSet(et, sequenceParameterSetName, null);
                if (parameterSet != null)
                {
                    // Find all parameter set nestings.
                    List<ParameterSetNesting> parameterSetNestings = new List<ParameterSetNesting>();
                    foreach (ParameterSetNesting x in parameterSet.NestedParameterSets)
                    {
                        parameterSetNestings.Add(x);
                    }
                    foreach(InheritedParameterSetNesting x in parameterSet.InheritedNestedParameterSets)
                    {
                        parameterSetNestings.Add(x);
                    }

                    // For each found nesting.
                    foreach (ParameterSetNesting x in parameterSetNestings)
                    {
                        // Get nesting's parameter block.
                        ParameterBlock parameterBlock = x.NestedParameterSet.ParameterBlock;

                        // If nesting was a parameter block.
                        if (parameterBlock != null)
                        {
                            // For each parameter set nesting in the parameter block's parameter set.
                            foreach (ParameterSetNesting y in parameterBlock.ParameterSet.NestedParameterSets)
                            {
                                // Get nested parameter set's parameter block.
                                ParameterBlock nestedParameterBlock = y.NestedParameterSet.ParameterBlock;

                                // If nested parameter set was a parameter block.
                                if (nestedParameterBlock != null)
                                {
                                    // If parameter block was a "Sequence" block.
                                    if (nestedParameterBlock.Name.Text == "Sequence")
                                    {
                                        // We found what we're looking for.
                                        sn = x;
                                        // break leaves only the inner loop; the outer loop
                                        // continues, so if several nestings match, the last one is
                                        // kept.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Null is cached as well, so a template without a sequence nesting is not searched
                // again.
                m_sequencesCache.Add(et, sn);
            }
            return sn;
        }
        public ReadOnlyCollection<SequenceVariable> GetSequenceVariables(EntityTemplate et)
        {
            List<SequenceVariable> output = null;
            if (!m_variablesCache.TryGetValue(et, out output))
            {
                output = new List<SequenceVariable>();

                // Get sequence's Variables parameter set nesting.
                ParameterSetNesting sequenceParameterSetNesting = GetSequenceNesting(et);
                if (sequenceParameterSetNesting != null)
                {
                    // Get variables nesting parameter set
                    ParameterSetNesting variablesParameterSetNesting = sequenceParameterSetNesting.NestedParameterSet.ParameterBlock.ParameterSet.GetParameterSetNesting(new ShortName("Variables"));
                    if (variablesParameterSetNesting != null)
                    {
                        // For each parameter in variables nesting parameter set.
                        foreach (Parameter param in variablesParameterSetNesting.NestedParameterSet.GetFlatListOfAllParameters())
                        {
                            // Each parameter of the flattened Variables set becomes a variable
                            // with no value yet.
                            output.Add(new SequenceVariable(param, null));
                        }
                    }
                }
                m_variablesCache.Add(et, output);
            }
            // Callers get a read-only view of the cached list, so they cannot alter what later
            // calls return.
            return output.AsReadOnly();
        }
        private void OnDatabaseChanged( object sender )
        {
            // Clearing both caches makes the next Get calls rebuild their results from the
            // database.
            m_sequencesCache.Clear();
            m_variablesCache.Clear();
        }
    }
}
