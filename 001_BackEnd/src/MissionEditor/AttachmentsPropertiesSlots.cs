using System.Collections.Generic;
using System.Xml;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
    public partial class AttachmentsProperties
    {
        /// <summary>
        /// Starts with every attachment slot the template has in the database, each at its
        /// database count. The entries are copies, so the database cache keeps its counts.
        /// </summary>
        public AttachmentsProperties(Marker marker, string name)
            : base(marker, name)
        {
            m_attachments = new Dictionary<Parameter, AttachmentData>();
            foreach (KeyValuePair<Parameter, AttachmentData> slot in marker.MarkerManager.AttachmentsAspectManager.GetDatabaseAttachmentsData(marker.EntityTemplate))
            {
                AttachmentData data = slot.Value;
                m_attachments.Add(slot.Key, new AttachmentData(data.et, data.databaseCount, data.count, data.countNotSupported, data.instantiateOnExport));
            }
        }

        /// <summary>
        /// Writes one Slots/Attachment element per slot, with the keys Deserialize matches on.
        /// </summary>
        public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
        {
            XmlElement slotsNode = node.OwnerDocument.CreateElement("Slots");
            node.AppendChild(slotsNode);
            foreach (KeyValuePair<Parameter, AttachmentData> slot in m_attachments)
            {
                XmlElement attachmentNode = node.OwnerDocument.CreateElement("Attachment");
                slotsNode.AppendChild(attachmentNode);
                XmlUtils.SetAttributeValue(attachmentNode, "Name", slot.Key.Name);
                XmlUtils.SetAttributeValue(attachmentNode, "Group", slot.Key.Group);
                XmlUtils.SetAttributeValue(attachmentNode, "ParameterSetID", slot.Key.ParameterSetID);
                XmlUtils.SetAttributeValue(attachmentNode, "Count", slot.Value.count);
            }
        }

        /// <summary>
        /// The data of the slot with that name, group and parameter set, or null.
        /// </summary>
        private AttachmentData InternalGetAttachmentData(ShortName name, ShortName group, long parameterSetID)
        {
            foreach (KeyValuePair<Parameter, AttachmentData> slot in m_attachments)
            {
                if (slot.Key.Name == name && slot.Key.Group == group && slot.Key.ParameterSetID == parameterSetID)
                    return slot.Value;
            }
            return null;
        }
    }
}
