/*
 * Wraps the coupon calls of Backend.NewFunctions.Coupon: listing coupons, redeeming a code, and
 * redeeming through a web coupon URL for a given UID. Every method forwards its arguments
 * unchanged. Each has a callback twin whose lambda relays the result object as is.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class BCoupon : Singleton<BCoupon>
    {
        public BackendReturnObject CouponList()
            => Backend.NewFunctions.Coupon.GetCouponList();

        public void CouponList(Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Coupon.GetCouponList(callback => backendCallback(callback));

        public BackendReturnObject UseCoupon(string couponCode)
            => Backend.NewFunctions.Coupon.UseCoupon(couponCode);

        public void UseCoupon(string couponCode, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Coupon.UseCoupon(couponCode, callback => backendCallback(callback));

        /// <summary>
        /// The arguments go through in the same order, webCouponUrl, UID and couponCode, with no
        /// validation here.
        /// </summary>
        public BackendReturnObject UseWebCoupon(string webCouponUrl, string UID, string couponCode)
            => Backend.NewFunctions.Coupon.UseWebCoupon(webCouponUrl, UID, couponCode);

        public void UseWebCoupon(string webCouponUrl, string UID, string couponCode, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Coupon.UseWebCoupon(webCouponUrl, UID, couponCode, callback => backendCallback(callback));
    }
}
