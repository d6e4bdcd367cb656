/*
 * Two named values for which difficulties a checkpoint applies to.
 */
namespace MissionEditor
{
	public enum CheckpointDifficulty
	{
		AssistedOnly,
		AssistedAndNormal
	}
}
