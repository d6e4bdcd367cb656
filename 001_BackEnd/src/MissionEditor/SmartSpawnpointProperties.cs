/*
 * Links a smart spawnpoint marker to an entity-set marker and holds a spawn probability. On
 * creation both come from the entity template's "SmartSpawnpoint" parameters when present, with
 * the set found by marker name. Saving writes the set's marker ID when the map has one and its
 * name otherwise. Loading resolves the ID through the map and falls back to a name search over the
 * markers.
 */
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public class SmartSpawnpointProperties : BaseProperties
	{
		private EntitySetProperties m_entitySetProperties;
		private float m_probability;

		public SmartSpawnpointProperties(Marker marker, string name)
			: base(marker, name)
		{
			m_probability = 1f;

			EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
			MarkerManager markerManager = marker.MarkerManager;
			Mission mission = (markerManager != null) ? markerManager.Mission : null;
			Parameter parameter;

			// Set entity set
			parameter = mission.DatabaseManager.GetParameter(
				entityTemplate,
				new ShortName(name),
				new ShortName("entitySet"),
				new ShortName("SmartSpawnpoint"),
				null);

			// Only a parameter with data type ID 7 is cast to a ShortName set name; otherwise the
			// set stays null.
			if (parameter != null && parameter.DataTypeID == 7)
			{
				ShortName entitySetName = (ShortName)parameter.Value;
				m_entitySetProperties = FindEntitySetPropertiesByName(entitySetName.Text);
			}

			// Set probability
			mission = markerManager != null ? markerManager.Mission : null;
			parameter = mission.DatabaseManager.GetParameter(
				entityTemplate,
				new ShortName(name),
				new ShortName("probability"),
				new ShortName("SmartSpawnpoint"),
				null);

			// Only data type ID 5 is cast to float; otherwise the probability keeps its default of
			// 1.
			if (parameter != null && parameter.DataTypeID == 5)
			{
				m_probability = (float)parameter.Value;
			}
		}

		public override void Serialize(System.Xml.XmlElement node, System.Collections.Generic.Dictionary<Marker, int> markerIdsMap)
		{
			// Serialize entity set
			EntitySetProperties entitySetProperties = m_entitySetProperties;
			if (entitySetProperties != null)
			{
				// TryGetValue leaves 0 when the set's marker is not in the map, so 0 means "no ID"
				// and leads to writing the name.
				int markerId = 0;
				markerIdsMap.TryGetValue(entitySetProperties.GetMarker(), out markerId);

				if (markerId != 0)
				{
					node.SetAttribute("EntitySet", markerId.ToString());
				}
				else
				{
					// Write the entity set name if the marker has not been saved yet
					ShortName name = m_entitySetProperties.GetMarker().GetProperties<EntityProperties>().Name;
					node.SetAttribute("EntitySetName", name.Text);
				}
			}

			// Serialize probability
			node.SetAttribute("Probability", m_probability.ToString());
		}

		public override void Deserialize(System.Xml.XmlElement node, System.Collections.Generic.Dictionary<int, Marker> markerIdsMap)
		{
			// Deserialize entity set
			Marker entitySetMarker = null;
			int markerId = EntityDatabase.XmlUtils.GetAttributeValue<int>(node, "EntitySet", 0);
			markerIdsMap.TryGetValue(markerId, out entitySetMarker);

			// If the ID does not resolve and no EntitySetName attribute exists, the previous set
			// is kept. A name that matches no marker sets the set to null.
			if (entitySetMarker != null)
			{
				m_entitySetProperties = entitySetMarker.GetProperties<EntitySetProperties>();
			}
			else
			{
				// Try to find entity set with name of the wanted entity set
				string entitySetName = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "EntitySetName", null);
				if (entitySetName != null)
				{
					m_entitySetProperties = FindEntitySetPropertiesByName(entitySetName);
				}
			}

			// Deserialize probability
			m_probability = EntityDatabase.XmlUtils.GetAttributeValue<float>(node, "Probability");
		}

		public EntitySetProperties EntitySet
		{
			get
			{
				return m_entitySetProperties;
			}
			set
			{
				EntitySetProperties oldValue = m_entitySetProperties;

				if (value != oldValue)
				{
					SetProperty("EntitySet", ref m_entitySetProperties, value);
				}
			}
		}

		public float Probability
		{
			get
			{
				return m_probability;
			}
			set
			{
				if (value != m_probability)
				{
					// Clamped to 0..1 after the inequality check, so 1.5 stores 1 and -0.2 stores
					// 0.
					value = System.Math.Min(System.Math.Max(value, 0.0f), 1.0f);

					SetProperty("Probability", ref m_probability, value);
				}
			}
		}

		/// <summary>
		/// Returns the entity-set properties of the first marker whose name text matches exactly,
		/// or null if none does. Markers without entity-set properties are skipped.
		/// </summary>
		private EntitySetProperties FindEntitySetPropertiesByName(string entitySetName)
		{
			foreach (Marker marker in GetMarker().MarkerManager.Markers)
			{
				EntitySetProperties entitySetProperties = marker.GetProperties<EntitySetProperties>();

				if (entitySetProperties != null && entitySetProperties.GetMarker().Name.Text == entitySetName)
				{
					return entitySetProperties;
				}
			}

			return null;
		}
	}
}
