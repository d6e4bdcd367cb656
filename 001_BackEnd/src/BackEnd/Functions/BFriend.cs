using BackEnd.Utils;

namespace BackEnd.Functions
{
    /// <summary>
    /// Friend 관련 기능을 제공하는 클래스입니다.
    /// </summary>
    public class BFriend : Singleton<BFriend>
    {
        #region Get FriendList

        /// <summary>
        /// <para>The basic friend list protocol returning callback is a function that returns the friend list provided by galriRex server.<br/></para>
        /// </summary>
        public BackendReturnObject GetFriendList(int limit, int offset)
        {
            // The offset is a start index. For example, limit 10 and offset 20 ask for entries 20
            // to 29, which is the third page of ten.
            return Backend.NewFunctions.Friend.GetFriendList(limit, offset);
        }

        /// <summary>
        /// 친구 제한수를 지정해서 요청
        /// </summary>
        public BackendReturnObject GetFriendList(int limit)
        {
            // An offset of 0 always starts from the first entry, so repeated calls return the same
            // first page.
            return Backend.NewFunctions.Friend.GetFriendList(limit, 0);
        }

        /// <summary>
        /// 기본값으로 요청
        /// </summary>
        public BackendReturnObject GetFriendList()
        {
            // The default page of 10 is fixed here. The parameterless received and sent list
            // methods instead defer to the library default, so the three lists can return
            // different page sizes.
            return Backend.NewFunctions.Friend.GetFriendList(10, 0);
        }

        /// <summary>
        /// 기본값으로 콜백 요청
        /// </summary>
        public void GetFriendList(Backend.BackendCallback callback)
        {
            // The callback is captured and invoked only when the result arrives, so a null
            // callback throws NullReferenceException at that point rather than here. Unlike the
            // synchronous overload above, this one passes no limit and relies on the library's own
            // default, which need not be 10.
            Backend.NewFunctions.Friend.GetFriendList(afterCallback => callback.Invoke(afterCallback));
        }

        /// <summary>
        /// 친구 제한수를 지정해서 콜백 요청
        /// </summary>
        public void GetFriendList(int limit, Backend.BackendCallback callback)
        {
            // Only the limit is forwarded. The start position is left to the library rather than
            // set to 0 here.
            Backend.NewFunctions.Friend.GetFriendList(limit, afterCallback => callback.Invoke(afterCallback));
        }

        /// <summary>
        /// 친구 제한수와 시작인덱스를 지정해서 콜백 요청
        /// </summary>
        public void GetFriendList(int limit, int offset, Backend.BackendCallback callback)
        {
            // The lambda only forwards the result, so the callback receives exactly what the
            // library returns, including error results.
            Backend.NewFunctions.Friend.GetFriendList(limit, offset, afterCallback => callback.Invoke(afterCallback));
        }
        #endregion

        #region GetRequestedList

        /// <summary>
        /// <para>The receive request list protocol returning callback is a function that returns a list of users who have sent a friend requests.<br/></para>
        /// </summary>
        public BackendReturnObject GetReceivedRequestList(int limit, int offset)
        {
            return Backend.NewFunctions.Friend.GetUnresolvedFriendRequestList(limit, offset);
        }

        /// <summary>
        /// 친구 제한수를 지정해서 요청
        /// </summary>
        public BackendReturnObject GetReceivedRequestList(int limit)
        {
            // Received requests are the unresolved ones. Once a request is accepted or rejected,
            // it drops out of this list.
            return Backend.NewFunctions.Friend.GetUnresolvedFriendRequestList(limit, 0);
        }

        /// <summary>
        /// 기본값으로 요청
        /// </summary>
        public BackendReturnObject GetReceivedRequestList()
        {
            // No arguments are forwarded, so both the page size and the start come from the
            // library's defaults.
            return Backend.NewFunctions.Friend.GetUnresolvedFriendRequestList();
        }

        /// <summary>
        /// 기본값으로 콜백 요청
        /// </summary>
        public void GetReceivedRequestList(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.GetUnresolvedFriendRequestList(afterCallback => callback.Invoke(afterCallback));
        }

        /// <summary>
        /// 친구 제한수를 지정해서 콜백 요청
        /// </summary>
        public void GetReceivedRequestList(int limit, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.GetUnresolvedFriendRequestList(limit, afterCallback => callback.Invoke(afterCallback));
        }

        /// <summary>
        /// 친구 제한수와 시작인덱스를 지정해서 콜백 요청
        /// </summary>
        public void GetReceivedRequestList(int limit, int offset, Backend.BackendCallback callback)
        {
            // As with the friend list, the offset is a start index, and limit 10 with offset 10
            // gives the second page.
            Backend.NewFunctions.Friend.GetUnresolvedFriendRequestList(limit, offset, afterCallback => callback.Invoke(afterCallback));
        }

        #endregion

        #region GetSentRequestList

        /// <summary>
        /// <para>The sent request list protocol returning callback is a function that returns a list of sent friend requests.<br/></para>
        /// </summary>
        public BackendReturnObject GetSentRequestList(int limit, int offset)
        {
            return Backend.NewFunctions.Friend.GetSentFriendRequestList(limit, offset);
        }

