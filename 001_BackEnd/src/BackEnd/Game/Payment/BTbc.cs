using System;
using BackEnd.Util;

namespace BackEnd.Game.Payment
{
    /// <summary>
    /// The store used for charging is fixed once, when the singleton is built, from the runtime
    /// platform. It is never OneStore.
    /// </summary>
    public class BTbc : BackEnd.Util.Singleton<BTbc>
    {
        private readonly V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx platformType = V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.None;

        public BTbc()
        {
            if (WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.Ek2MaIhHDW.Equals(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.kINiJBMWeXxpQwKEvsj.ios))
            {
                platformType = V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Apple;
            }
            else if (WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.Ek2MaIhHDW.Equals(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.kINiJBMWeXxpQwKEvsj.android))
            {
                platformType = V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google;
            }
            else
            {
                // On platforms other than iOS and Android every charge call fails locally with a
                // 400 result.
                platformType = V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.None;
            }
        }

        /// <summary>
        /// TBC 상품 목록을 가져옵니다.
        /// </summary>
        public BackendReturnObject GetProductList()
        {
            return GetProductListInternal().Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetProductListInternal()
        {
            return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.liOINk2rKd, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.YT2pyZrdwg);
        }

        /// <summary>
        /// [비동기] TBC 상품 목록을 가져옵니다.
        /// </summary>
        public async void GetProductList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetProductListInternal().ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// The type field picks the operation at the shared endpoint: "save" here, "use" in
        /// UseTBCInternal.
        /// </summary>
        private System.Threading.Tasks.Task<BackendReturnObject> ChargeTBCInternal(string productId, string receiptToken, string details)
        {
            BackendReturnObject backendReturnObject = null;

            Param parameter;

            try
            {
                if (platformType.Equals(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google))
                {
                    // On Google the receipt JSON is always split, which replaces any productId the
                    // caller passed. So the productId overload only affects the body on Apple.
                    Singleton<V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP>.GetInstance.BxIecAKya5(receiptToken, out productId, out receiptToken);
                }
                else if (platformType.Equals(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Apple))
                {
                    // An Apple receipt that fails the local check is never posted.
                    if (!Singleton<V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP>.GetInstance.wC9eow0xKy(receiptToken))
                    {
                        throw new System.Exception("this is a fake receipt");
                    }
                }
                else
                {
                    throw new System.Exception("this is a fake receipt");
                }

            }
            catch (System.Exception e)
            {
                // Failures become a 400 result with the exception message instead of an exception.
                backendReturnObject = new BackendReturnObject();
                backendReturnObject.EdX790ebH4("400");
                backendReturnObject.BS67VZWwSv("Receipt Parse Error");
                backendReturnObject.uQD7q75fZ0(e.Message);

                // The local error result is tagged with the same endpoint and method as a real
                // charge.
                return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.Bi2thfyhbk(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.qEtIV3ZsDV, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.IEgpHwYuZf, backendReturnObject);
            }

            parameter = new Param();


            parameter.Add("type", "save");
            // The lower-cased platform enum name, google or apple, is sent as the store
            // identifier.
            parameter.Add("platform", platformType.ToString().ToLower());
            parameter.Add("productId", productId);
            parameter.Add("token", receiptToken);
            parameter.Add("details", details);

            return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.qEtIV3ZsDV, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.IEgpHwYuZf, parameter.GetValue());
        }

        /// <summary>
        /// (TBC) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="receiptJson">영수증 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="details">유저가 획득한 TBC에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject ChargeTBC(string receiptJson, string details)
        {
            // An empty productId is fine here. On Google it is replaced from the JSON; on Apple it
            // is sent empty.
            return ChargeTBCInternal(string.Empty, receiptJson, details).Result;
        }

        /// <summary>
        /// (TBC) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="productId">구글 영수증의 productId <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 productId 값</param>
        /// <param name="receiptToken">구글 영수증의 purchase token, 애플 영수증의 json base64 인코딩된 값 <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 purchase token 값 <br/>
        /// - 애플 영수증의 json 을 base64 인코딩된 값</param>
        /// <param name="details">유저가 획득한 TBC에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject ChargeTBC(string productId, string receiptToken, string details)
        {
            return ChargeTBCInternal(productId, receiptToken, details).Result;
        }

        /// <summary>
        /// [비동기] (TBC) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="receiptJson">애플 영수증의 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="details">유저가 획득한 TBC에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void ChargeTBC(string receiptJson, string details, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ChargeTBCInternal(string.Empty, receiptJson, details).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// [비동기] (TBC) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="productId">구글 영수증의 productId <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 productId 값</param>
        /// <param name="receiptToken">구글 영수증의 purchase token, 애플 영수증의 json base64 인코딩된 값 <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 purchase token 값 <br/>
        /// - 애플 영수증의 json 을 base64 인코딩된 값</param>
        /// <param name="details">유저가 획득한 TBC에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void ChargeTBC(string productId, string receiptToken, string details, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ChargeTBCInternal(productId, receiptToken, details).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// TBC를 사용합니다.
        /// </summary>
        /// <param name="productUuid">TBC 상품의 UUID <br/>
        /// 유저가 획득한 TBC 내역 uuid 값 <br/>
        /// GetTbc 메서드로 2차원 JSON 값을 Unserialize 한 값 중 tbc_charge_history 안에 열거된 데이터 uuid 값</param>
        /// <param name="details">유저가 획득한 TBC에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject UseTBC(string productUuid, string details)
        {
            return UseTBCInternal(productUuid, details).Result;
        }

        /// <summary>
        /// productUuid must be the uuid of an entry from the charge history that GetTBC returns.
        /// </summary>
        private System.Threading.Tasks.Task<BackendReturnObject> UseTBCInternal(string productUuid, string details)
        {
            Param parameter = new Param();

            parameter.Add("type", "use");
            parameter.Add("productUuid", productUuid);
            parameter.Add("details", details);

            return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.qEtIV3ZsDV, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.DykpRrw802, parameter.GetValue());
        }

        /// <summary>
        /// [비동기] TBC를 사용합니다.
        /// </summary>
        /// <param name="productUuid">TBC 상품의 UUID <br/>
        /// 유저가 획득한 TBC 내역 uuid 값 <br/>
        /// GetTbc 메서드로 2차원 JSON 값을 Unserialize 한 값 중 tbc_charge_history 안에 열거된 데이터 uuid 값</param>
        /// <param name="details">유저가 획득한 TBC에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void UseTBC(string productUuid, string details, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UseTBCInternal(productUuid, details).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }


        /// <summary>
        /// TBC 사용 내역을 가져옵니다.
        /// </summary>
        public BackendReturnObject GetTBC()
        {
            return GetTBCInternal().Result;
        }

        /// <summary>
        /// Returns charge history, whose entries hold the uuids that UseTBC needs.
        /// </summary>
        private System.Threading.Tasks.Task<BackendReturnObject> GetTBCInternal()
        {
            return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.Eu1InMabCs, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.rkbpl23s5K);
        }

        /// <summary>
        /// [비동기] TBC 사용 내역을 가져옵니다.
        /// </summary>
        public async void GetTBC(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetTBCInternal().ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }
    }
}
