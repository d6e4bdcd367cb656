/*
 * A generic base controller whose OnActionExecuting runs before each action of a derived
 * controller, both to require a login and to record the call. It decrypts the session value
 * "MyAccount"; when that is empty, ajax requests get status 499 and other requests are redirected
 * to Login/Index. Otherwise it loads the user, reads the ShowView values their role grants, hands
 * both to views through ViewBag and writes a row to operation_back_log. The logger and
 * repositories come from the request's service provider, so derived constructors don't need to
 * supply them.
 */
using Backend.Models;
using Backend.Services.Implement;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Repository.BackendRepository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Backend.Controllers
{
    /// <summary>
    /// The self-referencing constraint lets each subclass get a logger typed to itself, e.g.
    /// ILogger&lt;NiagaraDataSynchronizeController&gt;.
    /// </summary>
    public class MybaseController<T> : Controller where T : MybaseController<T>
    {
        private ILogger<T> _logger;
        /// <summary>
        /// Resolved on first access and cached in _logger; yields null while HttpContext is null.
        /// </summary>
        protected ILogger<T> Logger
            => _logger = _logger ?? this.HttpContext?.RequestServices.GetService<ILogger<T>>();

        /// <summary>
        /// Both repositories are fetched from the request's services again on every access rather
        /// than stored.
        /// </summary>
        private IBackendRepository backendRepository => this.HttpContext?.RequestServices.GetService<IBackendRepository>();
        private IUserInfoRepository userInfoRepository => this.HttpContext?.RequestServices.GetService<IUserInfoRepository>();

        /// <summary>
        /// 服務
        /// </summary>
        public BackgroundService backgroundService;

        /// <summary>
        /// 使用者基本資訊
        /// </summary>
        protected MyUserInfo myUserInfo;

        public string controllerName;
        public string actionName;

        public string baseURL => this.HttpContext?.Request.Scheme + "://" + this.HttpContext?.Request.Host.ToString() + "/";

        public string main_system_type = "device_system_category_layer2";
        public string sub_system_type = "device_system_category_layer3";
        public string system_setting_type = "system_setting";

        #region 判斷是否登入，沒有登入跳轉至登入畫面
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Decrypts the account written at sign-in; an empty result means the request is not
            // logged in.
            EDFunction edFunction = new EDFunction();
            //判斷是否有登入，沒有轉向登入畫面
            string checkAccount = edFunction.AESDecrypt(HttpContext.Session.GetString("MyAccount"));

            #region 取得controller與action的名稱
            // The names are read before the login check, so derived actions can use them in their
            // own log messages.
            controllerName = ControllerContext.RouteData.Values["controller"].ToString();
            actionName = ControllerContext.RouteData.Values["action"].ToString();
            #endregion
            #region 
            //判斷是否為js中ajax的請求
            bool IsAjaxRequest = filterContext.HttpContext.Request.Headers["x-requested-with"] == "XMLHttpRequest";
            if (string.IsNullOrEmpty(checkAccount))
            {
                // Ajax requests get a bare 499 status instead of a redirect response.
                if (IsAjaxRequest)
                {
                    filterContext.HttpContext.Response.Clear();
                    // Setting Result stops the action from running.
                    filterContext.Result = new StatusCodeResult(499);
                    return;
                }

                //跳轉首頁
                filterContext.Result = new RedirectToRouteResult(
                new RouteValueDictionary
                {
                    { "controller", "Login" },
                    { "action", "Index" }
                });
                return;
            }
            #endregion

            //服務
            backgroundService = new BackgroundService(backendRepository);

            #region 使用者是否存在
            // Loads the user synchronously by the decrypted account.
            myUserInfo = userInfoRepository.GetMyUserInfoByAccount<MyUserInfo>(checkAccount);

            //取得顯示權限功能
            var auth = backendRepository.GetAllAsync<string>("select ap.ShowView from userinfo us\r\n            left join role_auth ra on ra.role_guid = us.role_guid\r\n            left join auth_page ap on ap.AuthCode = ra.AuthCode\r\n            where us.userinfo_guid = @Userinfo_guid", new { Userinfo_guid = myUserInfo.Userinfo_guid });
            // auth.Result blocks until the query finishes. The query follows userinfo to role_auth
            // by role_guid and then to auth_page by AuthCode; because both are left joins, a user
            // with no matching role rows still yields one row with a null ShowView.
            myUserInfo.ShowView = auth.Result;

            //把使用者訊息拋到每個View
            ViewBag.myUserInfo = myUserInfo;
            #endregion

            #region 把User的角色放到ViewBag中
            // The same ShowView list is exposed to views as ViewBag.role.
            ViewBag.role = auth.Result;
            #endregion
            #region 記錄行為-operation_back_log
            string parameterJson = JsonConvert.SerializeObject(filterContext.ActionArguments);
            // Actions without arguments serialize to "{}", which is stored as null.
            string parameter = parameterJson.CompareTo("{}") == 0 ? null : parameterJson;

            List<string> list = new List<string>
            {
                "ChangePassword"
            };

            // Any action whose name contains "ChangePassword" logs "{}" instead of its arguments,
            // keeping submitted password values out of the log.
            if (list.Any(x => actionName.Contains(x)))
            {
                parameter = "{}";
            }

            Dictionary<string, object> param = new Dictionary<string, object>();
            param = new Dictionary<string, object>()
            {
                {"@controller_name",controllerName},
                {"@action_name",actionName},
                {"@parameter",parameter},
                {"@created_by",myUserInfo.Userinfo_guid }
            };

            // The log row is skipped when the action is CompareData or the controller is
            // NiagaraDataSynchronize; every other action is logged.
            if (actionName != "CompareData" && controllerName != "NiagaraDataSynchronize")
            {
                backendRepository.InsertOperatorLog(param, "operation_back_log");
            }
            #endregion
        }
        #endregion
    }
}