        /// <summary>
        /// 친구 제한수를 지정해서 요청
        /// </summary>
        public BackendReturnObject GetSentRequestList(int limit)
        {
            return Backend.NewFunctions.Friend.GetSentFriendRequestList(limit, 0);
        }

        /// <summary>
        /// 기본값으로 요청
        /// </summary>
        public BackendReturnObject GetSentRequestList()
        {
            // The page size comes from the library default, not the 10 used by GetFriendList().
            return Backend.NewFunctions.Friend.GetSentFriendRequestList();
        }

        /// <summary>
        /// 기본값으로 콜백 요청
        /// </summary>
        public void GetSentRequestList(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.GetSentFriendRequestList(afterCallback => callback.Invoke(afterCallback));
        }

        /// <summary>
        /// 친구 제한수를 지정해서 콜백 요청
        /// </summary>
        public void GetSentRequestList(int limit, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.GetSentFriendRequestList(limit, afterCallback => callback.Invoke(afterCallback));
        }

        /// <summary>
        /// 친구 제한수와 시작인덱스를 지정해서 콜백 요청
        /// </summary>
        public void GetSentRequestList(int limit, int offset, Backend.BackendCallback callback)
        {
            // The callback runs when the server responds, so code after this call runs before the
            // list is available.
            Backend.NewFunctions.Friend.GetSentFriendRequestList(limit, offset, afterCallback => callback.Invoke(afterCallback));
        }

        #endregion

        #region Request Friend

        /// <summary>
        /// The request friend protocol returning callback is a function that allows you to request a friend to someone using their "inDate".
        /// </summary>
        public BackendReturnObject RequestFriend(string gamerInDate)
        {
            // The gamer is identified by their inDate string, not by a nickname.
            return Backend.NewFunctions.Friend.SendFriendRequest(gamerInDate);
        }


        ///<inheritdoc cref="RequestFriend(string)"/>
        public void RequestFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            // The callback is invoked even when the send fails, so callers must check the returned
            // object before treating the request as sent.
            Backend.NewFunctions.Friend.SendFriendRequest(gamerInDate, afterCallback => callback.Invoke(afterCallback));
        }
        #endregion

        #region Cancel Friend Request

        /// <summary>
        /// The cancel friend request protocol returning callback is a function that allows you to revoke a friend request that has been sent.
        /// </summary>
        public BackendReturnObject RevokeSentRequest(string gamerInDate)
        {
            // This takes the inDate of the request's target, which is the same value passed to
            // RequestFriend.
            return Backend.NewFunctions.Friend.CancelFriendRequest(gamerInDate);
        }

        ///<inheritdoc cref="RevokeSentRequest(string)"/>
        public void RevokeSentRequest(string gamerInDate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.CancelFriendRequest(gamerInDate, afterCallback => callback.Invoke(afterCallback));
        }

        #endregion

        #region Accept Friend

        /// <summary>
        /// "gamerInDate"를 이용하여 반환된 친구 요청을 수락할 수 있습니다.
        /// </summary>
        public BackendReturnObject AcceptFriend(string gamerInDate)
        {
            // Accepting makes sense only for a request that appears in the received list. The
            // server's reply is returned unchanged.
            return Backend.NewFunctions.Friend.AcceptFriendRequest(gamerInDate);
        }

        ///<inheritdoc cref="AcceptFriend(string)"/>
        public void AcceptFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.AcceptFriendRequest(gamerInDate, afterCallback => callback.Invoke(afterCallback));
        }
        #endregion

        #region Reject Friend Request

        /// <summary>
        /// The reject friend protocol returning callback is a function that allows you to reject a friend request you have received.
        /// </summary>
        public BackendReturnObject RejectFriend(string gamerInDate)
        {
            // Rejecting removes the request from the received list without adding a friend.
            return Backend.NewFunctions.Friend.RejectFriendRequest(gamerInDate);
        }

        ///<inheritdoc cref="RejectFriend(string)"/>
        public void RejectFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Friend.RejectFriendRequest(gamerInDate, afterCallback => callback.Invoke(afterCallback));
        }
        #endregion

        #region Break Friends

        /// <summary>
        /// The break friends protocol returning callback is a function that allows you to break a friend.
        /// </summary>
        public BackendReturnObject BreakFriend(string gamerInDate)
        {
            // This maps to DeleteFriend, which ends an existing friendship rather than a pending
            // request.
            return Backend.NewFunctions.Friend.DeleteFriend(gamerInDate);
        }

        ///<inheritdoc cref="BreakFriend(string)"/>
        public void BreakFriend(string gamerInDate, Backend.BackendCallback callback)
        {
            // A null callback fails only when the response arrives, after the delete may already
            // have happened on the server.
            Backend.NewFunctions.Friend.DeleteFriend(gamerInDate, afterCallback => callback.Invoke(afterCallback));
        }
        #endregion
    }
}
