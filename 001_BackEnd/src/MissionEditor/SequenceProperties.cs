/*
 * Holds a sequence marker's variables, each pairing a database Parameter with a value. The list
 * starts from the SequencesAspectManager's variables for the entity template, and its order and
 * parameters fix the shape that the Variables setter enforces. Serialize writes one Variable
 * element per entry, keyed by parameter name, storing data type ID 10 values as marker ids and ID
 * 7 values as ShortName text. Deserialize matches saved elements to the current variables by name
 * and keeps the current entry for any variable that has no usable saved value. Any other data type
 * ID throws InternalError in both directions.
 */
using EntityDatabase;
using System.Xml;
using System;
using System.Collections.Generic;
using DataTypes;

namespace MissionEditor
{
    public class SequenceProperties : BaseProperties
    {
        public SequenceProperties(Marker marker, string name)
            : base(marker, name)
        {
            m_variables = new List<SequenceVariable>();
            EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
            SequencesAspectManager sequenceAspect = marker.MarkerManager.SequencesAspectManager;
            m_variables.AddRange(sequenceAspect.GetSequenceVariables(entityTemplate));
        }



        public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            XmlElement varsNode = node.OwnerDocument.CreateElement("Variables");
            node.AppendChild(varsNode);

            List<SequenceVariable> vars = new List<SequenceVariable>();
            // The loop runs over a copy, so replacing or changing m_variables during it does not
            // affect the iteration.
            vars.AddRange(m_variables);

            foreach (SequenceVariable variable in vars) {
                XmlElement varNode = node.OwnerDocument.CreateElement("Variable");
                varsNode.AppendChild(varNode);

                varNode.SetAttribute("name", variable.Parameter.Name.Text);

                switch (variable.Parameter.DataTypeID) {
                    case 10:
                        // Values of type ID 10 are cast to Marker. A null marker, or one missing
                        // from the map, is saved with MarkerID "0".
                        Marker marker = (Marker)variable.Value;
                        if (marker != null && markerIdsMap.ContainsKey(marker)) {
                            int markerId = markerIdsMap[marker];
                            varNode.SetAttribute("MarkerID", markerId.ToString());
                        }
                        else {
                            varNode.SetAttribute("MarkerID", "0");
                        }
                        break;
                    case 7:
                        // Values of type ID 7 are cast to ShortName, and a null value is saved as
                        // empty text.
                        ShortName value = (ShortName)variable.Value;
                        string valueText = value != null ? value.Text : "";
                        varNode.SetAttribute("ShortName", valueText);
                        break;
                    default:
                        throw new InternalError("Unsupported variable type.");
                }

             
            }
        }



        public override void Deserialize(XmlElement node, Dictionary<Int32,Marker> markerIdsMap)
        {
            XmlElement varsNode = XmlUtils.FindChildElement(node, "Variables");
            if (varsNode != null) {
                List<SequenceVariable> loadedVariables = new List<SequenceVariable>();

                List<SequenceVariable> vars = new List<SequenceVariable>();
                vars.AddRange(m_variables);

                foreach (SequenceVariable variable in vars) {
                    bool loaded = false;

                    foreach (XmlElement varNode in varsNode.ChildNodes) {
                        // Saved elements are matched by their name attribute, and the break after
                        // the switch stops at the first usable match.
                        if (XmlUtils.GetAttributeValue<string>(varNode, "name") == variable.Parameter.Name.Text) {

                            switch (variable.Parameter.DataTypeID) {
                                case 10:
                                    int markerID = XmlUtils.GetAttributeValue<int>(varNode, "MarkerID", 0);
                                    if (markerID == 0) {
                                        // Inside this switch, continue moves on to the next saved
                                        // element, not the next variable. A 0 id therefore keeps
                                        // scanning for another element with the same name, and if
                                        // none is found the current variable is kept.
                                        continue;
                                    }
                                    // An id that is not in the map makes the indexer throw
                                    // KeyNotFoundException, and that aborts the whole load.
                                    loadedVariables.Add(new SequenceVariable(variable.Parameter, markerIdsMap[markerID]));
                                    loaded = true;
                                    break;
                                case 7:
                                    // A missing ShortName attribute loads as an empty ShortName.
                                    ShortName shortName = XmlUtils.GetAttributeValue<ShortName>(varNode, "ShortName", new ShortName(""));
                                    loadedVariables.Add(new SequenceVariable(variable.Parameter, shortName));
                                    loaded = true;
                                    break;
                                default:
                                    throw new InternalError("Unsupported veriable type.");
                            }

                            break;
                        }
                    }

                    if (!loaded) {
                        // The current entry is kept for unmatched variables, so the loaded list
                        // keeps the same length and parameter order that the setter checks.
                        loadedVariables.Add(variable);
                    }
                }

                // The list is replaced directly, bypassing SetProperty, so loading raises no
                // change notification.
                m_variables = loadedVariables;
            }
        }



        public List<SequenceVariable> Variables
        {
            get {
                // Returns a copy of the list, so callers must assign their edited list back
                // through the setter for the change to take effect.
                List<SequenceVariable> ret = new List<SequenceVariable>();
                ret.AddRange(m_variables);
                return ret;
            }

            set {
                // The new list must have the same count and the same Parameter object at every
                // index. For example, passing the variables in a different order throws.
                if (value.Count != m_variables.Count) {
                    throw new Exception("Invalid variables list passed to SequenceProperties.");
                }

                for (int i = 0; i < value.Count; ++i) {
                    if (value[i].Parameter != m_variables[i].Parameter) {
                        throw new Exception("Invalid variables list passed to SequenceProperties.");
                    }
                }

                List<SequenceVariable> val = new List<SequenceVariable>();
                // Stores a copy, so the caller's later edits to the list it passed in do not reach
                // this object.
                val.AddRange(value);
                SetProperty("Variables", ref m_variables, val);
            }
        }



        public SequenceVariable FindVariable(string name)
        {
            // Does a linear search by parameter name text and returns the first match, or null
            // when no variable has that name.
            List<SequenceVariable> vars = new List<SequenceVariable>();
            vars.AddRange(m_variables);
            foreach (SequenceVariable var in vars) {
                if (var.Parameter.Name.Text == name) {
                    return var;
                }
            }

            return null;
        }




        private List<SequenceVariable> m_variables;
    }
}
