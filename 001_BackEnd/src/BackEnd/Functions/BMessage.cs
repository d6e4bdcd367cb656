using BackEnd;
using static BackEnd.Backend.NewFunctions;
using BackEnd.Utils;

namespace BackEnd.Functions
{
    /// <summary>
    /// <para>Backend의 다이렉트 메시지 서비스를 처리하는 클래스</para>
    /// <para>Backend 서버와 통신하여 다이렉트 메시지를 보내거나 받습니다.</para>
    /// </summary>
    public class BMessage : Singleton<BMessage>
	{
		/// <summary>
		/// <para>내게 보낸 다이렉트 메시지들의 목록을 얻어옵니다.</para>
		/// </summary>
		public BackendReturnObject GetReceivedMessageList()
		{
			// Blocks the calling thread until the server answers; on Unity's main thread that
			// stalls the frame, so prefer the callback overload there.
			return DirectMessage.GetReceivedMessageList();
		}

        /// <summary>
        /// <para>내게 보낸 다이렉트 메시지들의 목록을 얻어옵니다.</para>
		/// <para>Asynchronous Request</para>
        /// </summary>
        public void GetReceivedMessageList(Backend.BackendCallback callback)
        {
            // The lambda forwards the result unchanged, so the caller's callback receives exactly
            // what DirectMessage reports; nothing is inspected or retried here.
            DirectMessage.GetReceivedMessageList((afterCallback) =>{
                callback(afterCallback);
            });
        }

		/// <summary>
		/// <para>내가 보낸 다이렉트 메시지들의 목록을 얻어옵니다.</para>
		/// </summary>
		public BackendReturnObject GetSentMessageList()
		{
            return DirectMessage.GetSentMessageList();
		}
	
		
        /// <summary>
        /// <para>내가 보낸 다이렉트 메시지들의 목록을 얻어옵니다.</para>
		/// <para>Asynchronous Request</para> 
        /// </summary>
        public void GetSentMessageList(Backend.BackendCallback callback)
        {
			DirectMessage.GetSentMessageList((afterCallback) =>{
                callback(afterCallback);
            });
        }
	
		/// <summary>
		/// <para>내게 보낸 다이렉트 메시지 한개를 불러옵니다.</para>
		/// </summary>
		public BackendReturnObject GetReceivedMessage(string indate)
		{
            // The indate identifies one received message; the same value is what
            // DeleteReceivedMessage expects, not the sender's indate.
            return DirectMessage.GetReceivedMessage(indate);
        }
		/// <summary>
		/// <para>내게 보낸 다이렉트 메시지 한개를 불러옵니다.</para>
		/// <para>Asynchronous Request</para> 
		/// </summary>
		/// <param name="indate">내게 보낸 다이렉트 메시지의 Indate</param>
		public void GetReceivedMessage(string indate, Backend.BackendCallback callback)
        {
            DirectMessage.GetReceivedMessage(indate, (afterCallback) =>{
                callback(afterCallback);
            });
        }
	
		/// <summary>
		/// <para>내가 보낸 다이렉트 메시지 한개를 불러옵니다.</para>
		/// </summary>
		public BackendReturnObject GetSentMessage(string indate)
		{
            // Sent and received messages are looked up separately, so an indate from the received
            // list is not valid here.
            return DirectMessage.GetSentMessage(indate);
		}
		
        /// <summary>
		/// <para>내가 보낸 다이렉트 메시지 한개를 불러옵니다.</para>
		/// <para>Asynchronous Request</para> 
        /// </summary>
		/// <param name="indate">내가 보낸 다이렉트 메시지의 Indate</param>
        public void GetSentMessage(string indate, Backend.BackendCallback callback)
        {
			DirectMessage.GetSentMessage(indate, (afterCallback) =>{
                callback(afterCallback);
            });
        }
		/// <summary>
		/// <para>다이렉트 메시지를 보냅니다.</para>
		/// </summary>
		public BackendReturnObject SendMessage(string receiverIndate, string contents)
		{
            // receiverIndate names the target user, not a message; passing a message indate sends
            // to no intended user.
            return DirectMessage.SendMessage(receiverIndate, contents);
		}
	
		/// <summary>
		/// <para>다이렉트 메시지를 보냅니다.</para>
		/// <para>Asynchronous Request</para>
		/// </summary>
		/// <param name="receiverIndate">메시지를 보낼 유저의 Indate</param>
		/// <param name="contents">메시지 내용</param>
		public void SendMessage(string receiverIndate, string contents, Backend.BackendCallback callback)
        {
            DirectMessage.SendMessage(receiverIndate, contents, (afterCallback) =>{
                callback(afterCallback);
            });
        }

		/// <summary>
		/// <para>내게 온 다이렉트 메시지를 삭제합니다.</para>
		/// </summary>
		public BackendReturnObject DeleteReceivedMessage(string messageIndate)
        {
            // Deletes only from the caller's received box; the sender's copy is removed through
            // DeleteSentMessage on their side.
            return DirectMessage.DeleteReceivedMessage(messageIndate);
        }
	
        /// <summary>
        /// <para>다이렉트 메시지를 삭제합니다.(비동기 처리)</para>
		/// <para>내게 온 다이렉트 메시지를 삭제합니다.</para>
		/// <para>Asynchronous Request</para>
        /// </summary>
        /// <param name="messageIndate">삭제할 메시지의 indate</param>
        /// <param name="callback">비동기 콜백</param>
        public void DeleteReceivedMessage(string messageIndate, Backend.BackendCallback callback)
        {
            DirectMessage.DeleteReceivedMessage(messageIndate, (afterCallback) =>{
                callback(afterCallback);
            });
        }


		/// <summary>
		/// <para>내가 보낸 다이렉트 메시지를 삭제합니다.</para>
		/// </summary>
		public BackendReturnObject DeleteSentMessage(string messageIndate)
		{
            // Counterpart of DeleteReceivedMessage for the sent box; each side deletes its own
            // copy independently.
            return DirectMessage.DeleteSentMessage(messageIndate);
		}
	
        /// <summary>
        /// <para>다이렉트 메시지를 삭제합니다.(비동기 처리)</para>
		/// <para>내가 보낸 다이렉트 메시지를 삭제합니다.</para>
		/// <para>Asynchronous Request</para>
        /// </summary>
        public void DeleteSentMessage(string messageIndate, Backend.BackendCallback callback)
        {
			DirectMessage.DeleteSentMessage(messageIndate, (afterCallback) =>{
                callback(afterCallback);
            });
        }
	}
}
