/*
 * Lists the server functions that are registered and invokes one by name, with a synchronous and a
 * callback-based form of each. Each public method builds a SignedRequest through a private helper
 * and passes it to the shared request sender. The typed return objects read the result: one gives
 * the function names as strings, the other gives the invocation's return text and can parse that
 * text once into JSON. Both return objects give an empty or null result when the response failed.
 */
using System;
using System.Collections.Generic;
using DebugLogging;
using BackEnd.Utils;
using LitJson;
using BackendRequests;
using ApiRequests;
using Api;
using RequestBuilders;

namespace BackEnd.Functions
{
    public class FunctionFunctions : Singleton<FunctionFunctions>
    {
        /// <summary>
        /// 등록된 함수들을 불러옴
        /// </summary>
        private SignedRequest GetFunctionListParam()
        {
            // The list call takes no URL arguments, so null is passed as the argument array.
            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetFunctionList, null);
        }
        public class BackendFunctionListReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Reads the "function" array from GetJson rather than from the unmarshalled data and
            /// stringifies each element. A failed response gives an empty list; an exception
            /// partway through is logged and the names gathered so far are returned.
            /// </summary>
            public List<string> GetReturnValueByFunctionList()
            {
                List<string> returnFunctionList = new List<string>();

                try
                {
                    if (IsSuccess() == false) { return returnFunctionList; }

                    JsonData jdFunctionList = GetJson()["function"];

                    for (int i = 0; i < jdFunctionList.Count; i++)
                    {
                        returnFunctionList.Add(jdFunctionList[i].ToString());
                    }

                }
                catch (Exception e)
                {
                    Logger.LogMessage(e.Message);
                }

                return returnFunctionList;
            }
        }

        /// <summary>
        /// 등록된 함수들을 불러옴, 동기
        /// </summary>
        public BackendFunctionListReturnObject GetFunctionList()
        {
            return Backend.GetRequestSender().SendRequest<BackendFunctionListReturnObject>(GetFunctionListParam(), true);
        }

        /// <summary>
        /// 등록된 함수들을 불러옴, 비동기
        /// </summary>
        public void GetFunctionList(Backend.BackendCallback<BackendFunctionListReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendFunctionListReturnObject>(GetFunctionListParam(), backendCallback, true);
        }


        /// <summary>
        /// Nests the caller's body under "body" inside "functionBody". For example, funcName "A"
        /// gives {functionName: "A", functionBody: {body: ...}}. An exception while building
        /// becomes a 400 BadRequestException error request, so callers always receive a request to
        /// send and never an exception.
        /// </summary>
        private SignedRequest InvokeFunctionParam(string funcName, Param body)
        {
            ApiRequest action = EndpointRegistry.InvokeFunction;
            try
            {
                Param functionBodyParams = new Param();
                functionBodyParams.Add("body", body);

                Param Params = new Param();

                Params.Add("functionName", funcName);
                Params.Add("functionBody", functionBodyParams);

                return RequestFactory.CreateFunctionRequest<System.Collections.SortedList>(action, Params.GetValue());
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(action, (int)System.Net.HttpStatusCode.BadRequest, "BadRequestException", e.Message);
            }
        }
        public class BackendInvokeFunctionReturnObject : BackendReturnObject
        {
            string _cacheFunctionResult = string.Empty;
            /// <summary>
            /// Replaces each literal backslash-n pair in the return value with a real newline, so
            /// "a\\nb" becomes "a", then a newline, then "b". The result is cached, but an empty
            /// result is recomputed on each call, and a failed response returns "" without caching.
            /// </summary>
            public string GetReturnValueByUnmarshall()
            {
                if(IsSuccess() == false) { return string.Empty; }
                
                if(string.IsNullOrEmpty(_cacheFunctionResult))
                {
                    _cacheFunctionResult = GetReturnValue().Replace("\\n", "\n");
                }

                return _cacheFunctionResult;
            }

            JsonData _cacheJsonData;
            /// <summary>
            /// Parses the newline-restored text once and reuses the JsonData afterwards. A failed
            /// response returns null.
            /// </summary>
            public LitJson.JsonData GetReturnValueToJSONByUnmarshall()
            {
                if (IsSuccess() == false) { return null; }

                if (_cacheJsonData == null)
                {
                    _cacheJsonData = LitJson.JsonMapper.ToObject(GetReturnValueByUnmarshall());
                }

                return _cacheJsonData;
            }
        }

        /// <summary>
        /// function 실행
        /// </summary>
        public BackendInvokeFunctionReturnObject InvokeFunction(string funcName, Param body)
        {
            return Backend.GetRequestSender().SendRequest<BackendInvokeFunctionReturnObject>(InvokeFunctionParam(funcName, body), true);
        }

        /// <summary>
        /// function 실행, 비동기
        /// </summary>
        public void InvokeFunction(string funcName, Param body, Backend.BackendCallback<BackendInvokeFunctionReturnObject> backendCallback)
        {
            // Builds the same request as the synchronous overload; the result goes to
            // backendCallback instead of being returned.
            Backend.GetRequestSender().SendRequestAsync<BackendInvokeFunctionReturnObject>(InvokeFunctionParam(funcName, body), backendCallback, true);
        }
    }
}
