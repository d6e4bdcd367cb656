namespace App.Transport
{
	#region Instance

	/// <summary>
	/// Static readonly fields are initialized in the order they are written, so MaxMessageSize and
	/// BufferSize must stay above the fields built from them. If either moved below, the derived
	/// field would read 0. With the current values, MessageLength is 16384 * 2 = 32768 and
	/// WorkingSpareSpace is 10240 * 3 = 30720.
	/// </summary>
	internal class TransportLimits
	{
		#region Fields

		/// <summary>
		/// 웹 소켓 메시지 영역 사이즈
		/// </summary>
		public static readonly ushort MessageAreaSize = 6;

		/// <summary>
		/// 웹 소켓 버전
		/// </summary>
		public static readonly ushort WebSocketVersion = 0;

		/// <summary>
		/// 웹 소켓 메시지 헤더 사이즈
		/// </summary>
		public static readonly ushort MessageHeaderSize = 6;

		/// <summary>
		/// 웹 소켓 메시지 암호화 형식
		/// </summary>
		public static readonly ushort MessageEncryptionType = 0;

		/// <summary>
		/// 허용되는 메시지 사이즈
		/// </summary>
		public static readonly int MaxMessageSize = 16384;

		/// <summary>
		/// 허용되는 메시지 queue의 사이즈
		/// </summary>
		public static readonly int MaxMessageQueueSize = 16384;

		/// <summary>
		/// Ping 전송 주기
		/// </summary>
		public static readonly long PingInterval = 3000L;

		/// <summary>
		/// Pong 미전송한 시간
		/// </summary>
		public static readonly long PongTimeout = 95000L;

		/// <summary>
		/// 헤더 Subject 사이즈
		/// </summary>
		public static readonly int HeaderSubjectSize = 2;

		/// <summary>
		/// Ping pong 시간 차이
		/// </summary>
		public static readonly int PingPongTimeDifference = 175000;

		/// <summary>
		/// 호스트 HostType 길이
		/// </summary>
		public static readonly int HostTypeLength = 1;

		/// <summary>
		/// 메시지 길이
		/// </summary>
		public static readonly int MessageLength = TransportLimits.MaxMessageSize * 2;

		/// <summary>
		/// 스레드 핸들 제거 주기
		/// </summary>
		public static readonly int ThreadHandleCleanupInterval = 4;

		/// <summary>
		/// 메시지 대기열 대기시간
		/// </summary>
		public static readonly int MessageQueueWaitTime = 256;

		/// <summary>
		/// 전송 메세지 대기열 대기시간
		/// </summary>
		public static readonly int SendQueueWaitTime = 512;

		/// <summary>
		/// 대기열 대기시간에 대한 스레드 슬립 시간
		/// </summary>
		public static readonly int QueueWaitSleepTime = 512;

		/// <summary>
		/// 스레드 대기시간
		/// </summary>
		public static readonly int ThreadWaitTime = 1024;

		/// <summary>
		/// 버퍼 사이즈
		/// </summary>
		public static readonly int BufferSize = 10240;

		/// <summary>
		/// 내부 스레드가 작업을 하기 위해 필요한 여유공간
		/// </summary>
		public static readonly int WorkingSpareSpace = TransportLimits.BufferSize * 3;

		/// <summary>
		/// 고립 시간
		/// </summary>
		public static readonly long IsolationTime = 1000L;


		#endregion Fields
	}

	#endregion Instance
}
