/*
 * Restores the attachment count of each slot for a marker from a "Slots" XML element. Each child
 * element's Name, Group and ParameterSetID are looked up in the mission database's parameter
 * table. For a slot that is found, the stored count goes through SetAttachmentsCountForSlot, which
 * updates the matching AttachmentData entry and raises change events. Elements whose slot is not
 * found are skipped.
 */
using System.Collections.Generic;
using EntityDatabase;
using System.Xml;
using DataTypes;

namespace MissionEditor
{
    public partial class AttachmentsProperties : BaseProperties
    {
        public override void Deserialize(XmlElement node, Dictionary<int,Marker> markerIdsMap)
        {
            XmlElement slotNode = node["Slots"];
            if (slotNode != null) {
                foreach (XmlElement attachmentNode in slotNode.ChildNodes) {
                    ShortName name = XmlUtils.GetAttributeValue<ShortName>(attachmentNode, "Name");
                    ShortName group = XmlUtils.GetAttributeValue<ShortName>(attachmentNode, "Group");
                    long paramSetID = XmlUtils.GetAttributeValue<long>(attachmentNode, "ParameterSetID");
                    int count = XmlUtils.GetAttributeValue<int>(attachmentNode, "Count");

                    Parameter slot = this.GetMarker().Mission.DatabaseManager.Database.TableParameter.Find(name, group, paramSetID);
                    if (slot != null) {
                        SetAttachmentsCountForSlot(slot, count);
                    }
                }
            }
        }



       public Dictionary<Parameter, AttachmentData> Attachments
        {
            get { return m_attachments; }
        }



        public AttachmentData GetAttachmentForSlot(Parameter slot)
        {
            // The lookup uses the slot's name, group and parameter set ID rather than the
            // Parameter object itself.
            return InternalGetAttachmentData(slot.Name, slot.Group, slot.ParameterSetID);
        }



        public void SetAttachmentsCountForSlot(Parameter slot, int count)
        {
            AttachmentData attachmentData = InternalGetAttachmentData(slot.Name, slot.Group, slot.ParameterSetID);
            // A null entry or an unchanged count leaves the data alone and raises no events. The
            // count is changed in place on the shared AttachmentData, so the explicit event call
            // below is what signals the change.
            if (attachmentData != null && attachmentData.count != count) {
                attachmentData.count = count;
                RaiseEventsAfterNonVariableModification();
            }
        }



        /// <summary>
        /// The Attachments property returns this same dictionary, so edits made through it raise no
        /// change events.
        /// </summary>
        private readonly Dictionary<Parameter, AttachmentData> m_attachments;
    }
}
