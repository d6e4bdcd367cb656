/*
 * Two named values, SeaLevel and GroundLevel, for an altitude reference.
 */
namespace MissionEditor
{
	public enum AltitudeMode
	{
		SeaLevel,
		GroundLevel
	}
}
