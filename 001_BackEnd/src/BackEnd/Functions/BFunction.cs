/*
 * Lists server-side functions and invokes one by name with a Param body, forwarding each call
 * straight to Backend.NewFunctions.Function.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class BFunction : Singleton<BFunction>
    {
        public BackendReturnObject GetFunctionList()
            => Backend.NewFunctions.Function.GetFunctionList();

        public void GetFunctionList(Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Function.GetFunctionList(callback => backendCallback(callback));

        /// <summary>
        /// funcName and body reach InvokeFunction unchanged, and the callback overload relays its
        /// result as is.
        /// </summary>
        public BackendReturnObject InvokeFunction(string funcName, Param body)
            => Backend.NewFunctions.Function.InvokeFunction(funcName, body);

        public void InvokeFunction(string funcName, Param body, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Function.InvokeFunction(funcName, body, callback => backendCallback(callback));
    }
}
