/*
 * Covers the message operations: listing received and sent messages, reading or deleting one
 * message by its inDate, and sending a message to a user. Each operation has a private ...Task
 * method that builds the path (and, for sending, a Param body) and issues the request through the
 * shared instance from Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance. The
 * blocking overload of each operation reads that task's Result. The callback overload awaits the
 * same task and hands the BackendReturnObject to Backend.kYI2Sxfmi. The class has no fields of its
 * own, so calls can come in any order.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using BackEnd;
using BackEnd.Util;

namespace BackEnd.Game
{
    public class BMessage : Util.Singleton<BMessage>
    {
        /// <summary>
        /// Each construction runs UUDp8Jj95DVyPrm9xNQs.PY3IrLj9E6cAmUfcYv6m.kob7plDdXAU() before
        /// any request method can be used; BFriend and BUpgradePost construct themselves the same
        /// way.
        /// </summary>
        public BMessage()
        {
            UUDp8Jj95DVyPrm9xNQs.PY3IrLj9E6cAmUfcYv6m.kob7plDdXAU();
        }

        /// <summary>
        /// 받은 쪽지 리스트를 조회합니다.
        /// </summary>
        public BackendReturnObject GetReceivedMessageList()
        {
            // Task.Result blocks the calling thread until the request task finishes, and an
            // exception thrown by the task comes out here wrapped in an AggregateException.
            return this.GetReceivedMessageListTask().Result;
        }

        private Task<BackendReturnObject> GetReceivedMessageListTask()
        {
            // The list requests take no limit or offset, unlike the friend lists, so the stored
            // path is used exactly as is.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.BfTQmVHuFi;
			// The second argument is a separate dixyZlG8niAOqk07vdk field for each operation in
			// this class (El73EPqPkU here, X3e3bhokLJ for sent messages), even where the path
			// building looks alike.
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.El73EPqPkU);
        }

        /// <summary>
        /// 받은 쪽지 리스트를 조회합니다.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void GetReceivedMessageList(Backend.BackendCallback callback)
        {
            // With ConfigureAwait(false), the continuation, and so the callback hand-off below,
            // can run on whichever thread completes the request instead of the caller's context.
            BackendReturnObject bro = await this.GetReceivedMessageListTask().ConfigureAwait(false);
            // The result is forwarded without being inspected, so success and failure are both
            // left to kYI2Sxfmi and the callback.
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 보낸 쪽지 리스트를 조회합니다.
        /// </summary>
        public BackendReturnObject GetSentMessageList()
        {
            return this.GetSentMessageListTask().Result;
        }

        private Task<BackendReturnObject> GetSentMessageListTask()
        {
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.AZRQKg6Dc9;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.X3e3bhokLJ);
        }
        /// <summary>
        /// 보낸 쪽지 리스트를 조회합니다.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void GetSentMessageList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetSentMessageListTask().ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 받은 쪽지 하나를 조회합니다.
        /// </summary>
        /// <param name="indate">InDate값</param>
        public BackendReturnObject GetReceivedMessage(string indate)
        {
            return this.GetReceivedMessageTask(indate).Result;
        }

        private Task<BackendReturnObject> GetReceivedMessageTask(string messageInDate)
        {
            // The path is the stored prefix followed directly by the caller's inDate. Nothing is
            // inserted between them or checked here, and a null inDate yields just the prefix
            // because string concatenation treats null as empty.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.DTLQLxV4RR + messageInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.cj035GMRvh);
        }

        /// <summary>
        /// 받은 쪽지 하나를 조회합니다.
        /// </summary>
        /// <param name="indate">InDate값</param>
        /// <param name="callback">콜백</param>
        public async void GetReceivedMessage(string indate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetReceivedMessageTask(indate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 보낸 쪽지 하나를 조회합니다.
        /// </summary>
        /// <param name="indate">InDate값</param>
        public BackendReturnObject GetSentMessage(string indate)
        {
            return this.GetSentMessageTask(indate).Result;
        }

        private Task<BackendReturnObject> GetSentMessageTask(string messageInDate)
        {
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.F6AQy0w9IG + messageInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.Nu43w8LRKy);
        }

        /// <summary>
        /// This is the callback form of GetSentMessage: it awaits the same task as the blocking
        /// overload and forwards that task's result.
        /// </summary>
        public async void GetSentMessage(string indate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetSentMessageTask(indate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// inDate에 해당하는 유저에게 쪽지를 보냅니다.
        /// </summary>
        /// <param name="receiverIndate">쪽지를 보낼 사용자의 inDate</param>
        /// <param name="contents">보낼 쪽지 내용</param>
        public BackendReturnObject SendMessage(string receiverIndate, string contents)
        {
            return this.SendMessageTask(receiverIndate, contents).Result;
        }

        private Task<BackendReturnObject> SendMessageTask(string receiverInDate, string content)
        {
			string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.mDUQl63HxA;
			Param param = new Param();
			// Both keys go into the body unconditionally, so an empty or null content is sent as
			// given. SendUserPostTask, by contrast, leaves out an empty content.
			param.Add("receiverInDate", receiverInDate);
			param.Add("content", content);
			// param.GetValue() supplies the request body, and POST is called with SortedList as
			// its type argument, as in the other POST calls in these classes.
			return (BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST<SortedList>(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.tGt3gkqTSX, param.GetValue()));
        }

        /// <summary>
        /// inDate에 해당하는 유저에게 쪽지를 보냅니다.
        /// </summary>
        /// <param name="receiverIndate">쪽지를 보낼 사용자의 inDate</param>
        /// <param name="contents">보낼 쪽지 내용</param>
        /// <param name="callback">콜백</param>
        public async void SendMessage(string receiverIndate, string contents, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await SendMessageTask(receiverIndate, contents).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 받은 쪽지 중 messageIndate에 해당하는 쪽지를 삭제합니다.
        /// </summary>
        /// <param name="messageIndate">messageIndate</param>
        public BackendReturnObject DeleteReceivedMessage(string messageIndate)
        {
            return this.DeleteReceivedMessageTask(messageIndate).Result;
        }

        private Task<BackendReturnObject> DeleteReceivedMessageTask(string messageInDate)
        {
            // Deleting sends no body: the target message's inDate travels only in the path, and
            // the request goes through ewBtujU60T rather than GET or POST.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.S6NQHSDTVD + messageInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.ewBtujU60T(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.aJw3O4m4WX);
        }
        /// <summary>
        /// 받은 쪽지 중 messageIndate에 해당하는 쪽지를 삭제합니다.
        /// </summary>
        /// <param name="messageIndate">messageIndate</param>
        /// <param name="callback">콜백</param>
        public async void DeleteReceivedMessage(string messageIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.DeleteReceivedMessageTask(messageIndate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 보낸 쪽지 중 messageIndate에 해당하는 쪽지를 삭제합니다.
        /// </summary>
        /// <param name="messageIndate">messageIndate</param>
        public BackendReturnObject DeleteSentMessage(string messageIndate)
        {
            return this.DeleteSentMessageTask(messageIndate).Result;
        }

        private Task<BackendReturnObject> DeleteSentMessageTask(string messageInDate)
        {
            // This works like deleting a received message, but it uses a different prefix and
            // identifier field, so deleting a sent message never touches the received list's path.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.CFYQRgYuGW + messageInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.ewBtujU60T(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.oDu3fZEGYt);
        }
        /// <summary>
        /// 보낸 쪽지 중 messageIndate에 해당하는 쪽지를 삭제합니다.
        /// </summary>
        /// <param name="messageIndate">messageIndate</param>
        /// <param name="callback">콜백</param>
        public async void DeleteSentMessage(string messageIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.DeleteSentMessageTask(messageIndate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }
    }
}
