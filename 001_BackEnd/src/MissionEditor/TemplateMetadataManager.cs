using System.Collections.Generic;
using EntityDatabase;
using DataTypes;
using System.Drawing;

namespace MissionEditor
{
	/// <summary>
	/// This class defines a custom fireteam metadata data structure.
	/// </summary>
	public class FireteamMetadata
	{
		public string echelon;
		public Float2 spacing;
		public string uiName;
		public string uiArtName;
		public string uiEchelonName;
		public readonly List<string> soldiers = new List<string>();
	}

	/// <summary>
	/// This class defines a custom squad metadata data structure.
	/// </summary>
	public class SquadMetadata
	{
		public string echelon;
		public Float2 spacing;
		public string uiName;
		public string uiArtName;
		public string uiEchelonName;
		public readonly List<string> fireteams = new List<string>();
	}

	/// <summary>
	/// This class defines a custom platoon metadata data structure.
	/// </summary>
	public class PlatoonMetadata
	{
		public string echelon;
		public Float2 spacing;
		public string uiName;
		public string uiArtName;
		public string uiEchelonName;
		public readonly List<string> squads = new List<string>();
	}

	/// <summary>
	/// This class defines a custom mission editor metadata data structure.
	/// The data structure simulates a synchronized sub-set of the mission editor metadata file.
	/// </summary>
	public class MissionEditorMetadata
	{
		public DatabaseManager databaseManager;
		public string iconName;
		public string topDownImageName;
		public PointF topDownSize;
		public float topDownPxPerMtr;	// height pixels per meter.
		public PointF topDownOffset;
		public float topDownMinSize;
		public float topDownMaxScale;
		public bool disabled;
		public EntityTemplate substituteEt;
		public bool alwaysExport;
		public bool visible;
		public bool altFromGround;
		public string altTempGroup;
		public int dlcBitMask;
		public bool isPlaceable;
		public bool autoInstantiate;
		public float textMaxZoom;
		public bool directionArrow;

		public Image GetIcon()
		{
			if (m_icon == null)
			{
				m_icon = databaseManager.IconsManager.GetBitmap(iconName);
			}
			return m_icon;
		}

		public SlimDX.Direct3D9.Texture GetTopDownTexture()
		{
			if (m_topDownTexture == null && !string.IsNullOrEmpty(topDownImageName))
			{
				m_topDownTexture = databaseManager.IconsManager.GetTexture(topDownImageName);
			}
			return m_topDownTexture;
		}

		private SlimDX.Direct3D9.Texture m_topDownTexture = null;
		private System.ValueType m_topDownCrop;
		private System.Drawing.Image m_icon = null;
	}

	/// <summary>
	/// This class defines a custom metrics metadata data structure.
	/// </summary>
	public class MetricsMetadata
	{
		public int graphicsBytes;
		public int gameplayBytes;
	}

	/// <summary>
	/// This class defines a custom persona metadata data structure.
	/// </summary>
	public class PersonaMetadata
	{
		public string surname;
	}

	/// <summary>
	/// This class defines a custom metadata data structure which merges all custom types together.
	/// </summary>
	public class Metadata
	{
		public MissionEditorMetadata missionEditor;
		public FireteamMetadata fireteam;
		public SquadMetadata squad;
		public PlatoonMetadata platoon;
		public MetricsMetadata metrics;
		public PersonaMetadata persona;
	}

