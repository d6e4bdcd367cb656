using System.Collections.Generic;

namespace MissionEditor
{
	/// <summary>
	/// Hands every message to each registered sink.
	/// </summary>
	public static class Logger
	{
		static readonly List<ILogSink> s_sinks = new List<ILogSink>();

		public static void AddSink(ILogSink sink)
		{
			lock (s_sinks)
				s_sinks.Add(sink);
		}

		public static void RemoveSink(ILogSink sink)
		{
			lock (s_sinks)
				s_sinks.Remove(sink);
		}

		public static void Log(LogType type, string message)
		{
			ILogSink[] sinks;
			// The sinks are copied under the lock and called outside it. A sink can then add or
			// remove sinks while logging, and a slow sink does not hold the lock.
			lock (s_sinks)
				sinks = s_sinks.ToArray();
			foreach (ILogSink sink in sinks)
				sink.Log(type, message);
		}
	}
}
