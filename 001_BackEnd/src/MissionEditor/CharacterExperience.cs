/*
 * Four ascending named values for a character's experience, Green through Elite.
 */
namespace MissionEditor
{
	public enum CharacterExperience
	{
		Green,
		Regular,
		Veteran,
		Elite
	}
}
