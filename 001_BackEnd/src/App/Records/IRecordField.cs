namespace App.Records
{
	#region Interfaces

	/// <summary>
	/// The compress-10 prefix has only a getter here, so this interface cannot change it, while
	/// both value kinds can be read and set.
	/// </summary>
	internal interface IRecordField : Bb1jmJ1aNhLixs6StbG.IValueHolder
	{
		#region Methods

		/// <summary>
		/// compress-10 lv영역 string값 반환
		/// </summary>
		/// <returns>compress-10 lv영역 string값</returns>
		string GetCompress10Value();

		/// <summary>
		/// compress-10 접두사 반환
		/// </summary>
		/// <returns>compress-10 접두사</returns>
		string GetCompress10Prefix();

		/// <summary>
		/// compress-10 lv영역 string값 설정
		/// </summary>
		/// <param name="value">compress-10 lv영역 string값</param>
		void SetCompress10Value(string value);

		/// <summary>
		/// compress-62 lv영역 string값 반환
		/// </summary>
		/// <returns>compress-62 lv영역 string값</returns>
		string GetCompress62Value();

		/// <summary>
		/// compress-62 lv영역 string값 설정
		/// </summary>
		/// <param name="value">compress-62 lv영역 string값</param>
		void SetCompress62Value(string value);

		#endregion Methods
	}

	#endregion Interfaces
}
