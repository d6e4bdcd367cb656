/*
 * Delegate type for callbacks that receive a single float progress value.
 */
namespace MissionEditor
{
	public delegate void ProgressReport(float progress);
}
