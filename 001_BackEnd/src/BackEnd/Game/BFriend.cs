using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using BackEnd;
using BackEnd.Util;

namespace BackEnd.Game
{
    /// <summary>
    /// Wraps the friend calls: the friend list, received and sent requests, and request, revoke,
    /// accept, reject and break.
    /// </summary>
    public class BFriend : Util.Singleton<BFriend>
    {
        public BFriend()
        {
            UUDp8Jj95DVyPrm9xNQs.PY3IrLj9E6cAmUfcYv6m.kob7plDdXAU();
        }

        /// <summary>
        /// 친구 목록을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="offset">limit를 설정하였을 때, 다음 페이지를 요청할 경우의 시작 위치</param>
        public BackendReturnObject GetFriendList(int limit, int offset)
        {
            // .Result blocks the caller; on a thread whose context the request needs, this can
            // deadlock, so the callback overloads should be used there.
            return this.GetFriendListTask(limit, offset).Result;
        }

        /// <summary>
        /// 친구 목록을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        public BackendReturnObject GetFriendList(int limit)
        {
            return this.GetFriendListTask(limit, 0).Result;
        }

        /// <summary>
        /// 친구 목록을 받아옴.
        /// </summary>
        public BackendReturnObject GetFriendList()
        {
            return this.GetFriendListTask(0, 0).Result;
        }

