/*
 * Checks a log's parameter keys and builds a signed insert-log request, then sends it either
 * synchronously or with a callback. All four CreateLog overloads go through BuildCreateLogRequest,
 * and the two without an expiration pass 90 days. A rejected key or any exception does not throw
 * to the caller; it produces an error request that is passed to the sender in place of the real
 * one.
 */
namespace BackEnd.Functions
{
	public class GameLogFunction : BackEnd.Utils.Singleton<GameLogFunction>
	{
		private BackendRequests.SignedRequest BuildCreateLogRequest(string logType, Param param, int expirationDays)
		{
			ApiRequests.ApiRequest type_ = Api.EndpointRegistry.InsertLogV2;
			try
			{
				// A zero or negative expiration falls back to 90 days, so -5 becomes 90.
				if (expirationDays <= 0)
				{
					expirationDays = 90;
				}

				bool flag = false;
				string text = "";
				System.Collections.Generic.HashSet<string> hashSet = new System.Collections.Generic.HashSet<string>();
				foreach (string text2 in param.Keys)
				{
					// The message is set before the checks so that a rejected key's message names
					// that key; the duplicate check below replaces it with its own text.
					text = "MethodNotAllowed " + text2 + ", 이용할 수 없는 " + text2 + "입니다";
					if (text2 == "gamer_id" || text2 == "nickname" || text2 == "inDate")
					{
						flag = true;
						break;
					}
					// An empty key makes this index throw, which the catch turns into a 400
					// BadRequestException request.
					if (text2[0] == '_')
					{
						flag = true;
						break;
					}
					if (char.IsNumber(text2[0]))
					{
						flag = true;
						break;
					}
					// Keys are compared in upper case, so "Score" followed by "SCORE" is rejected
					// as a duplicate.
					if (!hashSet.Add(text2.ToUpper()))
					{
						text = "Duplicated param key : " + text2 + "(" + text2.ToUpper() + ")";
						flag = true;
						break;
					}
				}
				if (flag)
				{
					return RequestBuilders.RequestFactory.CreateErrorRequest(type_, 405, "MethodNotAllowedParameterException", text);
				}
				// The log type and expiration days travel as extra arguments alongside the
				// parameter values.
				return RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<System.Collections.SortedList>(type_, param.GetValue(), new object[] { logType, expirationDays });
			}
			catch (System.Exception exception)
			{
				return RequestBuilders.RequestFactory.CreateErrorRequest(type_, 400, "BadRequestException", exception.Message);
			}
		}

		public BackendReturnObject CreateLog(string logType, Param param, int expirationDays)
		{
			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(BuildCreateLogRequest(logType, param, expirationDays), true);
		}

		public void CreateLog(string logType, Param param, int expirationDays, Backend.BackendCallback<BackendReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(BuildCreateLogRequest(logType, param, expirationDays), backendCallback, true);
		}

		public BackendReturnObject CreateLog(string logType, Param param)
		{
			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(BuildCreateLogRequest(logType, param, 90), true);
		}

		public void CreateLog(string logType, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(BuildCreateLogRequest(logType, param, 90), backendCallback, true);
		}
	}
}
