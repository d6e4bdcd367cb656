/*
 * Sends player mail and lists, reads and bulk-reads mailboxes by routing each PostType to the
 * backend SDK. User mail goes to Backend.NewFunctions.PlayerMail, while Admin, Rank, Coupon and
 * WebShop go to Backend.NewFunctions.Mail with the MailType of the same name. Each operation comes
 * as a blocking overload that returns the SDK result and a callback overload that forwards the
 * SDK's typed result into a Backend.BackendCallback. A PostType outside the five handled values
 * never reaches the server; instead a 400 result with ErrorCode "NotSupportedPostType" is built
 * locally. The class keeps no fields, so calls need no set-up or ordering.
 */
using BackEnd;
using BackEnd.Utils;
using LitJson;

namespace BackEnd.Functions
{
    /// <summary>
    /// Reached through the Singleton&lt;BUpgradePost&gt; base; since it has no fields of its own,
    /// one shared instance can serve every caller without carrying state between calls.
    /// </summary>
    public class BUpgradePost : Singleton<BUpgradePost>
    {
        /// <summary>
        /// 유저에게 우편을 보낸다.
        /// </summary>
        /// <param name="ReceiverIndate">받는 유저의 In Date</param>
        /// <param name="item">보낼 우편 정보 객체</param>
        /// <returns>유저에게 우편을 보낸다.</returns>
        public BackendReturnObject SendUserPost(string ReceiverIndate, PostItem item)
        {
            // PostItem's properties are read in the order Title, Content, TableName, RowInDate,
            // Column to match SendMail's parameters; a null item throws NullReferenceException
            // here before anything is sent.
            return Backend.NewFunctions.PlayerMail.SendMail(ReceiverIndate, item.Title, item.Content, item.TableName, item.RowInDate, item.Column); // 뉴 펑션으로 변경되었습니다.
        }
        /// <summary>
        /// 유저에게 우편을 보낸다.
        /// </summary>
        /// <param name="ReceiverIndate">받는 유저의 In Date</param>
        /// <param name="item">보낼 우편 정보 객체</param>
        /// <param name="callback">처리 결과 함수</param>
        public void SendUserPost(string ReceiverIndate, PostItem item, Backend.BackendCallback callback)
        {
            // Same argument order as the blocking overload; the lambda only adapts SendMail's
            // result to the caller's BackendCallback.
            Backend.NewFunctions.PlayerMail.SendMail(ReceiverIndate, item.Title, item.Content, item.TableName, item.RowInDate, item.Column, (BackendReturnObject bro) =>
            {
                // The callback is invoked without a null check, so passing a null callback throws
                // when the result arrives, not when SendMail is called.
                callback(bro);
            });
        }

        /// <summary>
        /// Delete user post. Deleting the post only deletes it from the post list and cannot retrieve the rewards.
        /// </summary>
        /// <param name="postIndate">Post In Date</param>
        /// <returns>Delete user post</returns>
        public BackendReturnObject DeleteUserPost(string postIndate)
        {
            // Takes no PostType, so only player mail can be deleted here; admin, rank, coupon and
            // web-shop mail have no delete path in this class.
            return Backend.NewFunctions.PlayerMail.DeleteMail(postIndate); // 뉴 펑션으로 변경되었습니다.
        }
        /// <summary>
        /// 유저가 가진 우편을 삭제한다. 삭제 시 우편 리스트에서만 삭제될 뿐, 보상 수령이 불가하다.
        /// </summary>
        /// <param name="postIndate">Post In Date</param>
        /// <param name="callback">처리 결과 함수</param>
        public void DeleteUserPost(string postIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.PlayerMail.DeleteMail(postIndate, (BackendReturnObject bro) =>
            {
                callback(bro);
            });
        }