        /// <summary>
        /// A limit of zero or below sends no query at all, which the summary says asks for no count
        /// limit; there is no upper cap as there is for posts.
        /// </summary>
        private Task<BackendReturnObject> GetFriendListTask(int limit, int offset)
        {
            string uri = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.hkiQGYwE2E;
            // The limit decides the query: with limit 0, any offset is dropped.
            if (limit > 0)
            {
                uri = uri + "?limit=" + limit.ToString();
                // Offset is added only after a positive limit, since "&" needs the "?" that the
                // limit adds. For example, limit 20 and offset 40 gives "?limit=20&offset=40", and
                // limit 20 with offset 0 gives "?limit=20".
                if (offset > 0)
                {
                    uri = uri + "&offset=" + offset.ToString();
                }
            }
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(uri, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.x7n3eYtieu);
        }
        /// <summary>
        /// 친구 목록을 받아옴.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void GetFriendList(Backend.BackendCallback callback)
        {
            // After ConfigureAwait(false) the callback may run on a pool thread unless kYI2Sxfmi
            // dispatches it to the main thread.
            BackendReturnObject bro = await this.GetFriendListTask(0, 0).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 친구 목록을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="callback">콜백</param>
        public async void GetFriendList(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetFriendListTask(limit, 0).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 친구 목록을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="offset">limit를 설정하였을 때, 다음 페이지를 요청할 경우의 시작 위치</param>
        /// <param name="callback">콜백</param>
        public async void GetFriendList(int limit, int offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetFriendListTask(limit, offset).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 나에게 와있는 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="offset">limit를 설정하였을 때, 다음 페이지를 요청할 경우의 시작 위치</param>
        public BackendReturnObject GetReceivedRequestList(int limit, int offset)
        {
            return this.GetReceivedRequestListTask(limit, offset).Result;
        }

        /// <summary>
        /// 나에게 와있는 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        public BackendReturnObject GetReceivedRequestList(int limit)
        {
            return this.GetReceivedRequestListTask(limit, 0).Result;
        }

        /// <summary>
        /// 나에게 와있는 친구 신청을 받아옴.
        /// </summary>
        public BackendReturnObject GetReceivedRequestList()
        {
            return this.GetReceivedRequestListTask(0, 0).Result;
        }

        /// <summary>
        /// Same paging rule as the friend list: no query when limit is 0 or below, and offset is
        /// sent only together with a positive limit.
        /// </summary>
        private Task<BackendReturnObject> GetReceivedRequestListTask(int limit, int offset)
        {
            string uri = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.f3SQ34LOuT;
            if (limit > 0)
            {
                uri = uri + "?limit=" + limit.ToString();
                if (offset > 0)
                {
                    uri = uri + "&offset=" + offset.ToString();
                }
            }
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(uri, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.Svi304N2TU);
        }

        /// <summary>
        /// 나에게 와있는 친구 신청을 받아옴.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void GetReceivedRequestList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetReceivedRequestListTask(0, 0).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 나에게 와있는 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="callback">콜백</param>
        public async void GetReceivedRequestList(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetReceivedRequestListTask(limit, 0).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 나에게 와있는 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="offset">limit를 설정하였을 때, 다음 페이지를 요청할 경우의 시작 위치</param>
        /// <param name="callback">콜백</param>
        public async void GetReceivedRequestList(int limit, int offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetReceivedRequestListTask(limit, offset).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 내가 요청한 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="offset">limit를 설정하였을 때, 다음 페이지를 요청할 경우의 시작 위치</param>
        public BackendReturnObject GetSentRequestList(int limit, int offset)
        {
            return this.GetSentRequestListTask(limit, offset).Result;
        }

        /// <summary>
        /// 내가 요청한 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        public BackendReturnObject GetSentRequestList(int limit)
        {
            return this.GetSentRequestListTask(limit, 0).Result;
        }

        /// <summary>
        /// 내가 요청한 친구 신청을 받아옴.
        /// </summary>
        public BackendReturnObject GetSentRequestList()
        {
            return this.GetSentRequestListTask(0, 0).Result;
        }

        /// <summary>
        /// Same paging rule again for sent requests; keep the three list builders in step if the
        /// query format changes.
        /// </summary>
        private Task<BackendReturnObject> GetSentRequestListTask(int limit, int offset)
        {
            string uri = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.k6KQ1WCMQG;
            if (limit > 0)
            {
                uri = uri + "?limit=" + limit.ToString();
                if (offset > 0)
                {
                    uri = uri + "&offset=" + offset.ToString();
                }
            }
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(uri, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.YPm3XkrNZi);
        }
        /// <summary>
        /// 내가 요청한 친구 신청을 받아옴.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void GetSentRequestList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetSentRequestListTask(0, 0).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 내가 요청한 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="callback">콜백</param>
        public async void GetSentRequestList(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetSentRequestListTask(limit, 0).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 내가 요청한 친구 신청을 받아옴. limit 을 0으로 할 경우 개수 제한 없이 요청함.
        /// </summary>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="offset">limit를 설정하였을 때, 다음 페이지를 요청할 경우의 시작 위치</param>
        /// <param name="callback">콜백</param>
        public async void GetSentRequestList(int limit, int offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetSentRequestListTask(limit, offset).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 친구 요청.
        /// </summary>
        /// <param name="gamerInDate">친구요청을 보낼 상대 inDate</param>
        public BackendReturnObject RequestFriend(string gamerInDate)
        {
            return this.RequestFriendTask(gamerInDate).Result;
        }

        /// <summary>
        /// Sending and accepting a request put the target inDate in the POST body, while revoke,
        /// reject and break put it in the path.
        /// </summary>
        private Task<BackendReturnObject> RequestFriendTask(string gamerInDate)
        {
            Param param = new Param();
			param.Add("gamerInDate", gamerInDate);
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST<SortedList>(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.rKBQvggT65, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.nPA34XtxqA, param.GetValue());
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 친구 요청.
        /// </summary>
        /// <param name="gamerInDate">친구요청을 보낼 상대 inDate</param>
        /// <param name="callback">콜백</param>
        public async void RequestFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.RequestFriendTask(gamerInDate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 보낸 친구 요청을 취소 합니다.
        /// </summary>
        /// <param name="gamerInDate">요청한 친구 취소할 대상 inDate</param>
        public BackendReturnObject RevokeSentRequest(string gamerInDate)
        {
            return this.RevokeSentRequestTask(gamerInDate).Result;
        }

        private Task<BackendReturnObject> RevokeSentRequestTask(string gamerInDate)
        {
            // The target inDate is appended to the path without encoding; a null value leaves only
            // the prefix.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.bAKQp93Gc4 + gamerInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.ewBtujU60T(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.UIP3uxn49D);
        }
        /// <summary>
        /// 모바일 게임 유저를 대상으로 보낸 친구 요청을 취소 합니다.
        /// </summary>
        /// <param name="gamerInDate">요청한 친구 취소할 대상 inDate</param>
        /// <param name="callback">콜백</param>
        public async void RevokeSentRequest(string gamerInDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.RevokeSentRequestTask(gamerInDate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 받은 친구요청을 수락합니다.
        /// </summary>
        /// <param name="gamerInDate">요청을 받은 친구 수락할 대상 inDate</param>
        public BackendReturnObject AcceptFriend(string gamerInDate)
        {
            return this.AcceptFriendTask(gamerInDate).Result;
        }

        /// <summary>
        /// Accept and request share the body shape but use different paths and second arguments.
        /// </summary>
        private Task<BackendReturnObject> AcceptFriendTask(string gamerInDate)
        {
            Param param = new Param();
			param.Add("gamerInDate", gamerInDate);
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST<SortedList>(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.pEbQdyVSGn, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.tDm3kdhawS, param.GetValue());
        }
        /// <summary>
        /// 모바일 게임 유저를 대상으로 받은 친구요청을 수락합니다.
        /// </summary>
        /// <param name="gamerInDate">요청을 받은 친구 수락할 대상 inDate</param>
        /// <param name="callback">콜백</param>
        public async void AcceptFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.AcceptFriendTask(gamerInDate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 받은 친구요청을 거절 합니다.
        /// </summary>
        /// <param name="gamerInDate">요청을 받은 친구 거절할 대상 inDate</param>
        public BackendReturnObject RejectFriend(string gamerInDate)
        {
            return this.RejectFriendTask(gamerInDate).Result;
        }

        private Task<BackendReturnObject> RejectFriendTask(string gamerInDate)
        {
            // Rejecting a received request and revoking a sent one use different prefixes, so the
            // inDate refers to the other party in each case.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.YaeQQMcA1E + gamerInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.ewBtujU60T(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.q8U3DCt9sy);
        }
        /// <summary>
        /// 모바일 게임 유저를 대상으로 받은 친구요청을 거절 합니다.
        /// </summary>
        /// <param name="gamerInDate">요청을 받은 친구 거절할 대상 inDate</param>
        /// <param name="callback">콜백</param>
        public async void RejectFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.RejectFriendTask(gamerInDate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 친구 목록에서 삭제 합니다.
        /// </summary>
        /// <param name="gamerInDate">친구목록에서 삭제할 대상 inDate</param>
        public BackendReturnObject BreakFriend(string gamerInDate)
        {
            return this.BreakFriendTask(gamerInDate).Result;
        }

        private Task<BackendReturnObject> BreakFriendTask(string gamerInDate)
        {
            // Break ends an existing friendship; it is not the same as revoking or rejecting a
            // pending request.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.fOSQsfFwRb + gamerInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.ewBtujU60T(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.wha3U8StNt);
        }

        /// <summary>
        /// 모바일 게임 유저를 대상으로 친구 목록에서 삭제 합니다.
        /// </summary>
        /// <param name="gamerInDate">친구목록에서 삭제할 대상 inDate</param>
        /// <param name="callback">콜백</param>
        public async void BreakFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.BreakFriendTask(gamerInDate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }
    }
}
