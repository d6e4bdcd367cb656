namespace App.Json
{
	#region Enums

	/// <summary>
	/// Defines the type of a JSON token.
	/// </summary>
	[BackEnd.GalvovelNewtonsoft.Json.Shims.Preserve]
	internal enum JsonTokenType
	{
		/// <summary>
		/// No token type has been set.
		/// </summary>
		None = 0,

		/// <summary>
		/// A JSON object.
		/// </summary>
		Object = 1,

		/// <summary>
		/// A JSON array.
		/// </summary>
		Array = 2,

		/// <summary>
		/// A JSON constructor.
		/// </summary>
		Constructor = 3
	}

	#endregion
}
