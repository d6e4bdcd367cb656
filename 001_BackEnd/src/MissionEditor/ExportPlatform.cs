/*
 * Flags enum with one bit per platform, so Win|PS3 equals 5.
 */
using System;

namespace MissionEditor
{
	[Flags]
	public enum ExportPlatform
	{
		Win = 0x1,
		Xbox360 = 0x2,
		PS3 = 0x4
	}
}
