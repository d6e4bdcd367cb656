/*
 * Forwards refund listing and refund status updates to Backend.NewFunctions.Refund, each in a
 * returning form and a callback form. Listing defaults to 10 entries from offset 0 in descending
 * order.
 */
namespace BackEnd.Functions
{
    public class BRefund : Utils.Singleton<BRefund>
    {
        public BackendReturnObject GetRefundList(int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            return Backend.NewFunctions.Refund.GetRefundList(limit, offset, orderBy);
        }

        /// <summary>
        /// An int first argument, as in GetRefundList(5), binds to the overload above, while a
        /// string or an explicit null binds here and forwards gamerId as given.
        /// </summary>
        public BackendReturnObject GetRefundList(string gamerId = null, int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            return Backend.NewFunctions.Refund.GetRefundList(gamerId, limit, offset, orderBy);
        }

        public void GetRefundList(Backend.BackendCallback callback, int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            Backend.NewFunctions.Refund.GetRefundList(afterCallback => callback(afterCallback), limit, offset, orderBy);
        }

        public void GetRefundList(Backend.BackendCallback callback, string gamerId = null, int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            Backend.NewFunctions.Refund.GetRefundList(afterCallback => callback(afterCallback), gamerId, limit, offset, orderBy);
        }

        public BackendReturnObject UpdateRefundStatus(string orderId, RefundStatus refundStatus, string gamerId = null)
        {
            return Backend.NewFunctions.Refund.UpdateRefundStatus(orderId, refundStatus, gamerId);
        }

        /// <summary>
        /// The callback comes before the optional gamerId, so gamerId can be omitted and the
        /// library receives null.
        /// </summary>
        public void UpdateRefundStatus(string orderId, RefundStatus refundStatus, Backend.BackendCallback callback, string gamerId = null)
        {
            Backend.NewFunctions.Refund.UpdateRefundStatus(orderId, refundStatus, afterCallback => callback(afterCallback), gamerId);
        }
    }
}
