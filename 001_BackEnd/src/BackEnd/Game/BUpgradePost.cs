/*
 * Covers the post (mailbox) operations: sending an item post to a user, deleting a post, listing
 * posts of a PostType, and receiving one post or all posts of a type. Each public method is built
 * on one private ...Task method and comes in two forms: a blocking overload that reads
 * Task.Result, and a callback overload that awaits with ConfigureAwait(false) and forwards to
 * Backend.kYI2Sxfmi. Listing and receiving branch on PostType. Coupon goes to coupon-specific
 * paths, with the id in the path and no body. Every other type sends its lowercased enum name as
 * postType, either in a query string or in a Param. The list limit is clamped to 1..100 before
 * that branch.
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
    public class BUpgradePost : Util.Singleton<BUpgradePost>
    {
        /// <summary>
        /// As in the other classes here, construction runs kob7plDdXAU() once per instance before
        /// any post request can be made.
        /// </summary>
        public BUpgradePost()
        {
            UUDp8Jj95DVyPrm9xNQs.PY3IrLj9E6cAmUfcYv6m.kob7plDdXAU();
        }

        /// <summary>
        /// postItem의 정보의 우편을 사용자에게 발송합니다.
        /// </summary>
        /// <param name="ReceiverIndate">우편을 받을 사용자의 inDate</param>
        /// <param name="item">사용자에게 보낼 아이템</param>
        public BackendReturnObject SendUserPost(string ReceiverIndate, PostItem item)
        {
            // Blocks until the POST completes, so the caller's thread is held for the whole round
            // trip.
            return this.SendUserPostTask(ReceiverIndate, item).Result;
        }

        /// <summary>
        /// postItem의 정보의 우편을 사용자에게 발송합니다.
        /// </summary>
        /// <param name="ReceiverIndate">우편을 받을 사용자의 inDate</param>
        /// <param name="item">사용자에게 보낼 아이템</param>
        /// <param name="callback">콜백</param>
        public async void SendUserPost(string ReceiverIndate, PostItem item, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.SendUserPostTask(ReceiverIndate, item).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        private Task<BackendReturnObject> SendUserPostTask(string receiverInDate, PostItem item)
        {
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.BnuIWjUm9t;
			Param param = new Param();
			param.Add("receiverInDate", receiverInDate);
			// A null item throws NullReferenceException here at item.Title, before any request is
			// made.
			param.Add("title", item.Title);
			// Title, table, inDate and column are always added, but content only when non-empty.
			// An empty Content therefore leaves the content key out of the body instead of sending
			// an empty string.
			if (!string.IsNullOrEmpty(item.Content))
			{
				param.Add("content", item.Content);
			}
			param.Add("table", item.TableName);
			// The row's own inDate from item.RowInDate goes under the key inDate, separate from
			// receiverInDate, which names the recipient.
			param.Add("inDate", item.RowInDate);
			param.Add("column", item.Column);
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST<SortedList>(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.Uc3pYF23LK, param.GetValue());
        }

        /// <summary>
        /// inDate에 해당하는 우편을 삭제합니다.
        /// </summary>
        /// <param name="postIndate">우편 삭제할 우편의 inDate</param>
        public BackendReturnObject DeleteUserPost(string postIndate)
        {
            return this.DeleteUserPostTask(postIndate).Result;
        }

        /// <summary>
        /// inDate에 해당하는 우편을 삭제합니다.
        /// </summary>
        /// <param name="postIndate">우편 삭제할 우편의 inDate</param>
        /// <param name="callback">콜백</param>
        public async void DeleteUserPost(string postIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.DeleteUserPostTask(postIndate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        private Task<BackendReturnObject> DeleteUserPostTask(string postInDate)
        {
            // Deleting carries no body: the post's inDate is appended directly to the stored
            // prefix, and the request goes through ewBtujU60T.
            string path = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.J40I62618x + postInDate;
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.ewBtujU60T(path, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.r2UpxUQsql);
        }

        /// <summary>
        /// Normalizes limit before dispatch. Zero or a negative value becomes 10, anything over 100
        /// becomes 100, and other values pass through: for example, -5 becomes 10, 250 becomes 100
        /// and 40 stays 40. Both list helpers receive only the clamped value.
        /// </summary>
        private Task<BackendReturnObject> GetPostListTask(PostType postType, int limit = 10)
        {
            if (limit <= 0)
            {
                limit = 10;
            }
            else if (limit > 100)
            {
                limit = 100;
            }
            if (postType == PostType.Coupon)
            {
                return this.GetCouponPostListTask(limit);
            }
            return this.GetTypedPostListTask(postType, limit);
        }

        private Task<BackendReturnObject> GetCouponPostListTask(int limit)
        {
            // The coupon list URI comes from string.Format with the stored format string and the
            // limit as argument {0}; postType is not part of this URI.
            string uri = string.Format(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.wZwmdMgX1A, limit);
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(uri, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.z0epehcxmc);
        }

        private Task<BackendReturnObject> GetTypedPostListTask(PostType postType, int limit = 10)
        {
            // For example, limit 20 gives "<base>?postType=<lowercased enum name>&limit=20", so
            // the server receives the PostType member name in lower case.
            string uri = string.Format("{0}?postType={1}&limit={2}", BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.Lf2m1a9ZNu, postType.ToString().ToLower(), limit);
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(uri, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.PgcpJBOayg);
        }

        /// <summary>
        /// 저장된 우편을 조회합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        public BackendReturnObject GetPostList(PostType postType)
        {
            // The overloads without a limit pass 10, which is also the value the clamp falls back
            // to.
            return this.GetPostListTask(postType, 10).Result;
        }

        /// <summary>
        /// 저장된 우편을 조회합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        /// <param name="limit">받아올 갯수</param>
        public BackendReturnObject GetPostList(PostType postType, int limit)
        {
            return this.GetPostListTask(postType, limit).Result;
        }

        /// <summary>
        /// 저장된 우편을 조회합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        /// <param name="callback">콜백</param>
        public async void GetPostList(PostType postType, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetPostListTask(postType, 10).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 저장된 우편을 조회합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        /// <param name="limit">받아올 갯수</param>
        /// <param name="callback">콜백</param>
        public async void GetPostList(PostType postType, int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.GetPostListTask(postType, limit).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// 우편에 포함된 아이템을 수령합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        /// <param name="postIndate">원하는 postInDate. 비어 있으면 "-" 로 요청합니다.</param>
        public BackendReturnObject ReceivePostItem(PostType postType, string postIndate)
        {
            return this.ReceivePostItemTask(postType, postIndate).Result;
        }

        /// <summary>
        /// 우편에 포함된 아이템을 수령합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        /// <param name="postIndate">원하는 postInDate. 비어 있으면 "-" 로 요청합니다.</param>
        /// <param name="callback">콜백</param>
        public async void ReceivePostItem(PostType postType, string postIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.ReceivePostItemTask(postType, postIndate).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        private Task<BackendReturnObject> ReceivePostItemTask(PostType postType, string postInDate)
        {
            if (postType == PostType.Coupon)
            {
                return this.ReceiveCouponPostItemTask(postInDate);
            }
            return this.ReceiveTypedPostItemTask(postType, postInDate);
        }

        private Task<BackendReturnObject> ReceiveTypedPostItemTask(PostType postType, string postInDate)
        {
            Param param = new Param();
			// Null and empty are both replaced with "-" rather than left out, so this body always
			// carries a postInDate key next to postType.
			if (string.IsNullOrEmpty(postInDate))
			{
				param.Add("postInDate", "-");
			}
			else
			{
				param.Add("postInDate", postInDate);
			}
			param.Add("postType", postType.ToString().ToLower());
			// Single and bulk receive for non-coupon types both go to tBPmvecRh3 via NrKtTHJU7X.
			// They differ only in the identifier field and in whether the Param holds postInDate.
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.NrKtTHJU7X(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.tBPmvecRh3, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.C1JpSk224K, param);
        }

        private Task<BackendReturnObject> ReceiveCouponPostItemTask(string postInDate)
        {
            if (string.IsNullOrEmpty(postInDate))
            {
                // The coupon id becomes a path segment after "/", so the "-" substitution keeps
                // that segment from being empty.
                postInDate = "-";
            }
			// Passes null where the typed variant passes a Param, so this coupon request carries
			// only the path.
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.NrKtTHJU7X(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.ASkmQdfY71 + "/" + postInDate, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.KlJp0wIOye, null);
        }

        /// <summary>
        /// 해당 종류의 우편을 모두 수령합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        public BackendReturnObject ReceivePostItemAll(PostType postType)
        {
            return this.ReceivePostItemAllTask(postType).Result;
        }

        /// <summary>
        /// 해당 종류의 우편을 모두 수령합니다.
        /// </summary>
        /// <param name="postType">우편의 종류</param>
        /// <param name="callback">콜백</param>
        public async void ReceivePostItemAll(PostType postType, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await this.ReceivePostItemAllTask(postType).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        private Task<BackendReturnObject> ReceivePostItemAllTask(PostType postType)
        {
            if (postType == PostType.Coupon)
            {
                // Bulk coupon receive uses the coupon base path with no id and no body, and the
                // early return means no Param is ever built for Coupon.
                return this.ReceiveCouponPostItemAllTask();
            }
            Param param = new Param();
			param.Add("postType", postType.ToString().ToLower());
			// Same endpoint as the typed single receive, but the Param holds only postType, with
			// no postInDate, and the identifier is EFdp2MV5bb instead of C1JpSk224K.
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.NrKtTHJU7X(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.tBPmvecRh3, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.EFdp2MV5bb, param);
        }

        private Task<BackendReturnObject> ReceiveCouponPostItemAllTask()
        {
			return BackEnd.Util.Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.NrKtTHJU7X(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.ASkmQdfY71, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.xctpXHM00L, null);
        }
    }
}
