/*
 * Builds, on first read, a list of 2D checkpoint positions from the "checkpoint" entity template's
 * parameters and keeps it for every later read. Callers get a read-only view of that list.
 */
using System.Collections.Generic;
using System.Drawing;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public class CheckpointsAspectManager : MarkerAspectManager
	{
		List<PointF> m_spawnPoints;

		public CheckpointsAspectManager(MarkerManager markerManager) : base(markerManager)
		{
		}
		
		public IList<PointF> SpawnPoints
		{
			get
			{
				// The list is built only once. A missing template leaves it empty, and that empty
				// list stays cached.
				if (m_spawnPoints == null)
				{
					m_spawnPoints = new List<PointF>();

					EntityTemplate entityTemplate = Mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName("checkpoint"));
					if (entityTemplate != null)
					{
						// Reads Point1, Point2 and so on, up to Point99, and stops at the first
						// missing one. A gap therefore ends the list, and values that are not
						// Float3 are skipped.
						for (int i = 1; i <= 99; ++i)
						{
							string evenName = string.Format("Point{0}", i);
							Parameter parameter = Mission.DatabaseManager.GetParameter(entityTemplate, new ShortName("Checkpoint"), new ShortName(evenName), new ShortName(""), new ShortName("Points"));
							if (parameter == null)
							{
								break;
							}
							Float3 point = parameter.Value as Float3;
							if (point != null)
							{
								// X and Z become the 2D point's axes, and Y is dropped.
								PointF spawnPoint = new PointF(point.X, point.Z);
								m_spawnPoints.Add(spawnPoint);
							}
						}
					}
				}
				return m_spawnPoints.AsReadOnly();
			}
		}
	}
}
