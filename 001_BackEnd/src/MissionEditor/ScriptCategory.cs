/*
 * Four named values for the category a script belongs to.
 */
namespace MissionEditor
{
	public enum ScriptCategory
	{
		Mission,
		Secondary,
		Library,
		Editor
	}
}
