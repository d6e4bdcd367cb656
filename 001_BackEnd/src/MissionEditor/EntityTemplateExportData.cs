/*
 * Builds an export record for an entity template from its name, flag mask, metadata always-export
 * setting, parameter set and per-component exports, then links it to a record for its parent
 * template. Parent records are looked up by template name in the variant's shared eteds
 * dictionary; a missing one is built recursively, walking up the parent chain, and registered
 * there so later templates reuse it.
 */
using System.Collections.Generic;
using EntityDatabase;
using DataTypes;
using CommandsSystem;

namespace MissionEditor {
    public class EntityTemplateExportData {
        public VariantExportData ved;
        public string entityTemplateName;
        public string flagMask;
        public bool alwaysExport;
        public bool disabled;
        public ParameterSetExportData psed;
        public readonly List<EntityTemplateComponentExportData> etceds;
        public EntityTemplateExportData parentEted;
        public EntityTemplateExportData(EntityTemplate et, VariantExportData ved) {
            this.ved = ved;
            this.entityTemplateName = et.Name.Text;
            this.flagMask = et.FlagMask;
            this.etceds = new List<EntityTemplateComponentExportData>();
            alwaysExport = ved.med.mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et).missionEditor.alwaysExport;
            psed = new ParameterSetExportData(et.ParameterSet, ved);
            foreach (EntityTemplateComponent etc in et.EntityTemplateComponents) {
                etceds.Add(new EntityTemplateComponentExportData(etc, ved));
            }
            EntityTemplate parentTemplate = et.ParentTemplate;
            if (parentTemplate != null) {
                // On a miss, TryGetValue leaves parentEted null until it is replaced below.
                if (!ved.eteds.TryGetValue(parentTemplate.Name.Text, out parentEted)) {
                    EntityTemplateExportData newEted = new EntityTemplateExportData(parentTemplate, ved);
                    parentEted = newEted;
                    // The parent is keyed by its own name, the same key the lookup uses.
                    ved.eteds.Add(newEted.entityTemplateName, newEted);
                }
            }
        }
    }
}
