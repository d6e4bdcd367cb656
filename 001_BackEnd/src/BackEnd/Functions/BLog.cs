using BackEnd.Utils;

namespace BackEnd.Functions
{
	/// <summary>
	/// BLog를 처리하는 클래스입니다.
	/// </summary>
	public sealed class BLog : Singleton<BLog>
	{
		#region Insert Log 

		/// <summary>
		/// <para>서버에 이벤트 로그 데이터(사용자 행동 또는 에러 로그 등) 를 저장하기위한 프로토콜을 호출하는 함수입니다.
		/// <br/>(Insert Protocol to Store Logs)</para>
		/// </summary>
		public BackendReturnObject InsertLogV2(string logType, Param param) => Backend.NewFunctions.GameLog.CreateLog(logType, param);

		/// <inheritdoc cref="InsertLogV2(string, Param)"/>
		public void InsertLogV2(string logType, Param param, Backend.BackendCallback callback)
			=> Backend.NewFunctions.GameLog.CreateLog(logType, param, afterCallback => { callback.Invoke(afterCallback); });

		/// <inheritdoc cref="InsertLogV2(string, Param)"/>
		/// <param name="expirationDays">직접 파일 보관기간을 설정합니다.</param>
		public BackendReturnObject InsertLogV2(string logType, Param param, int expirationDays)
			=> Backend.NewFunctions.GameLog.CreateLog(logType, param, expirationDays);

		/// <inheritdoc cref="InsertLogV2(string, Param, int)"/>
		public void InsertLogV2(string logType, Param param, int expirationDays, Backend.BackendCallback callback)
			=> Backend.NewFunctions.GameLog.CreateLog(logType, param, expirationDays,
				afterCallback => { callback.Invoke(afterCallback); });

		#endregion
	}
}
