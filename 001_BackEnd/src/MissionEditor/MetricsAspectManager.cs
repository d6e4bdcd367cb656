/*
 * Counts kinds of mission markers and estimates the multiplayer bandwidth each platform needs. The
 * constructor and every DatabaseChanged event load bandwidth tables from
 * Metrics\MultiplayerBandwidth.xml under the database path into m_dataPoints. CalculateMetrics
 * counts markers across the whole mission, then calls CalculateRequiredBandwidth for PC and for
 * consoles. That method counts players, AI characters and vehicles only in the exportable
 * "Startup" entity set, and linearly interpolates that platform's costs between the data points
 * nearest the player count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CommandsSystem;
using EntityDatabase;
using BaseType = System.UInt32;

namespace MissionEditor
{
	public class MetricsAspectManager : MarkerAspectManager
	{
		/// <summary>
		/// Result record filled by CalculateMetrics; a bandwidth field stays 0 when its platform
		/// has no table data.
		/// </summary>
		public class Metrics
		{
			public int playersCount;
			public int charactersCount;
			public int vehiclesCount;
			public int placeablesCount;
			public int smartSpawnPointsCount;
			public int waypointsCount;
			public float pcRequiredBandwidth;
			public float consolesRequiredBandwidth;
		}

		/// <summary>
		/// The Name attribute of each platform element in the bandwidth XML is read as one of these
		/// values.
		/// </summary>
		private enum Platform
		{
			PC,
			Consoles
		}

		/// <summary>
		/// One table row of costs at a given player count: BaseCost is added once, AiCost is
		/// multiplied by the AI character count and VehicleCost by the vehicle count.
		/// </summary>
		private class DataPoint
		{
			public int PlayersCount;
			public float BaseCost;
			public float AiCost;
			public float VehicleCost;
		}

		/// <summary>
		/// A platform with no entry here makes CalculateRequiredBandwidth return 0 for it.
		/// </summary>
		private readonly Dictionary<Platform, List<DataPoint>> m_dataPoints;

		public MetricsAspectManager(MarkerManager markerManager)
			: base(markerManager)
		{
			m_dataPoints = new Dictionary<Platform, List<DataPoint>>();

			Mission.DatabaseManager.DatabaseChanged += OnDatabaseChanged;
			LoadMultiplayerBandwidthData(Path.Combine(
				Mission.DatabaseManager.DatabasePath,
				@"Metrics\MultiplayerBandwidth.xml"));
		}

		public Metrics CalculateMetrics()
		{
			Metrics metrics = new Metrics();
			foreach (Marker marker in MarkerManager.Markers)
			{
				HierarchyProperties hierarchyProperties = marker.GetProperties<HierarchyProperties>();
				// Markers whose hierarchy properties set TooOnly are skipped entirely and count
				// toward no total.
				if (hierarchyProperties != null && hierarchyProperties.TooOnly)
					continue;

				CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
				if (characterProperties != null)
				{
					++metrics.charactersCount;
					// Both Player and MultiplayerPlayable count as players; every other character
					// counts only toward charactersCount.
					if (characterProperties.ControlMode == CharacterControlMode.MultiplayerPlayable ||
						characterProperties.ControlMode == CharacterControlMode.Player)
						++metrics.playersCount;
				}

				if (marker.GetProperties<VehicleMountProperties>() != null)
					++metrics.vehiclesCount;

				if (marker.GetProperties<SmartSpawnpointProperties>() != null)
					++metrics.smartSpawnPointsCount;

				if (marker.GetProperties<WaypointProperties>() != null)
					++metrics.waypointsCount;

				// Walks up the template inheritance chain; a marker counts as placeable if any
				// ancestor is named "placeable" in any letter case, and the break keeps it from
				// being counted twice.
				for (EntityTemplate template = marker.EntityTemplate; template != null; template = template.ParentTemplate)
				{
					if (template.Name.Text.ToLower() == "placeable")
					{
						++metrics.placeablesCount;
						break;
					}
				}
			}

			// Bandwidth counts only the Startup entity set, so its player count can differ from
			// playersCount above.
			metrics.pcRequiredBandwidth = CalculateRequiredBandwidth(Platform.PC);
			metrics.consolesRequiredBandwidth = CalculateRequiredBandwidth(Platform.Consoles);

			return metrics;
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			LoadMultiplayerBandwidthData(Path.Combine(
				Mission.DatabaseManager.DatabasePath,
				@"Metrics\MultiplayerBandwidth.xml"));
		}

		private void LoadMultiplayerBandwidthData(string fileName)
		{
			XmlNode document = (XmlNode)XmlUtils.LoadXmlFromFile(fileName, true);
			foreach (object node in XmlUtils.FindChildElement(document, "Bandwidth").ChildNodes)
			{
				XmlElement platformElement = (XmlElement)node;
				Platform platform = XmlUtils.GetAttributeValue<Platform>(platformElement, "Name");

				List<DataPoint> dataPoints = new List<DataPoint>();
				foreach (object dataPointNode in platformElement.ChildNodes)
				{
					XmlElement dataPointElement = (XmlElement)dataPointNode;

					DataPoint dataPoint = new DataPoint();
					dataPoint.PlayersCount = XmlUtils.GetAttributeValue<int>(dataPointElement, "PlayersCount");
					dataPoint.BaseCost = XmlUtils.GetAttributeValue<float>(dataPointElement, "Base");
					dataPoint.AiCost = XmlUtils.GetAttributeValue<float>(dataPointElement, "AI");
					dataPoint.VehicleCost = XmlUtils.GetAttributeValue<float>(dataPointElement, "Vehicle");
					dataPoints.Add(dataPoint);
				}
				// Replaces that platform's list on each load; if a platform appears twice in the
				// file, the later element wins.
				m_dataPoints[platform] = dataPoints;
			}
		}

		private float CalculateRequiredBandwidth(Platform platform)
		{
			//determine number of players, ai characters and vehicles
			EntitySetProperties startupEntitySetProperties = null;
			foreach (Marker marker in MarkerManager.Markers)
			{
				EntitySetProperties entitySet = marker.GetProperties<EntitySetProperties>();
				// Takes the first exportable entity set whose marker name is exactly "Startup",
				// with case mattering.
				if (entitySet != null && entitySet.Exportable && marker.Name.Text == "Startup")
				{
					startupEntitySetProperties = entitySet;
					break;
				}
			}

			int playersCount = 0;
			int aiCharactersCount = 0;
			int vehiclesCount = 0;
			if (startupEntitySetProperties != null)
			{
				// Without a Startup set all three counts stay zero, so the result is just the base
				// cost at zero players.
				foreach (Marker marker in MarkerManager.EntitySetsAspectManager.GetAllMarkersInEntitySet(startupEntitySetProperties))
				{
					CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
					if (characterProperties != null)
					{
						CharacterControlMode characterControlMode = characterProperties.ControlMode;
						if (characterControlMode == CharacterControlMode.Player ||
							characterControlMode == CharacterControlMode.MultiplayerPlayable)
							++playersCount;
						else if (characterControlMode == CharacterControlMode.AI)
							++aiCharactersCount;
					}

					if (marker.GetProperties<VehicleMountProperties>() != null)
						++vehiclesCount;
				}
			}

			//calculate interpolation factors
			List<DataPoint> dataPoints;
			if (m_dataPoints.TryGetValue(platform, out dataPoints))
			{
				DataPoint lowerDataPoint = null;
				DataPoint upperDataPoint = null;
				foreach (DataPoint dataPoint in dataPoints)
				{
					int dataPointPlayersCount = dataPoint.PlayersCount;
					// Finds the closest data points on each side: lower has the largest
					// PlayersCount not above the count, upper the smallest not below it; an exact
					// match becomes both.
					if (dataPointPlayersCount <= playersCount)
						if (lowerDataPoint == null || dataPointPlayersCount > lowerDataPoint.PlayersCount)
							lowerDataPoint = dataPoint;

					if (dataPointPlayersCount >= playersCount)
						if (upperDataPoint == null || dataPointPlayersCount < upperDataPoint.PlayersCount)
							upperDataPoint = dataPoint;
				}

				// Outside the table's range one side is missing and takes the other, so the
				// nearest end row is used unchanged.
				if (lowerDataPoint == null)
					lowerDataPoint = upperDataPoint;
				if (upperDataPoint == null)
					upperDataPoint = lowerDataPoint;

				if (lowerDataPoint != null && upperDataPoint != null)
				{
					int lowerPlayersCount = lowerDataPoint.PlayersCount;
					int rangePlayersCount = upperDataPoint.PlayersCount - lowerPlayersCount;
					// Example: rows at 4 and 8 players with 6 players gives (6 - 4) / 4 = 0.5;
					// when both sides are the same row the range is 0 and the factor is 0 to avoid
					// dividing by zero.
					float factor = rangePlayersCount == 0 ? 0.0F : ((float)playersCount - lowerPlayersCount) / rangePlayersCount;

					float lowerBaseCost = lowerDataPoint.BaseCost;
					float lowerAiCost = lowerDataPoint.AiCost;
					float lowerVehicleCost = lowerDataPoint.VehicleCost;

					float upperBaseCost = upperDataPoint.BaseCost;
					float upperAiCost = upperDataPoint.AiCost;
					float upperVehicleCost = upperDataPoint.VehicleCost;

					// Each cost is interpolated as lower + (upper - lower) * factor; with AI costs
					// 1 and 3, factor 0.5 and 4 AI characters, the AI term is 2 * 4 = 8.
					return (lowerAiCost + ((upperAiCost - lowerAiCost) * factor)) * aiCharactersCount +
						(lowerBaseCost + ((upperBaseCost - lowerBaseCost) * factor)) +
						(lowerVehicleCost + ((upperVehicleCost - lowerVehicleCost) * factor)) * vehiclesCount;
				}
			}

			// Reached when the platform has no table or its table has no rows.
			return 0.0F;
		}
	}
}
