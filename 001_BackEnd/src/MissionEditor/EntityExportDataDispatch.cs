using System.Collections.Generic;
using EntityDatabase;

namespace MissionEditor
{
	public partial class EntityExportData
	{
		/// <summary>
		/// Gathers the export data of one marker for one variant: the template it is exported as
		/// (registered once per variant by name), and a parameter set for each of the template's
		/// components, own then inherited, built by the exporter of that component. Markers that
		/// an exporter creates on the way (such as an automatic fireteam) are added to
		/// extraMarkers.
		/// </summary>
		public EntityExportData(Marker marker, List<Marker> extraMarkers, VariantExportData ved)
		{
			this.ved = ved;
			this.markerName = marker.GetProperties<EntityProperties>().Name.Text.ToLower();

			EntityTemplate et = VariantExportData.GetEntityTemplateForVariant(marker, ved.variant);
			if (!ved.eteds.TryGetValue(et.Name.Text, out this.eted))
			{
				this.eted = new EntityTemplateExportData(et, ved);
				ved.eteds.Add(this.eted.entityTemplateName, this.eted);
			}
			this.rootPsed = new ParameterSetExportData(this.markerName, 0, et.ParameterSet.ID, ved);

			List<EntityTemplateComponent> components = new List<EntityTemplateComponent>(et.EntityTemplateComponents);
			foreach (InheritedEntityTemplateComponent etc in et.InheritedEntityTemplateComponents)
				components.Add(etc);

			foreach (EntityTemplateComponent etc in components)
			{
				// A template's own override of the component wins over the component's defaults.
				long effectiveEtcPsetId = FindEffectiveNestedParameterSetId(et.ParameterSet, etc.ID);
				if (effectiveEtcPsetId == 0)
					effectiveEtcPsetId = etc.ParameterSet.ID;

				switch (etc.Component.Name.Text.ToLower())
				{
					case "transform": ExportTransform(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "playerplug": ExportPlayerPlug(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "unitinfo": ExportUnitInfo(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "groupmember": ExportGroupMember(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "phantom": ExportPhantom(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "luascript": ExportLuaScript(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "echelon": ExportEchelon(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "aisoldier":
					case "aivehicle": ExportUnit(rootPsed, marker, etc, effectiveEtcPsetId, extraMarkers); break;
					case "dangerhint": ExportDangerHint(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "audiotriggered": ExportAudioTriggered(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "vehiclemount":
					case "emplacedmount": ExportVehicleMount(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "sequence": ExportSequence(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "smartspawnpoint": ExportSmartSpawnPoint(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "particlesystem": ExportParticleSystem(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "objective": ExportObjective(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "character": ExportCharacter(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "triggerzone": ExportPolygon(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "offboardsupport": ExportOffboardSupport(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "checkpoint": ExportCheckpoint(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "spawnpoint": ExportSpawnPoint(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "basemarker": ExportMultiplayerBase(rootPsed, marker, etc, effectiveEtcPsetId); break;
					case "rvpoint": ExportRVPoint(rootPsed, marker, etc, effectiveEtcPsetId); break;
				}
			}
		}
	}
}
