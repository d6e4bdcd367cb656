using System.Security.Cryptography;
using BackEnd;
using LitJson;
using BackEnd.Util;

namespace BackEnd.Game.Payment
{
	/// <summary>
	/// 뒤끝 구글 영수증 검증을 위해 사용하는 영수증 Key, Value 에 대한 모델 클래스
	/// </summary>
    public class GoogleReceiptData
    {
		/// <summary>
		/// 구글 영수증 검증을 위하여 필요한 productId 및 token 값을 추출합니다.
		/// </summary>
		/// <param name="json">구글 영수증 json</param>
		/// <param name="productId">구글 영수증의 productId</param>
		/// <param name="purchaseToken">구글 영수증의 purchase token</param>
        public static void FromJson(string json, out string productId, out string purchaseToken)
        {
            // Uses the same JSON split as the internal Google receipt path, so callers get the
            // same productId and token the SDK would send.
            Singleton<V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP>.GetInstance.BxIecAKya5(json, out productId, out purchaseToken);
        }
    }
}
