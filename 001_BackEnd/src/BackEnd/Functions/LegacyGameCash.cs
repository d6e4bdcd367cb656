using System;

using BackEnd.Utils;

using LitJson;

namespace BackEnd.Functions {
    /// <summary>
    /// Legacy currency wrapper that routes every call to Backend.NewFunctions.GameCash; charge
    /// calls pick the store from Backend.AppConfig.Platform at call time.
    /// </summary>
    public class LegacyGameCash : Singleton<LegacyGameCash>
    {
        //TBC DB 관련 함수는 5.18.8 버전부터 사용할 수 없습니다. TBC는 Game Cash Management로 호출됩니다.
        //아래 코드는 호환성을 위해 남겨두었으나, 향후 삭제될 예정입니다.
        #region [TBC] 상품 목록 조회
        /// <summary>
        /// TBC 상품 목록을 조회합니다. / Get TBC product list
        /// </summary>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject GetProductList()
        {
            // Straight pass-through; the product list result is returned as the GameCash call
            // gives it.
            return Backend.NewFunctions.GameCash.GetProductList();
        }
        /// <summary>
        /// TBC 상품 목록을 조회합니다. / Get TBC product list
        /// </summary>
        /// <param name="callback">처리 결과 함수</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void GetProductList(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.GameCash.GetProductList((GameCashFunctions.BackendProductReturnObject bro) =>
            {
                callback(bro);
            });
        }
        #endregion

        #region [TBC] 충전하기
        /// <summary>
        /// TBC를 충전한다. / Charge TBC<br />
        ///  checkBillingPayload가 전달될 때, 주입하여 보낸 payload(유저 데이터) 유효성을 위해 Base64 Encoded로 반환합니다.<br />
        ///  isValidPayload=False 시에. Base64를 Decode 하여 확인 가능합니다.
        /// </summary>
        /// <remarks>
        /// [INSUFFICIENT_LEVEL] 이 errorCode가 리턴 될 시 충전에 실패했으나 코스트는 소모됩니다.
        /// </remarks>
        /// <param name="receiptJson">구글 or 애플 인앱 결제 시 받는 receipt value</param>
        /// <param name="details">사용자 데이터</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeTBC(string receiptJson, string details)
        {
            // Only android and ios reach a store. Any other platform gets a local 400 with
            // ErrorCode NotSupportedPlatform and no request is sent. The message joins the
            // platform name and "is not support" with no space, so ios would read "iosis not
            // support".
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.android)
                return Backend.NewFunctions.GameCash.ChargeGameCashByGoogle(receiptJson, details);
            else if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.ios)
                return Backend.NewFunctions.GameCash.ChargeGameCashByApple(receiptJson, details);
            else
                return new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPlatform", Message = Backend.AppConfig.Platform.ToString() + "is not support" };
        }
        /// <summary>
        /// TBC를 충전한다. / Charge TBC<br />
        /// checkBillingPayload가 전달될 때, 주입하여 보낸 payload(유저 데이터) 유효성을 위해 Base64 Encoded로 반환합니다.<br />
        /// isValidPayload=False 시에. Base64를 Decode 하여 확인 가능합니다.
        /// </summary>
        /// <remarks>
        /// SinglePurchase used for Google
        /// [INSUFFICIENT_LEVEL] 이 errorCode가 리턴 될 시 충전에 실패했으나 코스트는 소모됩니다.
        /// </remarks>
        /// <param name="productId">구글 상품 ProductId 입력</param>
        /// <param name="receiptToken">구글 타임 충전을 위한 토큰값</param>
        /// <param name="details">사용자 데이터</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeTBC(string productId, string receiptToken, string details)
        {
            // Same platform split as the receipt overload, but productId and receiptToken are
            // passed on separately, and ios also gets this three-argument form.
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.android)
                return Backend.NewFunctions.GameCash.ChargeGameCashByGoogle(productId, receiptToken, details);
            else if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.ios)
                return Backend.NewFunctions.GameCash.ChargeGameCashByApple(productId, receiptToken, details);
            else
                return new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPlatform", Message = Backend.AppConfig.Platform.ToString() + "is not support" };
        }
        /// <summary>
        /// TBC를 충전한다. / Charge TBC for one store
        /// </summary>
        /// <remarks>
        /// SinglePurchase used for One Store<br />
        /// [INSUFFICIENT_LEVEL] 이 errorCode가 리턴 될 시 충전에 실패했으나 코스트는 소모됩니다.
        /// </remarks>
        /// <param name="isGlobal">원스토어 글로벌의 경우 Ture, 원스토어의 경우 False 입력</param>
        /// <param name="productId">원스토어 상품 ProductId 입력</param>
        /// <param name="receiptToken">원스토어 타임 충전을 위한 토큰값</param>
        /// <param name="details">사용자 데이터</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeTBCByOneStore(bool isGlobal, string productId, string receiptToken, string details)
        {
            // One Store charging is allowed only on android; ios and every other platform get the
            // local NotSupportedPlatform result.
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.android)
                return Backend.NewFunctions.GameCash.ChargeGameCashByOneStore(isGlobal, productId, receiptToken, details);
            else
                return new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPlatform", Message = Backend.AppConfig.Platform.ToString() + "is not support" };
        }
        /// <summary>
        /// TBC를 충전한다. / Charge TBC
        /// </summary>
        /// <remarks>
        /// Normal Payment<br />
        /// [INSUFFICIENT_LEVEL] 이 errorCode가 리턴 될 시 충전에 실패했으나 코스트는 소모됩니다.
        /// </remarks>
        /// <param name="receiptJson">구글 or 애플 인앱 결제 시 받는 receipt value</param>
        /// <param name="details">사용자 데이터</param>
        /// <param name="callback">처리 결과 함수</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeTBC(string receiptJson, string details, Backend.BackendCallback callback)
        {
            // The callback form keeps the same platform order: android goes to Google, ios to
            // Apple, and anything else is answered at once.
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.android)
            {
                // The Google result is passed to the caller's callback unchanged.
                Backend.NewFunctions.GameCash.ChargeGameCashByGoogle(receiptJson, details, (BackendReturnObject bro) =>
                {
                    callback(bro);
                });
            }
            else if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.ios)
            {
                Backend.NewFunctions.GameCash.ChargeGameCashByApple(receiptJson, details, (BackendReturnObject bro) =>
                {
                    callback(bro);
                });
            }
            else
                callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPlatform", Message = Backend.AppConfig.Platform.ToString() + "is not support" });
        }
        /// <summary>
        /// TBC를 충전한다. / Charge TBC<br />
        /// checkBillingPayload가 전달될 때, 주입하여 보낸 payload(유저 데이터) 유효성을 위해 Base64 Encoded로 반환합니다.<br />
        /// isValidPayload=False 시에. Base64를 Decode 하여 확인 가능합니다.
        /// </summary>
        /// <remarks>
        /// SinglePurchase used for Google
        /// [INSUFFICIENT_LEVEL] 이 errorCode가 리턴 될 시 충전에 실패했으나 코스트는 소모됩니다.
        /// </remarks>
        /// <param name="productId">구글 상품 ProductId 입력</param>
        /// <param name="receiptToken">구글 타임 충전을 위한 토큰값</param>
        /// <param name="details">사용자 데이터</param>
        /// <param name="callback">처리 결과 함수</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeTBC(string productId, string receiptToken, string details, Backend.BackendCallback callback)
        {
            // Token-based callback charge; branch order and unsupported handling match the
            // synchronous token overload.
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.android)
            {
                Backend.NewFunctions.GameCash.ChargeGameCashByGoogle(productId, receiptToken, details, (BackendReturnObject bro) =>
                {
                    callback(bro);
                });
            }
            else if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.ios)
            {
                Backend.NewFunctions.GameCash.ChargeGameCashByApple(productId, receiptToken, details, (BackendReturnObject bro) =>
                {
                    callback(bro);
                });
            }
            else
                callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPlatform", Message = Backend.AppConfig.Platform.ToString() + "is not support" });
        }
        /// <summary>
        /// TBC를 충전한다. / Charge TBC for one store
        /// </summary>
        /// <remarks>
        /// SinglePurchase used for One Store<br />
        /// [INSUFFICIENT_LEVEL] 이 errorCode가 리턴 될 시 충전에 실패했으나 코스트는 소모됩니다.
        /// </remarks>
        /// <param name="isGlobal">원스토어 글로벌의 경우 Ture, 원스토어의 경우 False 입력</param>
        /// <param name="productId">원스토어 상품 ProductId 입력</param>
        /// <param name="receiptToken">원스토어 타임 충전을 위한 토큰값</param>
        /// <param name="details">사용자 데이터</param>
        /// <param name="callback">처리 결과 함수</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeTBCByOneStore(bool isGlobal, string productId, string receiptToken, string details, Backend.BackendCallback callback)
        {
            // Android is the only supported One Store platform; isGlobal is passed through
            // untouched to choose the store variant.
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.android)
            {
                Backend.NewFunctions.GameCash.ChargeGameCashByOneStore(isGlobal, productId, receiptToken, details, (BackendReturnObject bro) =>
                {
                    callback(bro);
                });
            }
            else
                callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "NotSupportedPlatform", Message = Backend.AppConfig.Platform.ToString() + "is not support" });
        }
        #endregion

        #region [TBC] 사용하기
        /// <summary>
        /// TBC를 사용한다. / Use TBC
        /// </summary>
        /// <remarks>
        /// [INSUFFICIENT_BALANCE} 이 errorCode가 리턴 될 시 TBC 부족 메세지를 띄워주세요.
        /// </remarks>
        /// <param name="productUuid">Product 테이블 UUID</param>
        /// <param name="details">payload에 들어갈 string </param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject UseTBC(string productUuid, string details)
        {
            // Spending the currency is a product purchase by uuid, and details is sent as the
            // payload string.
            return Backend.NewFunctions.GameCash.BuyProduct(productUuid, details);
        }
        /// <summary>
        /// TBC를 사용한다. / Use TBC
        /// </summary>
        /// <remarks>
        /// [INSUFFICIENT_BALANCE} 이 errorCode가 리턴 될 시 TBC 부족 메세지를 띄워주세요.
        /// </remarks>
        /// <param name="productUuid">Product 테이블 UUID</param>
        /// <param name="details">payload에 들어갈 string </param>
        /// <param name="callback">처리 결과 함수</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void UseTBC(string productUuid, string details, Backend.BackendCallback callback)
        {
            // Result forwarded untouched; check the error code on the result, since failure still
            // comes back through the callback.
            Backend.NewFunctions.GameCash.BuyProduct(productUuid, details, (BackendReturnObject bro) =>
            {
                callback(bro);
            });
        } 
        #endregion

        #region [TBC] 보유한 TBC 정보 받아오기
        /// <summary>
        /// 보유한 TBC 정보를 받아옵니다. / Get Your TBC informations
        /// </summary>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject GetTBC()
        {
            // Reads the caller's own balance; it takes no user argument.
            return Backend.NewFunctions.GameCash.GetMyGameCash();
        }
        /// <summary>
        /// 보유한 TBC 정보를 받아옵니다. / Get Your TBC informations
        /// </summary>
        /// <param name="callback">처리 결과 함수</param>
        [Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void GetTBC(Backend.BackendCallback callback)
        {
            // The typed balance result is passed through as a plain BackendReturnObject.
            Backend.NewFunctions.GameCash.GetMyGameCash((GameCashFunctions.BackendMyGameCashReturnObject bro) =>
            {
                callback(bro);
            });
        }
        #endregion
    }
}
