using System;
using System.Collections.Generic;
using System.Linq;
using CommandsSystem;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
    /// <summary>
    /// Contains some data about the attachment.
    /// </summary>
    public class AttachmentData
    {
        /// <summary>
        /// The attachment template. NULL if not found in the database.
        /// </summary>
        public EntityTemplate et;

        /// <summary>
        /// This is the attachment maximum in the database.
        /// </summary>
        public int databaseCount;

        /// <summary>
        /// This is the attachment maximum in the mission (which can be lower than the database count.)
        /// </summary>
        public int count;

        /// <summary>
        /// Indicates if it's not possible to have multiple instances of the same attachment.
        /// If so, each instance of the attachment increases count by 1. CntNotSupported happens
        /// when the attachment has no associated count (for example, it's absent in the inventory, or
        /// there is no "runtimeammo" associated.)
        /// </summary>
        public bool countNotSupported;

        /// <summary>
        /// Indicates if the attachment incurs in a missionAttachmentYield. This happens
        /// when the attachment has got dynamic fields, so the attachment item needs to
        /// be created at time one instead of at export time in the mission file. Set
        /// to false if CnrNotSupported is true.
        /// </summary>
        public bool instantiateOnExport;

        public AttachmentData(EntityTemplate et, int databaseCount, int count, 
            bool countNotSupported, bool instantiateOnExport)
        {
            this.et = et;
            this.databaseCount = databaseCount;
            this.count = count;
            this.countNotSupported = countNotSupported;
            this.instantiateOnExport = instantiateOnExport;
        }
    }

    /// <summary>
    /// This aspect manages attachments. Attaching vehicle guns, turret guns, backpack 
    /// mounted weapons, and so on. The cache of the templates with attachments is per-database.
    /// That's why we listen for database changed events in the constructor, so that the cache is reallocated when thiss happens.
    /// </summary>
    public class AttachmentsAspectManager : MarkerAspectManager
    {
        /// <summary>
        /// Keyed by template. The cache belongs to the current database and is cleared when the
        /// database changes.
        /// </summary>
        private readonly Dictionary<EntityTemplate, Dictionary<Parameter, AttachmentData>> m_attachmentsCache;

        public AttachmentsAspectManager(MarkerManager markerManager)
            : base(markerManager)
        {
            m_attachmentsCache =
                new Dictionary<EntityTemplate, Dictionary<Parameter, AttachmentData>>();

            // Subscribing keeps this manager alive for as long as the DatabaseManager lives.
            this.Mission.DatabaseManager.DatabaseChanged += new EventHandler(OnDatabaseChanged);

            // Clear the cache on construction, to be able to load the data.
            OnDatabaseChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Return the possible attachments for this template. Dictionary maps the parameter of the template to information about
        /// that attachment.
        /// </summary>
        /// <param name="et"></param>
        /// <returns></returns>
        public Dictionary<Parameter, AttachmentData> GetDatabaseAttachmentsData(EntityTemplate et)
        {
            // Look in the cache.
            Dictionary<Parameter, AttachmentData> attachments = null;
            // The first call for a template builds its entry and later calls reuse it. Callers
            // receive the cached dictionary itself, so changes they make persist.
            if (!m_attachmentsCache.TryGetValue(et, out attachments))
            {
                // If not found, let's generate the list of all of the possible attachments.
                attachments = new Dictionary<Parameter, AttachmentData>();

                // Get all the possible parameters from the EntityTemplate.
                foreach (Parameter paramEnum in et.GetFlatListOfAllParameters())
                {
                    // Is this an attachment type parameter?
                    if (paramEnum.DataTypeID == 12)
                    {
                        // Yes, it is. See what the attachment would be. The string could be empty, so let's check that before.
                        if (paramEnum.ValueString.Length > 0)
                        {
                            // Create the attachment.
                            EntityTemplate attachmentEt =
                                this.Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(paramEnum.ValueString));
                            // Template parameters whose attachment is not found are skipped.
                            // Inventory entries below are kept with a null template.
                            if (attachmentEt != null)
                            {
                                // Find out the count. First we look in the nochangeable runtime inventory dataset.
                                int count =
                                    GetDatabaseAttachmentsCount(paramEnum.ParameterSet, paramEnum);

                                // A count of 0 or more is read from an integer "count" parameter.
                                // -1 means there is none, and the entry then falls back to a
                                // single instance that does not support counts.
                                if (count >= 0)
                                {
                                    // Add mapping described by description above.
                                    attachments.Add(paramEnum,
                                        new AttachmentData(attachmentEt, count, count, false, true));
                                    
                                }
                                else
                                {
                                    // It wasn't found in the runtime stuff. Then it is none of inventory, "weaponinv" nor runtime.
                                    // It's only set in the Attachment parameterset in the source code.
                                    attachments.Add(paramEnum,
                                        new AttachmentData(attachmentEt, 1, 1, true, true));
                                    
                                }

                            }
                            else
                            {
                                Logger.Log(LogType.Warning, "Attachment \"" + paramEnum.ValueString + "\" in template \"" +
                                et.Name.Text + "\" not found in the database, setting to empty.");
                            }
                        }
                    }
                }

                // Let's also look at the loadout items. We also need to look at the inventory in the source code.
                ParameterSet inventory =
                    this.Mission.DatabaseManager.GetParameterSet(et,
                    new ShortName("Inventory"), new ShortName("Inventory"));

                // The inventory set may use a parameter object that is also among the template
                // parameters. Such a parameter keeps the entry added by the first loop.
                if (inventory != null)
                {
                    // Get all the possible parameters from the EntityTemplate.
                    foreach (Parameter paramInv in inventory.GetFlatListOfAllParameters())
                    {
                        // Is this an attachment type parameter?

                        if (paramInv.DataTypeID == 7 || // Items
                            paramInv.DataTypeID == 12) // Or attachments.
                        {
                            // Yes, it is. See what the attachment would be. The string could be empty, so let's check that before.
                            if (paramInv.ValueString.Length > 0 && !attachments.ContainsKey(paramInv))
                            {
                                // Create the attachment.
                                EntityTemplate attachmentEt =
                                    this.Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(paramInv.ValueString));

                                if (attachmentEt == null)
                                {
                                    Logger.Log(LogType.Warning, "Attachment \"" + paramInv.ValueString + "\" in template \"" +
                                    et.Name.Text + "\" not found in the database, setting to empty.");
                                }

                                // Find out the count. First we look in the nochangeable runtime inventory dataset.
                                int count =
                                    GetDatabaseAttachmentsCount(inventory, paramInv);

                                // Only attachment parameters are created on export. Item
                                // parameters get false.
                                if (count >= 0)
                                {
                                    // Add mapping described by description above.

                                    attachments.Add(paramInv,
                                        new AttachmentData(attachmentEt, count, count, false,
                                        paramInv.DataTypeID == 12 ? true : false));

                                }
                                else
                                {
                                    
                                    // It wasn't found in the runtime stuff. Then it is none of inventory, "weaponinv" nor runtime.
                                    // It's only set in the Attachment parameterset in the source code.
                                    attachments.Add(paramInv,
                                        new AttachmentData(attachmentEt, 1, 1, true,
                                        paramInv.DataTypeID == 12 ? true : false));
                                    
                                }

                            }
                        }
                    }

                }

                // Add it to the cache now.
                m_attachmentsCache.Add(et, attachments);
            }

            return attachments;
        }

        /// <summary>
        /// Looks for "&lt;name&gt;count" in pset and then in each parent set. Returns -1 when the
        /// name is too long, when nothing is found, or when the nearest match is not an integer.
        /// </summary>
        private int GetDatabaseAttachmentsCount(ParameterSet pset, Parameter attachmentParam)
        {
            // Up to 15 characters may be counted.
            if (attachmentParam.Name.Text.Length + "count".Length <= 15)
            {
                // Look for an XXXXcount in the ParameterSet and its parent parametersets.
                while (pset != null)
                {
                    Parameter countParam =
                        pset.GetParameter(new ShortName(attachmentParam.Name.Text + "count"));

                    // Found the attachment count.
                    if (countParam != null)
                    {
                        // The nearest match wins. A non-integer count stops the search, and
                        // parents are not checked.
                        if (countParam.DataTypeID == 1)
                        {
                            return (int)countParam.Value;
                        }
                        else
                        {
                            // Not an integer count, so it's not supported on multiple instances of attachment.
                            return -1;
                        }
                    }

                    pset = pset.ParentParameterSet;
                }
            }

            return -1;
        }

        private void OnDatabaseChanged(object sender, EventArgs args)
        {
            // Clear the cache.
            m_attachmentsCache.Clear();
        }
    }
}
