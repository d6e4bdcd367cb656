/*
 * Gives a game-object marker three display strings: a unit name, an art name and an echelon name.
 * On creation each is looked up as a parameter of the marker's entity template in the mission's
 * database manager, and the name and echelon get the "#ofp_unitname_" prefix. After that the
 * strings round-trip through XML attributes and change only through the setters, which report
 * through SetProperty.
 */
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public class GameObjectProperties : BaseProperties
	{
		private string m_uiName = string.Empty;
		private string m_uiArtName = string.Empty;
		private string m_uiEchelonName = string.Empty;

		public GameObjectProperties(Marker marker, string name)
			: base(marker, name)
		{
			// The prefix is added even when the lookup returns empty, so a missing database value
			// gives just "#ofp_unitname_".
			m_uiName = "#ofp_unitname_" + GetDatabaseUIName(marker);
			m_uiArtName = GetDatabaseUIArtName(marker);
			m_uiEchelonName = "#ofp_unitname_" + GetDatabaseUIEchelonName(marker);
		}

		public override void Serialize(System.Xml.XmlElement node, System.Collections.Generic.Dictionary<Marker, int> markerIdsMap)
		{
			node.SetAttribute("UIName", m_uiName);
			node.SetAttribute("UIArtName", m_uiArtName);
			node.SetAttribute("UIEchelonName", m_uiEchelonName);
		}

		public override void Deserialize(System.Xml.XmlElement node, System.Collections.Generic.Dictionary<int, Marker> markerIdsMap)
		{
			m_uiName = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "UIName");
			m_uiArtName = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "UIArtName");
			// Only the echelon name is read with an empty-string default; the other two attributes
			// are read without one.
			m_uiEchelonName = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "UIEchelonName", "");
		}

		public string UIName
		{
			get
			{
				return m_uiName;
			}
			set
			{
				if (value != m_uiName)
				{
					SetProperty("UIName", ref m_uiName, value);
				}
			}
		}

		public string UIArtName
		{
			get
			{
				return m_uiArtName;
			}
			set
			{
				if (value != m_uiArtName)
				{
					SetProperty("UIArtName", ref m_uiArtName, value);
				}
			}
		}

		public string UIEchelonName
		{
			get
			{
				return m_uiEchelonName;
			}
			set
			{
				if (value != m_uiEchelonName)
				{
					SetProperty("UIEchelonName", ref m_uiEchelonName, value);
				}
			}
		}

		/// <summary>
		/// Asks the database manager for the parameter with short names "UIName", "DefaultGroup"
		/// and "GameObject" on the marker's entity template, with null in the second position. It
		/// returns the parameter's string value, or empty when no parameter comes back. The marker
		/// must have a marker manager with a mission, because mission is used without a check.
		/// </summary>
		public static string GetDatabaseUIName(Marker marker)
		{
			EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
			Mission mission = (marker.MarkerManager != null) ? marker.MarkerManager.Mission : null;

			Parameter param = mission.DatabaseManager.GetParameter(
				entityTemplate,
				null,
				new ShortName("UIName"),
				new ShortName("DefaultGroup"),
				new ShortName("GameObject"));

			if (param != null)
			{
				return param.ValueString;
			}

			return "";
		}

		/// <summary>
		/// Same lookup as GetDatabaseUIName, but for "UIArtName".
		/// </summary>
		public static string GetDatabaseUIArtName(Marker marker)
		{
			EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
			Mission mission = (marker.MarkerManager != null) ? marker.MarkerManager.Mission : null;
			
			Parameter param = mission.DatabaseManager.GetParameter(
				entityTemplate,
				null,
				new ShortName("UIArtName"),
				new ShortName("DefaultGroup"),
				new ShortName("GameObject"));

			if (param != null)
			{
				return param.ValueString;
			}

			return "";
		}

		/// <summary>
		/// Unlike the two lookups above, this passes an empty short name where they pass
		/// "DefaultGroup".
		/// </summary>
		public static string GetDatabaseUIEchelonName(Marker marker)
		{
			EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
			Mission mission = (marker.MarkerManager != null) ? marker.MarkerManager.Mission : null;

			Parameter param = mission.DatabaseManager.GetParameter(
				entityTemplate,
				null, 
				new ShortName("UIEchelonName"),
				new ShortName(""),
				new ShortName("GameObject"));

			if (param != null)
			{
				return param.ValueString;
			}

			return "";
		}
	}
}
