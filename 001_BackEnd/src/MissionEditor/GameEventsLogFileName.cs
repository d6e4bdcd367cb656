using System;
using System.Globalization;
using System.IO;

namespace MissionEditor
{
	public partial class GameEventsManager
	{
		/// <summary>
		/// Splits a game event log file name of the form "mission_yyyyMMdd_HHmmss.txt" into the
		/// mission name and the time of the run. False for any other name.
		/// </summary>
		private static bool DecomposeFilename(string filename, out string missionName, out DateTime time)
		{
			missionName = null;
			time = DateTime.MinValue;
			string name = Path.GetFileNameWithoutExtension(filename);
			int timeSeparator = name.LastIndexOf('_');
			int dateSeparator = timeSeparator > 0 ? name.LastIndexOf('_', timeSeparator - 1) : -1;
			if (dateSeparator <= 0)
				return false;
			if (!DateTime.TryParseExact(name.Substring(dateSeparator + 1), "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				return false;
			missionName = name.Substring(0, dateSeparator);
			return true;
		}
	}
}