	public partial class
	TemplateMetadataManager
	{
		public
		TemplateMetadataManager(DatabaseManager databaseManager)
		{
			m_databaseManager = databaseManager;
			m_metadataCache = new Dictionary<long, Metadata>();
		}

		public Metadata
		GetTemplateMetadata(EntityTemplate et)
		{
			// try the cache
			Metadata metadata = null;
			// Cached per template ID for the manager's lifetime; later database edits to that
			// template are not seen.
			if (m_metadataCache.TryGetValue(et.ID, out metadata))
			{
				return metadata;
			}

			// not in the cache, create it
			metadata = new Metadata();
			// Each part is null when the template has no nested set of that block type, so callers
			// must check every member except missionEditor.
			metadata.missionEditor = CreateMissionEditorMetadata(et);
			metadata.fireteam = CreateFireteamMetadata(et);
			metadata.squad = CreateSquadMetadata(et);
			metadata.platoon = CreatePlatoonMetadata(et);
			metadata.metrics = CreateMetricsMetadata(et);
			metadata.persona = CreatePersonaMetadata(et);

			// add to the cache
			m_metadataCache.Add(et.ID, metadata);
			return metadata;
		}

		private FireteamMetadata
		CreateFireteamMetadata(EntityTemplate et)
		{
			Parameter param = null;
			// The nested set, then its ancestors, are flattened; the first name seen wins, so a
			// child value overrides the same name further up.
			ParameterSet pset = FindParameterSetInheritingFromParameterBlock(et.ParameterSet, "fireteam");
			if (pset != null)
			{
				// build up our table of inheritable parameters
				Dictionary<string, Parameter> inheritableParams = new Dictionary<string, Parameter>();
				while (pset != null)
				{
					foreach (Parameter p in pset.Parameters)
					{
						if (!inheritableParams.ContainsKey(p.Name.Text))
						{
							inheritableParams.Add(p.Name.Text, p);
						}
					}
					pset = pset.ParentParameterSet;
				}

				// create the old-style custom fireteam metadata
				FireteamMetadata fireteamMetadata = new FireteamMetadata();
				// Only slots Soldier1 to Soldier9 are read. Empty or absent slots are skipped and
				// the list is compacted, so Soldier1, blank, Soldier3 gives two entries.
				for (int i = 1; i <= 9; ++i)
				{
					if (inheritableParams.TryGetValue(string.Format("Soldier{0}", i), out param) && param.ValueString.Length > 0)
					{
						// we add even if there is no soldier template attached, since it is the number
						// of slots that matters for computing the size of the fireteam
						fireteamMetadata.soldiers.Add(param.ValueString);
					}
				}
				if (inheritableParams.TryGetValue("Echelon", out param))
				{
					fireteamMetadata.echelon = param.ValueString;
				}
				if (inheritableParams.TryGetValue("Spacing", out param))
				{
					// The cast throws if the parameter value is not a Float2.
					fireteamMetadata.spacing = (Float2)param.Value;
				}
				if (inheritableParams.TryGetValue("UIName", out param))
				{
					fireteamMetadata.uiName = param.ValueString;
				}
				if (inheritableParams.TryGetValue("UIArtName", out param))
				{
					fireteamMetadata.uiArtName = param.ValueString;
				}
				if (inheritableParams.TryGetValue("UIEchelonName", out param))
				{
					fireteamMetadata.uiEchelonName = param.ValueString;
				}
				return fireteamMetadata;
			}
			return null;
		}

		private SquadMetadata
		CreateSquadMetadata(EntityTemplate et)
		{
			Parameter param = null;
			ParameterSet pset = FindParameterSetInheritingFromParameterBlock(et.ParameterSet, "squad");
			if (pset != null)
			{
				// build up our table of inheritable parameters
				Dictionary<string, Parameter> inheritableParams = new Dictionary<string, Parameter>();
				while (pset != null)
				{
					foreach (Parameter p in pset.Parameters)
					{
						if (!inheritableParams.ContainsKey(p.Name.Text))
						{
							inheritableParams.Add(p.Name.Text, p);
						}
					}
					pset = pset.ParentParameterSet;
				}

				// create the old-style custom squad metadata
				SquadMetadata squadMetadata = new SquadMetadata();
				// Same compaction as soldier slots: only Fireteam1 to Fireteam9 with non-empty
				// values, kept in slot order.
				for (int i = 1; i <= 9; ++i)
				{
					if (inheritableParams.TryGetValue(string.Format("Fireteam{0}", i), out param) && param.ValueString.Length > 0)
					{
						// we add even if there is no fireteam template attached, since it is the number
						// of slots that matters for computing the size of the squad
						squadMetadata.fireteams.Add(param.ValueString);
					}
				}
				if (inheritableParams.TryGetValue("Echelon", out param))
				{
					squadMetadata.echelon = param.ValueString;
				}
				if (inheritableParams.TryGetValue("Spacing", out param))
				{
					squadMetadata.spacing = (Float2)param.Value;
				}
				if (inheritableParams.TryGetValue("UIName", out param))
				{
					squadMetadata.uiName = param.ValueString;
				}
				if (inheritableParams.TryGetValue("UIArtName", out param))
				{
					squadMetadata.uiArtName = param.ValueString;
				}
				if (inheritableParams.TryGetValue("UIEchelonName", out param))
				{
					squadMetadata.uiEchelonName = param.ValueString;
				}
				return squadMetadata;
			}
			return null;
		}

		private PlatoonMetadata
		CreatePlatoonMetadata(EntityTemplate et)
		{
			Parameter param = null;
			ParameterSet pset = FindParameterSetInheritingFromParameterBlock(et.ParameterSet, "platoon");
			if (pset != null)
			{
				// build up our table of inheritable parameters
				Dictionary<string, Parameter> inheritableParams = new Dictionary<string, Parameter>();
				while (pset != null)
				{
					foreach (Parameter p in pset.Parameters)
					{
						if (!inheritableParams.ContainsKey(p.Name.Text))
						{
							inheritableParams.Add(p.Name.Text, p);
						}
					}
					pset = pset.ParentParameterSet;
				}

				// create the old-style custom platoon metadata
				PlatoonMetadata platoonMetadata = new PlatoonMetadata();
				// Squad1 to Squad9 only; blank slots leave no gap in the list.
				for (int i = 1; i <= 9; ++i)
				{
					if (inheritableParams.TryGetValue(string.Format("Squad{0}", i), out param) && param.ValueString.Length > 0)
					{
						// we add even if there is no squad template attached, since it is the number
						// of slots that matters for computing the size of the platoon
						platoonMetadata.squads.Add(param.ValueString);
					}
				}
				if (inheritableParams.TryGetValue("Echelon", out param))
				{
					platoonMetadata.echelon = param.ValueString;
				}
				if (inheritableParams.TryGetValue("Spacing", out param))
				{
					platoonMetadata.spacing = (Float2)param.Value;
				}
				if (inheritableParams.TryGetValue("UIName", out param))
				{
					platoonMetadata.uiName = param.ValueString;
				}
				if (inheritableParams.TryGetValue("UIArtName", out param))
				{
					platoonMetadata.uiArtName = param.ValueString;
				}
				if (inheritableParams.TryGetValue("UIEchelonName", out param))
				{
					platoonMetadata.uiEchelonName = param.ValueString;
				}
				return platoonMetadata;
			}
			return null;
		}

		private MetricsMetadata
		CreateMetricsMetadata(EntityTemplate et)
		{
			Parameter param = null;
			ParameterSet pset = FindParameterSetInheritingFromParameterBlock(et.ParameterSet, "metrics");
			if (pset != null)
			{
				// build up our table of inheritable parameters
				Dictionary<string, Parameter> inheritableParams = new Dictionary<string, Parameter>();
				while (pset != null)
				{
					foreach (Parameter p in pset.Parameters)
					{
						if (!inheritableParams.ContainsKey(p.Name.Text))
						{
							inheritableParams.Add(p.Name.Text, p);
						}
					}
					pset = pset.ParentParameterSet;
				}

				// create the old-style custom metrics metadata
				MetricsMetadata metricsMetadata = new MetricsMetadata();
				if (inheritableParams.TryGetValue("GraphicsBytes", out param))
				{
					// Throws if the stored value is not a boxed int; absent entries stay 0.
					metricsMetadata.graphicsBytes = (int)param.Value;
				}
				if (inheritableParams.TryGetValue("GameplayBytes", out param))
				{
					metricsMetadata.gameplayBytes = (int)param.Value;
				}
				return metricsMetadata;
			}
			return null;
		}

		private PersonaMetadata
		CreatePersonaMetadata(EntityTemplate et)
		{
			Parameter param = null;
			// The returned PersonaMetadata has a null surname when no Surname parameter is
			// inherited.
			ParameterSet pset = FindParameterSetInheritingFromParameterBlock(et.ParameterSet, "persona");
			if (pset != null)
			{
				// build up our table of inheritable parameters
				Dictionary<string, Parameter> inheritableParams = new Dictionary<string, Parameter>();
				while (pset != null)
				{
					foreach (Parameter p in pset.Parameters)
					{
						if (!inheritableParams.ContainsKey(p.Name.Text))
						{
							inheritableParams.Add(p.Name.Text, p);
						}
					}
					pset = pset.ParentParameterSet;
				}

				// create the old-style custom persona metadata
				PersonaMetadata personaMetadata = new PersonaMetadata();
				if (inheritableParams.TryGetValue("Surname", out param))
				{
					personaMetadata.surname = param.ValueString;
				}
				return personaMetadata;
			}
			return null;
		}

		/// <summary>
		/// Helper function for finding a parameter set (potentially inheriting parameters) nested inside another parameter set.
		/// </summary>
		ParameterSet
		FindParameterSetInheritingFromParameterBlock(ParameterSet pset, string pblockName)
		{
			// Searches the nested sets of pset and then of each ancestor, so a block nested in a
			// parent template is found too. pset must not be null on entry.
			do
			{
				foreach (ParameterSetNesting pn in m_databaseManager.Database.TableParameterSetNesting.FindWhereParentIs(pset.ID))
				{
					ParameterSet isPset = pn.NestedParameterSet;
					while (isPset != null)
					{
						// Block names compare case-insensitively. A nested set matches when it or
						// any ancestor belongs to the block, and the nested set itself is returned
						// so its own overrides are kept.
						if (isPset.ParameterBlock != null && isPset.ParameterBlock.Name.Text.ToLower() == pblockName.ToLower())
						{
							return pn.NestedParameterSet;
						}
						isPset = isPset.ParentParameterSet;	// inheritance!
					}
				}
				pset = pset.ParentParameterSet;	// inheritance
			} while (pset != null);
			return null;
		}

		private readonly DatabaseManager m_databaseManager;
		private readonly Dictionary<long, Metadata> m_metadataCache;
	}
}
