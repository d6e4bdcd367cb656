using System;
using System.Collections.Generic;
using System.Drawing;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public partial class TemplateMetadataManager
	{
		/// <summary>
		/// Reads the template's "missioneditor" block the way the other metadata is read: the
		/// nested set and its ancestors, the first name seen winning. Unlike the others it is never
		/// null: a template without the block gets the defaults (no icon, hidden, not placeable).
		/// </summary>
		private MissionEditorMetadata
		CreateMissionEditorMetadata(EntityTemplate et)
		{
			MissionEditorMetadata metadata = new MissionEditorMetadata();
			metadata.databaseManager = m_databaseManager;
			// The string fields start empty rather than null, so a template without these
			// parameters still reads as no icon, no image and no group.
			metadata.iconName = "";
			metadata.topDownImageName = "";
			metadata.altTempGroup = "";

			// Names are matched ignoring case, so "iconname" in a set is read as IconName.
			Dictionary<string, Parameter> inheritableParams = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
			// The walk goes from the nested missioneditor set up through its parents. When no such
			// set is found, the loop does not run and every default stays.
			for (ParameterSet pset = FindParameterSetInheritingFromParameterBlock(et.ParameterSet, "missioneditor"); pset != null; pset = pset.ParentParameterSet)
			{
				foreach (Parameter p in pset.Parameters)
				{
					// The nearest set is visited first, so a value set on the template hides the
					// same name on any ancestor.
					if (!inheritableParams.ContainsKey(p.Name.Text))
						inheritableParams.Add(p.Name.Text, p);
				}
			}

			Parameter param;
			if (inheritableParams.TryGetValue("IconName", out param))
				metadata.iconName = param.ValueString;
			if (inheritableParams.TryGetValue("TopDownImageName", out param))
				metadata.topDownImageName = param.ValueString;
			if (inheritableParams.TryGetValue("TopDownSize", out param))
				metadata.topDownSize = ToPoint((Float2)param.Value);
			if (inheritableParams.TryGetValue("TopDownPxPerMtr", out param))
				metadata.topDownPxPerMtr = Convert.ToSingle(param.Value);
			if (inheritableParams.TryGetValue("TopDownOffset", out param))
				metadata.topDownOffset = ToPoint((Float2)param.Value);
			if (inheritableParams.TryGetValue("TopDownMinSize", out param))
				metadata.topDownMinSize = Convert.ToSingle(param.Value);
			if (inheritableParams.TryGetValue("TopDownMaxScale", out param))
				metadata.topDownMaxScale = Convert.ToSingle(param.Value);
			if (inheritableParams.TryGetValue("Disabled", out param))
				metadata.disabled = (bool)param.Value;
			// An empty name is treated as no substitute, and substituteEt is left unset.
			if (inheritableParams.TryGetValue("SubstituteTemplate", out param) && param.ValueString.Length > 0)
				metadata.substituteEt = m_databaseManager.Database.TableEntityTemplate.Find(new ShortName(param.ValueString));
			if (inheritableParams.TryGetValue("AlwaysExport", out param))
				metadata.alwaysExport = (bool)param.Value;
			if (inheritableParams.TryGetValue("Visible", out param))
				metadata.visible = (bool)param.Value;
			if (inheritableParams.TryGetValue("AltFromGround", out param))
				metadata.altFromGround = (bool)param.Value;
			if (inheritableParams.TryGetValue("AltTempGroup", out param))
				metadata.altTempGroup = param.ValueString;
			if (inheritableParams.TryGetValue("DlcBitMask", out param))
				metadata.dlcBitMask = (int)param.Value;
			if (inheritableParams.TryGetValue("IsPlaceable", out param))
				metadata.isPlaceable = (bool)param.Value;
			if (inheritableParams.TryGetValue("AutoInstantiate", out param))
				metadata.autoInstantiate = (bool)param.Value;
			if (inheritableParams.TryGetValue("TextMaxZoom", out param))
				metadata.textMaxZoom = Convert.ToSingle(param.Value);
			if (inheritableParams.TryGetValue("DirectionArrow", out param))
				metadata.directionArrow = (bool)param.Value;
			return metadata;
		}

		private static PointF
		ToPoint(Float2 value)
		{
			return new PointF(value.X, value.Y);
		}
	}
}
