namespace MissionEditor
{
	/// <summary>
	/// The database data type ids (DataTypeID) that the exporter writes or skips.
	/// </summary>
	public enum DataTypeExportNames
	{
		Int = 1,
		String = 2,
		Boolean = 4,
		Float = 5,
		Quaternion = 6,
		Shortname = 7,
		Vector = 8,
		EntityRef = 10,
		EntityRef_Refresh = 11
	}

	/// <summary>
	/// The mission's setups, as the numbers VariantExportData.variant holds.
	/// </summary>
	public static class MissionVariant
	{
		public const int Default = 0;
		public const int Alt1 = 1;
		public const int Alt2 = 2;
	}

	/// <summary>
	/// Values of MissionProperties.MultiplayerModes, a mask of the multiplayer modes a mission offers.
	/// </summary>
	public static class MultiplayerModes
	{
		public const int NotRequired = 0;
	}
}
