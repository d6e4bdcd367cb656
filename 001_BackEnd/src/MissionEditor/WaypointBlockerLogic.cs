/*
 * Two named values, And and Or, for combining waypoint blockers.
 */
namespace MissionEditor
{
	public enum WaypointBlockerLogic
	{
		And,
		Or
	}
}
