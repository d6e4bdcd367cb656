/*
 * Eight named objective types: disabled, three primary, three secondary, one bonus.
 */
namespace MissionEditor
{
	public enum ObjectiveType
	{
		Disabled,
		Primary1,
		Primary2,
		Primary3,
		Secondary1,
		Secondary2,
		Secondary3,
		Bonus
	}
}
