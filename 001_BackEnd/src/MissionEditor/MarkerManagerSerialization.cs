using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public partial class MarkerManager
	{
		/// <summary>
		/// Writes one Marker element per marker, holding its id, template and name, with its
		/// property groups inside. Ids start at 1, as 0 stands for "no marker" in the groups
		/// that refer to other markers.
		/// </summary>
		void SerializeMarkersCollection(XmlElement xmlMarkers, IEnumerable<Marker> markers, ProgressReport progressReportDelegate)
		{
			Dictionary<Marker, int> markerIdsMap = new Dictionary<Marker, int>();
			foreach (Marker marker in markers)
				markerIdsMap.Add(marker, markerIdsMap.Count + 1);

			foreach (KeyValuePair<Marker, int> entry in markerIdsMap)
			{
				XmlElement xmlMarker = xmlMarkers.OwnerDocument.CreateElement("Marker");
				xmlMarkers.AppendChild(xmlMarker);
				xmlMarker.SetAttribute("ID", entry.Value.ToString(CultureInfo.InvariantCulture));
				xmlMarker.SetAttribute("Template", entry.Key.EntityTemplate.Name.Text);
				xmlMarker.SetAttribute("Name", entry.Key.Name.Text);
				entry.Key.Serialize(xmlMarker, markerIdsMap);
				if (progressReportDelegate != null)
					progressReportDelegate((float)entry.Value / markerIdsMap.Count);
			}
		}

		/// <summary>
		/// Builds the markers of the Marker elements against the current database: every marker
		/// is made first, then each reads its property groups, then the second pass resolves
		/// references between markers. A marker that fails is left out and reported in problems;
		/// without a problems list the failure is thrown.
		/// </summary>
		void DeserializeMarkersCollection(XmlElement xmlMarkers, ICollection<Marker> collection, ProgressReport progressReportDelegate, IList<MarkerDeserializationProblem> problems)
		{
			Dictionary<int, Marker> markerIdsMap = new Dictionary<int, Marker>();
			List<KeyValuePair<XmlElement, Marker>> loaded = new List<KeyValuePair<XmlElement, Marker>>();
			foreach (XmlElement xmlMarker in xmlMarkers.ChildNodes)
			{
				string name = XmlUtils.GetAttributeValue<string>(xmlMarker, "Name", "");
				try
				{
					string templateName = XmlUtils.GetAttributeValue<string>(xmlMarker, "Template");
					EntityTemplate et = m_mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(templateName));
					if (et == null)
						throw new Exception("Template \"" + templateName + "\" is not in the database.");
					Marker marker = new Marker(this, new ShortName(name), et);
					markerIdsMap.Add(XmlUtils.GetAttributeValue<int>(xmlMarker, "ID"), marker);
					loaded.Add(new KeyValuePair<XmlElement, Marker>(xmlMarker, marker));
				}
				catch (Exception e)
				{
					if (problems == null)
						throw;
					problems.Add(new MarkerDeserializationProblem(name, e));
				}
			}

			List<KeyValuePair<XmlElement, Marker>> failed = new List<KeyValuePair<XmlElement, Marker>>();
			for (int pass = 0; pass < 2; ++pass)
			{
				foreach (KeyValuePair<XmlElement, Marker> entry in loaded)
				{
					if (failed.Contains(entry))
						continue;
					try
					{
						if (pass == 0)
							entry.Value.Deserialize(entry.Key, markerIdsMap);
						else
							entry.Value.PostDeserialize(entry.Key, markerIdsMap);
					}
					catch (Exception e)
					{
						if (problems == null)
							throw;
						problems.Add(new MarkerDeserializationProblem(entry.Value.Name.Text, e));
						failed.Add(entry);
					}
				}
			}

			int count = 0;
			foreach (KeyValuePair<XmlElement, Marker> entry in loaded)
			{
				if (!failed.Contains(entry))
					collection.Add(entry.Value);
				if (progressReportDelegate != null)
					progressReportDelegate((float)++count / loaded.Count);
			}
		}
	}
}
