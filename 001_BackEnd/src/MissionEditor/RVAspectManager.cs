/*
 * Keeps a list of every marker's RV point properties and follows their NextPoint links to find a
 * point's predecessor, every point on its path, and the path's name. The add and remove callbacks
 * keep the list matching the markers and throw InternalError if it falls out of step. Adding or
 * removing a marker generates commands that clear NextPoint links. These commands stop points from
 * sharing a successor, stop an added link from closing a loop, and leave no point linking to a
 * removed one.
 */
using System.Collections.Generic;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public class RVAspectManager : MarkerAspectManager
	{
		readonly List<RVPointProperties> m_rvPoints;
		
		public class PathInformation
		{
			public ShortName group;
			public int order;
		}

		public RVAspectManager(MarkerManager markerManager) : base(markerManager)
		{
			m_rvPoints = new List<RVPointProperties>();
		}

		public override void OnMarkerAdded(Marker marker)
		{
			RVPointProperties rvPointProperties = marker.GetProperties<RVPointProperties>();
			if (rvPointProperties != null)
			{
				if (m_rvPoints.Contains(rvPointProperties))
				{
					throw new InternalError("RVPoints cache corrupt when adding.");
				}
				m_rvPoints.Add(rvPointProperties);
			}
		}

		public override void OnMarkerRemoved(Marker marker)
		{
			RVPointProperties rvPointProperties = marker.GetProperties<RVPointProperties>();
			if (rvPointProperties != null)
			{
				if (!m_rvPoints.Remove(rvPointProperties))
				{
					throw new InternalError("RVPoints cache corrupt when removing.");
				}
			}
		}

		public override void OnMarkerPropertyChanging(Marker marker, BaseProperties properties, string propertyName, ref object newValue)
		{
		}

		public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
		{
		}

		public override IEnumerable<CommandsSystem.Command> GenerateCommandsOnAddMarker(Marker marker)
		{
			List<CommandsSystem.Command> commands = new List<CommandsSystem.Command>();
			RVPointProperties rvPointProperties = marker.GetProperties<RVPointProperties>();
			if (rvPointProperties != null)
			{
				RVPointProperties nextPoint = rvPointProperties.NextPoint;
				if (nextPoint != null && MarkerManager.Markers.Contains(nextPoint.GetMarker()))
				{
					// Another point that already leads to nextPoint loses that link, since the new
					// point takes it over.
					RVPointProperties previousPoint = GetPreviousPoint(nextPoint);
					if (previousPoint != null)
					{
						commands.Add(new CommandChangeMarkerProperty(Mission, previousPoint, "NextPoint", null));
					}
					// If the new point already lies on nextPoint's path, linking to nextPoint
					// would close a loop, so nextPoint's own link is cleared instead.
					if (GetAllPointsInPath(nextPoint).Contains(rvPointProperties))
					{
						commands.Add(new CommandChangeMarkerProperty(Mission, nextPoint, "NextPoint", null));
					}
				}
			}
			return commands;
		}
		
		public override IEnumerable<CommandsSystem.Command> GenerateCommandsOnRemoveMarker(Marker marker)
		{
			List<CommandsSystem.Command> commands = new List<CommandsSystem.Command>();
			RVPointProperties rvPointProperties = marker.GetProperties<RVPointProperties>();
			if (rvPointProperties != null)
			{
				// The removed point's predecessor is unlinked so that it does not keep pointing at
				// a marker that is gone.
				RVPointProperties previousPoint = GetPreviousPoint(rvPointProperties);
				if (previousPoint != null)
				{
					commands.Add(new CommandChangeMarkerProperty(Mission, previousPoint, "NextPoint", null));
				}
			}
			return commands;
		}

		public string GetPathName(RVPointProperties rvPointProperties)
		{
			// The path name is the entity name of the path's first point.
			return GetAllPointsInPath(rvPointProperties)[0].GetMarker().GetProperties<EntityProperties>().Name.Text;
		}

		/// <summary>
		/// A linear scan over all points. The first point whose NextPoint is the argument is
		/// returned, or null if there is none.
		/// </summary>
		public RVPointProperties GetPreviousPoint(RVPointProperties rvPointProperties)
		{
			foreach (RVPointProperties rvPoint in m_rvPoints)
			{
				if (rvPoint.NextPoint == rvPointProperties)
				{
					return rvPoint;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks back through predecessors, inserting each one at the front, then walks forward
		/// along NextPoint until the end or a point already listed. For A→B→C called with B, the
		/// back walk gives [A, B] and the forward walk adds C, giving [A, B, C].
		/// </summary>
		public List<RVPointProperties> GetAllPointsInPath(RVPointProperties rvPointProperties)
		{
			List<RVPointProperties> path = new List<RVPointProperties>();
			RVPointProperties temp = rvPointProperties;
			if (rvPointProperties != null)
			{
				do
				{
					path.Insert(0, temp);
					temp = GetPreviousPoint(temp);
				} while (temp != null);
			}
			RVPointProperties nextPoint = rvPointProperties.NextPoint;
			if (nextPoint != null)
			{
				do
				{
					path.Add(nextPoint);
					nextPoint = nextPoint.NextPoint;
				} while (nextPoint != null && !path.Contains(nextPoint));
			}
			return path;
		}

		/// <summary>
		/// Collects points in both directions into path, adding only points not already in it.
		/// Predecessors are handled by recursion and successors by the loop.
		/// </summary>
		private void Traverse(RVPointProperties rvPointProperties, List<RVPointProperties> path)
		{
			while (true)
			{
				RVPointProperties previousPoint = GetPreviousPoint(rvPointProperties);
				if (previousPoint != null && !path.Contains(previousPoint))
				{
					path.Insert(0, previousPoint);
					Traverse(previousPoint, path);
				}
				RVPointProperties nextPoint = rvPointProperties.NextPoint;
				if (nextPoint != null && !path.Contains(nextPoint))
				{
					path.Add(nextPoint);
					rvPointProperties = nextPoint;
					continue;
				}
				break;
			}
		}
	}
}