        /// <summary>
        /// 서버에 지정된 우편 리스트를 가져온다.
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        public BackendReturnObject GetPostList(PostType postType)
        {
            // Uses a page size of 10 and defers to the limit overload, so unsupported types still
            // get the same 400 result.
            return GetPostList(postType, 10);
        }
        /// <summary>
        /// 서버에 지정된 우편 리스트를 가져온다.
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        /// <param name="limit">불러오는 우편 개수</param>
        public BackendReturnObject GetPostList(PostType postType, int limit)
        {
            // Only the User case differs in shape: GetPlayerMailList takes just the limit, while
            // the other four pass their MailType to the shared GetMailList.
            switch (postType)
            {
                case PostType.Admin:
                    return Backend.NewFunctions.Mail.GetMailList(MailType.Admin, limit);

                case PostType.User:
                    return Backend.NewFunctions.PlayerMail.GetPlayerMailList(limit); // 뉴 펑션으로 변경되었습니다.

                case PostType.Rank:
                    return Backend.NewFunctions.Mail.GetMailList(MailType.Rank, limit);

                case PostType.Coupon:
                    return Backend.NewFunctions.Mail.GetMailList(MailType.Coupon, limit);

                case PostType.WebShop:
                    return Backend.NewFunctions.Mail.GetMailList(MailType.WebShop, limit);

                default:
                    // Enum formatting prints the name for defined values and the number otherwise,
                    // so an out-of-range (PostType)99 yields the message "99 is not supported".
                    return new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPostType", Message = string.Format("{0} is not supported", postType) };
            }
        }
        /// <summary>
        /// 서버에 지정된 우편 리스트를 가져온다.
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        /// <param name="callback">처리 결과 함수</param>
        public void GetPostList(PostType postType, Backend.BackendCallback callback)
        {
            // Same default of 10 as the blocking overload, which keeps both forms paging the same
            // way.
            GetPostList(postType, 10, callback);
        }
        /// <summary>
        /// 서버에 지정된 우편 리스트를 가져온다.
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        /// <param name="limit">불러오는 우편 개수</param>
        /// <param name="callback">처리 결과 함수</param>
        public void GetPostList(PostType postType, int limit, Backend.BackendCallback callback)
        {
            // Each case declares the concrete result type its SDK call hands back (a mail list
            // object for Mail, a player-mail list object for PlayerMail), and passes it unchanged
            // to the callback.
            switch (postType)
            {
                case PostType.Admin:
                    Backend.NewFunctions.Mail.GetMailList(MailType.Admin, limit, (MailFunctions.BackendMailReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.User:
                    Backend.NewFunctions.PlayerMail.GetPlayerMailList(limit, (PlayerMailFunctions.BackendPlayerMailReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.Rank:
                    Backend.NewFunctions.Mail.GetMailList(MailType.Rank, limit, (MailFunctions.BackendMailReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.Coupon:
                    Backend.NewFunctions.Mail.GetMailList(MailType.Coupon, limit, (MailFunctions.BackendMailReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.WebShop:
                    Backend.NewFunctions.Mail.GetMailList(MailType.WebShop, limit, (MailFunctions.BackendMailReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                default:
                    // Unlike the server branches, this invokes the callback synchronously inside
                    // GetPostList, so the callback may run before the method returns.
                    callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPostType", Message = string.Format("{0} is not supported", postType) });
                    break;
            }
        }


        /// <summary>
        /// 우편함에서 우편의 아이템을 받아옵니다. 
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        public BackendReturnObject ReceivePostItem(PostType postType, string postIndate)
        {
            // postIndate is passed as-is with no validation; it has to identify a mail within the
            // box chosen by postType, since the User branch and the MailType branches look it up
            // in different services.
            switch (postType)
            {
                case PostType.Admin:
                    return Backend.NewFunctions.Mail.ReadMail(MailType.Admin, postIndate);

                case PostType.User:
                    // ReadPlayerMail takes no MailType because player mail lives in its own
                    // service.
                    return Backend.NewFunctions.PlayerMail.ReadPlayerMail(postIndate); // 뉴 펑션으로 변경되었습니다.

                case PostType.Rank:
                    return Backend.NewFunctions.Mail.ReadMail(MailType.Rank, postIndate);

                case PostType.Coupon:
                    return Backend.NewFunctions.Mail.ReadMail(MailType.Coupon, postIndate);

                case PostType.WebShop:
                    return Backend.NewFunctions.Mail.ReadMail(MailType.WebShop, postIndate);

                default:
                    // Returned without contacting the server, so no item is claimed for an
                    // unsupported box.
                    return new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPostType", Message = string.Format("{0} is not supported", postType) };
            }
        }
        /// <summary>
        /// 우편함에서 우편의 아이템을 받아옵니다. 
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        /// <param name="callback">처리 결과 함수</param>
        public void ReceivePostItem(PostType postType, string postIndate, Backend.BackendCallback callback)
        {
            // Mirrors the blocking ReceivePostItem routing case for case, so a new PostType must
            // be added to both switches to behave alike.
            switch (postType)
            {
                case PostType.Admin:
                    Backend.NewFunctions.Mail.ReadMail(MailType.Admin, postIndate, (MailFunctions.BackendMailContentListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.User:
                    // The User branch delivers a single-mail content result, while the MailType
                    // branches deliver a content-list result; callers reading the response should
                    // expect a different shape per box.
                    Backend.NewFunctions.PlayerMail.ReadPlayerMail(postIndate, (PlayerMailFunctions.BackendPlayerMailContentReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.Rank:
                    Backend.NewFunctions.Mail.ReadMail(MailType.Rank, postIndate, (MailFunctions.BackendMailContentListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.Coupon:
                    Backend.NewFunctions.Mail.ReadMail(MailType.Coupon, postIndate, (MailFunctions.BackendMailContentListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.WebShop:
                    Backend.NewFunctions.Mail.ReadMail(MailType.WebShop, postIndate, (MailFunctions.BackendMailContentListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                default:
                    // Called synchronously on the caller's thread, the same as the default case in
                    // the callback form of GetPostList.
                    callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPostType", Message = string.Format("{0} is not supported", postType) });
                    break;
            }
        }

        /// <summary>
        /// 우편함에서 우편의 아이템을 받아옵니다. 
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        public BackendReturnObject ReceivePostItemAll(PostType postType)
        {
            // Claims everything in one box in a single request; there is no limit argument, so the
            // server decides how many mails are covered.
            switch (postType)
            {
                case PostType.Admin:
                    return Backend.NewFunctions.Mail.ReadAllMail(MailType.Admin);

                case PostType.User:
                    // ReadAllPlayerMail takes no arguments, since the player-mail service holds
                    // only one box.
                    return Backend.NewFunctions.PlayerMail.ReadAllPlayerMail(); // 뉴 펑션으로 변경되었습니다.

                case PostType.Rank:
                    return Backend.NewFunctions.Mail.ReadAllMail(MailType.Rank);

                case PostType.Coupon:
                    return Backend.NewFunctions.Mail.ReadAllMail(MailType.Coupon);

                case PostType.WebShop:
                    return Backend.NewFunctions.Mail.ReadAllMail(MailType.WebShop);

                default:
                    // Same locally built 400 result as the other switches, so all three operations
                    // report an unsupported type the same way.
                    return new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPostType", Message = string.Format("{0} is not supported", postType) };
            }
        }
        /// <summary>
        /// 우편함에서 우편의 아이템을 받아옵니다. 
        /// </summary>
        /// <param name="postType">인게임에서 보여줄 우편함 종류</param>
        /// <param name="callback">처리 결과 함수</param>
        public void ReceivePostItemAll(PostType postType, Backend.BackendCallback callback)
        {
            switch (postType)
            {
                case PostType.Admin:
                    // Admin, Rank, Coupon and WebShop deliver
                    // BackendMailContentListListReturnObject while User delivers
                    // BackendPlayerMailContentListReturnObject, so the object handed to the
                    // callback depends on postType.
                    Backend.NewFunctions.Mail.ReadAllMail(MailType.Admin, (MailFunctions.BackendMailContentListListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.User:
                    Backend.NewFunctions.PlayerMail.ReadAllPlayerMail((PlayerMailFunctions.BackendPlayerMailContentListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.Rank:
                    Backend.NewFunctions.Mail.ReadAllMail(MailType.Rank, (MailFunctions.BackendMailContentListListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.Coupon:
                    Backend.NewFunctions.Mail.ReadAllMail(MailType.Coupon, (MailFunctions.BackendMailContentListListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                case PostType.WebShop:
                    Backend.NewFunctions.Mail.ReadAllMail(MailType.WebShop, (MailFunctions.BackendMailContentListListReturnObject bro) =>
                    {
                        callback(bro);
                    });
                    break;
                default:
                    // Fires immediately without a server round trip; callers that expect the
                    // callback to arrive later must allow for it running inside
                    // ReceivePostItemAll.
                    callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPostType", Message = string.Format("{0} is not supported", postType) });
                    break;
            }
        }
    }
}
