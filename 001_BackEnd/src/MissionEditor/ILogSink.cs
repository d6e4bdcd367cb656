/*
 * Interface that receives log messages, each tagged with a LogType severity.
 */
namespace MissionEditor
{
	public interface ILogSink
	{	void Log(LogType type, string message);
	}

	public enum LogType
	{	Debug,
		Information,
		Warning,
		Error
	}
}
