/*
 * Lists the current user's coupons and redeems a coupon by code. Each action has one private
 * method that builds the request Task through BackendConnecter. The blocking overload waits on
 * Task.Result. The callback overload awaits the same Task with ConfigureAwait(false) and passes
 * the result and callback to Backend.SendQueue.
 */
using System.Threading.Tasks;
using BackEnd.Util;
using LitJson;

namespace BackEnd.Game
{
	public class BCoupon : Singleton<BCoupon>
	{
        public BCoupon() { }

        /// <summary>
        /// 유저 자신의 쿠폰 목록을 조회합니다. 최신 등록 날짜 순으로 100개까지 조회합니다.
        /// </summary>
        public BackendReturnObject CouponList()
        {
            // Blocks the calling thread until the request Task completes.
            return BackendCouponListRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendCouponListRequestAsync()
        {
            return BackendConnecter.GetInstance.GET(ServerInfo.PATH_8167EBC2, ApiType.CouponList);
        }

        public async void CouponList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendCouponListRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 유저 자신의 쿠폰을 사용합니다.
        /// </summary>
        /// <param name="couponCode">쿠폰 이벤트 차트에 기입한 쿠폰 코드입니다.</param>
        public BackendReturnObject UseCoupon(string couponCode)
        {
            return BackendUseCouponRequestAsync(couponCode).Result;
        }

        private Task<BackendReturnObject> BackendUseCouponRequestAsync(string couponCode)
        {
            Param param = new Param();
            // The code goes under the "id" key, and GetValue() hands the Param's contents to
            // UseCouponRequest as the request data.
            param.Add("id", couponCode); // 쿠폰의 COUPON_CODE값

            return BackendConnecter.GetInstance.UseCouponRequest(ServerInfo.PATH_99116EB8, ApiType.UseCoupon, param.GetValue());
        }

        public async void UseCoupon(string couponCode, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendUseCouponRequestAsync(couponCode).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }
    }
}
