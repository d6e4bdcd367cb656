/*
 * Lists the functions registered on the server and invokes one by name with a parameter body. Each
 * action has a private method that builds the request Task. A blocking overload waits on it with
 * Task.Result. A callback overload awaits it with ConfigureAwait(false) and passes the result to
 * Backend.SendQueue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BackEnd.Util;
using LitJson;

namespace BackEnd.Game
{
	public class BFunction : Singleton<BFunction>
    {
        public BFunction() { }

        /// <summary>
        /// 등록되어 있는 함수 목록 조회
        /// </summary>
        public BackendReturnObject GetFunctionList()
        {
            return BackendGetFunctionListRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendGetFunctionListRequestAsync()
        {
            return BackendConnecter.GetInstance.GET(ServerInfo.PATH_941AAB61, ApiType.GetFunctionList);
        }

        public async void GetFunctionList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendGetFunctionListRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 특정 함수를 실행합니다.
        /// </summary>
        /// <param name="funcName">함수명</param>
        /// <param name="body">함수에 넘기고자 하는 parameter json 값</param>
        public BackendReturnObject InvokeFunction(string funcName, Param body)
        {
            // Blocks the calling thread until the POSTFunction Task completes.
            return BackendInvokeFunctionRequestAsync(funcName, body).Result;
        }

        private Task<BackendReturnObject> BackendInvokeFunctionRequestAsync(string funcName, Param body)
        {
            // The caller's Param is nested two levels deep. The request holds functionName plus
            // functionBody, and functionBody holds the caller's Param under "body", so callers
            // supply only the inner parameters.
            Param functionBody = new Param();
            functionBody.Add("body", body);

            Param param = new Param();
            param.Add("functionName", funcName);
            param.Add("functionBody", functionBody);

            // Uses POSTFunction rather than POST, with the whole nested Param passed through
            // GetValue().
            return BackendConnecter.GetInstance.POSTFunction<SortedList>(ServerInfo.PATH_F007F164, ApiType.InvokeFunction, param.GetValue());
        }

        public async void InvokeFunction(string funcName, Param body, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendInvokeFunctionRequestAsync(funcName, body).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }
    }
}
