using BackEnd;
using BackEnd.Socketio;
using BackEnd.Utils;
using BackEnd.Socketio;
using BackEnd.ProbabilityContent;
using LitJson;
using RequestBuilders;
using Api;

namespace BackEnd.Functions.ProbabilityContent
{
	/// <summary>
	/// Fetches the gacha probability table from the server; both overloads hit the same endpoint.
	/// </summary>
	public class ProbabilityTable : BackEnd.Utils.Singleton<ProbabilityTable>
	{
		// ========== 가챠 테이블 관련 함수 ==========
		/// <summary>
		/// 가챠 테이블를 불러옵니다.
		/// </summary>
		public BackendProbabilityTableReturnObject Get()
		{
			// 요청
			return Backend.GetRequestSender().SendRequest<BackendProbabilityTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityTable, null), true);
		}

		/// <summary>
		/// 가챠 테이블를 불러옵니다.
		/// </summary>
		public void Get(Backend.BackendCallback<BackendProbabilityTableReturnObject> backendCallback)
		{
			// 요청
			Backend.GetRequestSender().SendRequestAsync<BackendProbabilityTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityTable, null), backendCallback, true);
		}
	}
}
