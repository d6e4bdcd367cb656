/*
 * Handles sign-in, sign-out and password reset for the back end. Sign-in loads the user by
 * account, hashes the submitted password with EDFunction's SHA-256 helper and compares it to the
 * stored value. On a match it stores the AES-encrypted account in session under "MyAccount", which
 * MybaseController decrypts before every action to decide whether the caller is logged in.
 * Password reset finds a non-deleted user by email, generates a random 8-character password and
 * writes its hash to that user's row. Sign-out clears the whole session.
 */
using Backend.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Repository.BackendRepository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Backend.Controllers
{
    public class LoginController : Controller
    {
        private readonly ILogger<LoginController> logger;

        private readonly IUserInfoRepository userInfoRepository;
        public LoginController(ILogger<LoginController> logger,
            IUserInfoRepository userInfoRepository
            )
        {
            this.logger = logger;

            this.userInfoRepository = userInfoRepository;
        }

        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> IndexAsync(LoginViewModel login)
        {
            // A failed model validation re-renders the form without touching the repository.
            if (!ModelState.IsValid)
            {
                return View();
            }

            //登入判斷
            UserInfo user = null;
            EDFunction edFunction = new EDFunction();
            try
            {
                user = await userInfoRepository.GetOneByAccountAsync<UserInfo>(login.Account);
                // An unknown account and a wrong password set the same message, so the page does
                // not say which check failed.
                if (user == null)
                {
                    ViewBag.errMsg = "帳號或密碼輸入錯誤";
                    return View();
                }

                // The same hashing helper writes passwords in ForgotPasswordAsync, so a stored
                // hash and a freshly hashed input match only when the plain texts match; any
                // non-zero Compare result counts as a mismatch.
                string password = edFunction.GetSHA256Encryption(login.Password);
                if (String.Compare(user.Password, password) != 0)
                {
                    ViewBag.errMsg = "帳號或密碼輸入錯誤";
                    return View();
                }
            }
            catch (Exception ex)
            {
                ViewBag.ErrMsg = "系統內部錯誤，請聯絡管理者。";

                // Only the account is serialized into the log, never the submitted password.
                string logLoginInfo = JsonSerializer.Serialize(new { login.Account });
                logger.LogError("【Login/Index - 登入資訊】" + logLoginInfo);
                logger.LogError("【Login/Index】" + ex.Message);
                return View();
            }
            // Reached only after both checks pass; the encrypted account is what marks the session
            // as logged in.
            HttpContext.Session.SetString("MyAccount", edFunction.AESEncrypt(user.Account));
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// 登出
        /// </summary>
        /// <returns></returns>
        public IActionResult SignOut()
        {
            // Clearing the session removes "MyAccount", so the next request to a
            // MybaseController-derived controller is sent back to the login page.
            HttpContext.Session.Clear();
            return RedirectToAction("Index", "Login");
        }

        /// <summary>
        /// 忘記密碼
        /// </summary>
        /// <returns></returns>
        public IActionResult ForgotPassword()
        {
            return View("~/Views/Login/ForgotPassword.cshtml");
        }

        /// <summary>
        /// 忘記密碼
        /// </summary>
        /// <param name="forgot"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> ForgotPasswordAsync(ForgotPasswordViewModel forgot)
        {
            if (!ModelState.IsValid)
            {
                return View();
            }

            // Parameterized filter that matches only rows with deleted = 0 for the given email.
            string where = "deleted = @Deleted AND email = @Email"; //查詢條件
            object param = new
            {
                @Deleted = 0,
                @Email = forgot.Email
            };

            UserInfo user = await userInfoRepository.GetOneAsync<UserInfo>("userinfo", where, param);
            if (user == null)
            {
                ViewBag.errMsg = "查無此信箱";
                return View();
            }

            //隨機產生密碼
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789";
            // Repeat yields 8 copies of the 55-character alphabet, and each copy contributes one
            // character at a random index from RandomNumberGenerator. The alphabet leaves out I,
            // O, i, l, o, 0 and 1.
            string password = new string(Enumerable.Repeat(chars, 8)
            .Select(s => s[RandomNumberGenerator.GetInt32(chars.Length)])
            .ToArray());

            //使用 sha256 加密
            EDFunction edFunction = new EDFunction();
            string encryptPassword = edFunction.GetSHA256Encryption(password);

            //更新使用者密碼
            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                {"@password", encryptPassword },
                { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
            };
            // Sets the new hash and a local-time updated_at on the row whose userinfo_guid
            // matches, then returns to the login page.
            await userInfoRepository.UpdateOneByCustomTable(dict, "userinfo", $"userinfo_guid='{user.Userinfo_guid}'");
            return RedirectToAction("Index", "Login");
        }
    }
}
