/*
 * Serves the account and role management screens. Each action reads or writes the userinfo, role,
 * role_auth and auth_page tables through the injected IBackendRepository and wraps the outcome in
 * an ApiResult. Its Code is "0000" on success, a 99xx code when a rule blocks the request, or
 * "9999" when any exception escapes. The write actions share one order: look up the target row,
 * return early with an error code if it is missing or a rule forbids the change, then write and
 * set the success message. The current user's guid (myUserInfo), Logger, controllerName and
 * actionName come from the base controller. A posted Id of "0" makes the save actions insert
 * instead of update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Backend.Models;
using Microsoft.AspNetCore.Mvc;
using Repository.BackendRepository.Interface;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Security.Cryptography;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Backend.Controllers
{
    /// <summary>
    /// Inherits logging and current-user context from MybaseController, which is parameterised with
    /// this controller type.
    /// </summary>
    public class UserInfoController : MybaseController<UserInfoController>
    {
        private readonly ILogger<UserInfoController> _logger;
        /// <summary>
        /// The only path to the database in this controller. Actions pass either a full SQL string
        /// or a table name plus a WHERE fragment, and bind values through anonymous objects or
        /// @-keyed dictionaries.
        /// </summary>
        private readonly IBackendRepository backendRepository;

        /// <summary>
        /// ASP.NET Core dependency injection supplies both dependencies when it builds the
        /// controller for a request.
        /// </summary>
        public UserInfoController(
            ILogger<UserInfoController> logger,
            IBackendRepository backendRepository)
        {
            _logger = logger;
            this.backendRepository = backendRepository;
        }

        /// <summary>
        /// Returns the default view for the management page; the actions below return ApiResult
        /// objects instead of views.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 取得帳號列表
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<UserManagerList>>> UserManagerList()
        {
            ApiResult<List<UserManagerList>> apiResult = new ApiResult<List<UserManagerList>>();
            List<UserManagerList> UserList = new List<UserManagerList>();
            try
            {
                // The LEFT JOIN keeps users whose role is missing or soft-deleted; for them
                // Role_full_name and layer come back null. The newest accounts come first.
                var sqlCommand = @"SELECT A.userinfo_guid, A.full_name, B.full_name AS 'Role_full_name', A.email, A.phone, A.created_at,A.Account ,B.layer
                                   FROM userinfo A
                                   LEFT JOIN role B ON A.role_guid=B.role_guid AND B.deleted='0' 
                                   WHERE A.deleted = 0
                                   ORDER BY A.created_at DESC";
                // The parameter object is null because the query binds no values.
                var list = await backendRepository.GetAllAsync<UserManagerList>(sqlCommand, null);
                UserList = list;

                apiResult.Code = "0000";
                apiResult.Data = UserList;
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, yields Code 9999 with Data left unset.
                // Only ex.Message is logged, so the stack trace is not written.
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 取得角色列表
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<RoleManagerList>>> RoleManagerList(int post)
        {

            ApiResult<List<RoleManagerList>> apiResult = new ApiResult<List<RoleManagerList>>();
            List<RoleManagerList> RoleList = new List<RoleManagerList>();
            try
            {
                string sql = "";
                // Only the value 1 narrows the list to roles with layer = 1; 0, 2 or any other
                // number returns every non-deleted role. The appended fragment is a fixed literal,
                // so the request value only picks between two fixed SQL texts.
                if (post == 1)
                {
                    sql = "and A.layer = 1 ";
                }
                var sqlCommand = $@"SELECT *
                                   FROM role A
                                   WHERE A.deleted = 0 {sql}
                                   ORDER BY A.created_at DESC";

                var list = await backendRepository.GetAllAsync<RoleManagerList>(sqlCommand, null);
                RoleList = list;

                apiResult.Code = "0000";
                apiResult.Data = RoleList;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 編輯使用者 / 新增使用者
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveUser(SaveUserManager post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            UserInfo data = null;
            try
            {
                // Id doubles as the insert/update switch. If a row is found by guid, the user is
                // edited; if no row is found and Id is "0", a user is created; if no row is found
                // and Id is anything else, 9998 is returned.
                var getData = await backendRepository.GetOneAsync<UserInfo>("userinfo", "userinfo_guid = @Guid", new { Guid = post.Id });
                data = getData;

                if (data == null) //新增
                {
                    //先判斷guid是不是存在的資料
                    if (post.Id != "0")
                    {
                        apiResult.Code = "9998";
                        apiResult.Msg = "查無該使用者。";
                        return apiResult;
                    }

                    // 是新增
                    var exist = await backendRepository.HasExistsWithGuid(post.Account, "userinfo", "account");
                    if (exist)
                    {
                        apiResult.Code = "9986";
                        apiResult.Msg = "該帳號已被註冊，請重新輸入";
                        return apiResult;
                    }
                    #region 寄送通知email
                    // 產生亂數密碼
                    EDFunction model = new EDFunction();
                    // Builds an 8-character password, drawing each character independently with
                    // RandomNumberGenerator.GetInt32 from a 55-character alphabet: 24 upper-case
                    // letters, 23 lower-case letters and the digits 2 to 9. The alphabet leaves
                    // out I, O, i, l, o, 0 and 1, which gives 55^8, about 8.4e13, possible
                    // passwords.
                    String random_password = new string(Enumerable.Repeat("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789", 8).Select(s => s[RandomNumberGenerator.GetInt32("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789".Length)]).ToArray());
                    // The value returned by GetSHA256Encryption, not random_password itself, is
                    // what goes into @Password; the plain password stays in this method's locals.
                    string pass = model.GetSHA256Encryption(random_password);
                    #endregion

                    // The new user's key is generated here, because post.Id is "0" on this path
                    // and cannot serve as a key.
                    Guid userinfo_guid = System.Guid.NewGuid();
                    Dictionary<string, Object> _p = new Dictionary<string, Object>();
                    _p = new Dictionary<string, Object>
                    {
                       { "@userinfo_guid", userinfo_guid },
                       { "@Full_name", post.Name },
                       { "@Email", post.Email },
                       { "@Account", post.Account },
                       { "@Password", pass },
                       { "@Role_guid", post.RoleId },
                       { "@Phone", post.Phone },
                       { "@created_by", myUserInfo.Userinfo_guid }
                    };

                    // The row is inserted before the website_url lookup, so an exception in the
                    // lookup reaches the 9999 handler after the user already exists.
                    await backendRepository.AddOneByCustomTable(_p, "userinfo");

                    #region 寄送通知email

                    // Reads the site URL stored under website_config in the variable table, to
                    // place a link beside the new password in the notification text.
                    var sqlSearch = @"system_type = 'website_config' AND system_key = 'website_url'"; // website_url

                    var note = await backendRepository.GetOneAsync<Variable>("variable", sqlSearch, null);
                    Variable Message = note;
                    // If the lookup returns null, reading system_value throws, and the caller gets
                    // 9999 even though the user row was already inserted.
                    var tQuoContent = "您的新密碼為：" + random_password + "\r\n                                        <br>立即前往：<a href='" + Message.system_value + "' target='_blank'>" + Message.system_value + "</a>";
                    #endregion

                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";
                    return apiResult;
                }
                else
                {
                    var isRole = new Dictionary<string, Object>();
                    byte boolIsRole = 0;             
                    // Reads the layer of the role being assigned; the guard below reacts only when
                    // this is 1.
                    boolIsRole = await backendRepository.GetOneAsync<byte>("select layer from role where role_guid = @RoleId", new { RoleId = post.RoleId });
                    // Collects the layer-0 role names held by other non-deleted users. Excluding
                    // post.Id means the user being edited does not count toward keeping a layer-0
                    // holder.
                    var hasAdmin = await backendRepository.GetAllAsync<string>("select r.full_name from userinfo u\r\n                    left join role r on u.role_guid = r.role_guid\r\n                    where r.layer = 0 and u.deleted = 0 and u.userinfo_guid != @Guid", new { Guid = post.Id });
                    // Refuses an edit that would leave no layer-0 user. Example: user A is the
                    // only account with a layer-0 role; saving A with a layer-1 role finds
                    // hasAdmin empty and boolIsRole 1, so 9998 is returned. A target role of layer
                    // 0, or of any layer other than 1, passes.
                    if (hasAdmin.Count == 0 && boolIsRole == 1)
                    {
                        apiResult.Code = "9998";
                        // The message starts with the name of a layer-0 role read from the role
                        // table, followed by a note that only one such account remains.
                        var haslevel0 = await backendRepository.GetOneAsync<string>($"select r.full_name from role r where r.layer = 0");
                        apiResult.Msg = haslevel0 + "-僅剩一位<br>故無法儲存";
                        return apiResult;
                    }

                    // An edit updates only name, email, role, phone and the audit fields; account
                    // and password keep their stored values. updated_at is a local-time string in
                    // yyyy-MM-dd HH:mm:ss form.
                    isRole = new Dictionary<string, Object>()
                    {
                        { "@Full_name", post.Name },
                       { "@Email", post.Email },
                       { "@Role_guid", post.RoleId },
                       { "@Phone", post.Phone },
                       { "@updated_by",  myUserInfo.Userinfo_guid },
                       { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}
                    };

                    await backendRepository.UpdateOneByCustomTable(isRole, "userinfo", "userinfo_guid='" + post.Id + "'");

                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";
                }

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";

                // On failure the serialized request is logged next to the exception message, so
                // the input that failed can be matched to the error.
                var jsonPost = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + jsonPost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }

        /// <summary>
        /// 取得一個帳號-使用在帳號編輯
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<SimpleUser>> GetOneUser(string guid)
        {
            ApiResult<SimpleUser> apiResult = new ApiResult<SimpleUser>();
            SimpleUser user = null;
            try
            {
                // A guid with no matching row is reported as 9998 with Data left null, rather than
                // as an exception.
                var query = await backendRepository.GetOneAsync<SimpleUser>("userinfo", "userinfo_guid = @Guid", new { Guid = guid });
                user = query;
                if (user == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該使用者。";
                    return apiResult;
                }

                apiResult.Code = "0000";
                apiResult.Data = user;

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】Guid=" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 刪除一個使用者
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneUser(string guid)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            SimpleUser data = null;
            try
            {
                // Checking for the row first lets an unknown guid return 9998 instead of reaching
                // DeleteOne.
                var getData = await backendRepository.GetOneAsync<SimpleUser>("userinfo", "userinfo_guid = @Guid", new { Guid = guid });
                data = getData;
                if (data == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該使用者。";
                    return apiResult;
                }

                //刪除一個使用者
                await backendRepository.DeleteOne(guid, "userinfo", "userinfo_guid");

                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】Guid=" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 編輯角色 / 新增角色
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveRole(PostRole post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            RoleManagerList data = null;
            try
            {
                // Uses the same Id switch as SaveUser, but reports an unknown non-"0" Id as 9994.
                var getData = await backendRepository.GetOneAsync<RoleManagerList>("role", "role_guid = @Guid", new { Guid = post.Id });
                data = getData;

                if (data == null) //新增
                {
                    //先判斷guid是不是存在的資料
                    if (post.Id != "0")
                    {
                        apiResult.Code = "9994";
                        apiResult.Msg = "查無該角色";
                        return apiResult;
                    }

                    // 是新增
                    Guid role_guid = System.Guid.NewGuid();
                    Dictionary<string, Object> _p = new Dictionary<string, Object>();
                    // A new role is given only its guid, name and creator; other columns, such as
                    // layer, are not set by this method.
                    _p = new Dictionary<string, Object>
                    {
                       { "@role_guid", role_guid },
                       { "@Full_name", post.Name },
                       { "@created_by", myUserInfo.Userinfo_guid }
                    };

                    await backendRepository.AddOneByCustomTable(_p, "role");

                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";
                    return apiResult;
                }
                else //修改
                {
                    // 更新角色
                    Dictionary<string, Object> _p = new Dictionary<string, Object>();
                    // An edit changes only the name and the audit fields; the role guid and layer
                    // are not touched.
                    _p = new Dictionary<string, Object>
                    {
                       { "@Full_name", post.Name },                       
                       { "@updated_by", myUserInfo.Userinfo_guid },
                       { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}
                    };

                    await backendRepository.UpdateOneByCustomTable(_p, "role", "role_guid='" + post.Id + "'");

                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";
                }

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";

                var jsonPost = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + jsonPost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }

        /// <summary>
        /// 取得一個角色-使用在角色編輯
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<SimpleRole>> GetOneRole(string guid)
        {
            ApiResult<SimpleRole> apiResult = new ApiResult<SimpleRole>();
            SimpleRole user = null;
            try
            {
                // Mirrors GetOneUser for the role table, but a missing row is reported with 9994.
                var query = await backendRepository.GetOneAsync<SimpleRole>("role", "role_guid = @Guid", new { Guid = guid });
                user = query;
                if (user == null)
                {
                    apiResult.Code = "9994";
                    apiResult.Msg = "查無該角色";
                    return apiResult;
                }

                apiResult.Code = "0000";
                apiResult.Data = user;

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】Guid=" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }


        /// <summary>
        /// 刪除一個角色
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneRole(string guid)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            SimpleRole data = null;
            try
            {

                var getData = await backendRepository.GetOneAsync<SimpleRole>("role", "role_guid = @Guid", new { Guid = guid }); 
                data = getData;
                if (data == null)
                {
                    // This action reports a missing role with 9998, whereas SaveRole, GetOneRole,
                    // SaveRoleAuth and DeleteOneRoleAuth use 9994.
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該角色";
                    return apiResult;
                }

                // 判斷是否已有帳號使用中
                // SQL語法
                string sqlSearchConditions = "deleted = 0 AND role_guid = @Guid";

                // A role still used by any non-deleted user cannot be deleted: one matching row is
                // enough to return 9997 and skip DeleteOne.
                var users = await backendRepository.GetAllAsync<UserInfo>("userinfo", sqlSearchConditions, new { Guid = guid });
                if (users.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "帳號管理中尚有帳號正在使用該角色，故無法刪除";
                    return apiResult;
                }

                await backendRepository.DeleteOne(guid, "role", "role_guid");

                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】Guid=" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 角色權限頁面 - 取得整份列表
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<RoleAuthList>>> RoleAuthList(PostRoleAuthFilter post)
        {

            ApiResult<List<RoleAuthList>> apiResult = new ApiResult<List<RoleAuthList>>();
            List<RoleAuthList> RoleList = new List<RoleAuthList>();
            try
            {
                // The INNER JOIN to auth_page drops grants whose AuthCode has no page row. The
                // LEFT JOINs keep grants whose role or building is missing or soft-deleted, with
                // null names. Only the selected role's grants are returned, newest first.
                var sqlCommand = $@"SELECT A.role_guid, A.AuthCode, B.full_name AS 'Role_full_name', C.AuthType, C.MainName, C.SubName, D.full_name AS 'Building_full_name', A.created_at
                                   FROM role_auth A
                                   LEFT JOIN role B ON A.role_guid=B.role_guid AND B.deleted=0
                                   INNER JOIN auth_page C ON A.AuthCode=C.AuthCode
                                   LEFT JOIN building D ON C.building_guid=D.building_guid AND D.deleted=0
                                   WHERE A.role_guid=@RoleId
                                   ORDER BY A.created_at DESC";

                var list = await backendRepository.GetAllAsync<RoleAuthList>(sqlCommand, new { RoleId = post.SelectedRoleId });
                RoleList = list;

                apiResult.Code = "0000";
                apiResult.Data = RoleList;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 取得角色尚未選取的頁面
        /// </summary>
        public async Task<ApiResult<List<AuthPage>>> GetRoleNotAuthPageList(PostRoleAuthFilter post)
        {

            ApiResult<List<AuthPage>> apiResult = new ApiResult<List<AuthPage>>();
            List<AuthPage> AuthPageList = new List<AuthPage>();
            try
            {
                // Without a selected role nothing is queried, and the call succeeds with an empty
                // list.
                if (!String.IsNullOrEmpty(post.SelectedRoleId))
                {
                    var sqlAnd = "";

                    // SelectedBuild "0" means all buildings. Any other value restricts both the
                    // outer list and the subquery to that building, with the value bound as
                    // @Build.
                    if (post.SelectedBuild != "0")
                    {
                        sqlAnd = " AND ap.building_guid = @Build";
                    }

                    // Lists pages of the chosen AuthType that the role does not yet have. The
                    // subquery collects the role's AuthCodes of that type (and that building, when
                    // filtered), and NOT IN removes them. Example: pages X, Y and Z of type T,
                    // with X already granted, gives Y and Z.
                    var sqlCommand = $" SELECT ap.AuthCode, ap.MainName, ap.SubName FROM auth_page ap\r\n                                    WHERE ap.AuthType=@AuthType \r\n                                    {sqlAnd}\r\n                                    AND ap.AuthCode NOT IN ( \r\n\t                                    SELECT ra.AuthCode FROM role_auth ra\r\n\t                                    LEFT JOIN auth_page ap ON ra.AuthCode = ap.AuthCode\r\n\t                                    WHERE ra.role_guid = @RoleId\r\n\t                                    {sqlAnd}\r\n\t                                    AND ap.AuthType=@AuthType\r\n                                     )";

                    // All three values are always passed; @Build is referenced only when sqlAnd
                    // was set above.
                    var list = await backendRepository.GetAllAsync<AuthPage>(sqlCommand, new { Build = post.SelectedBuild, AuthType = post.SelectedAuthType, RoleId = post.SelectedRoleId });
                    AuthPageList = list;
                }


                apiResult.Code = "0000";
                apiResult.Data = AuthPageList;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 角色權限-勾選新增
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveRoleAuth(PostSaveRoleAuth post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            RoleManagerList data = null;
            try
            {
                var getData = await backendRepository.GetOneAsync<RoleManagerList>("role", "role_guid = @Guid", new { Guid = post.SelectedRoleId });
                data = getData;
                if (data == null)
                {
                    apiResult.Code = "9994";
                    apiResult.Msg = "查無該角色";
                    return apiResult;
                }

                // An empty SaveCheckAuth inserts nothing and still reports success, and a null
                // list throws into the 9999 handler. Each AuthCode becomes its own role_auth row;
                // duplicates in the list, and codes the role already has, are sent to the insert
                // as they are.
                if (post.SaveCheckAuth.Count > 0)
                {
                    foreach (var AuthCode in post.SaveCheckAuth)
                    {
                        Dictionary<string, Object> _p = new Dictionary<string, Object>();
                        _p = new Dictionary<string, Object>
                        {
                           { "@role_guid", post.SelectedRoleId },
                           { "@AuthCode", AuthCode },                        
                           { "@created_by", myUserInfo.Userinfo_guid }
                        };

                        // Inserts run one at a time in list order, and this method opens no
                        // transaction. A failure part-way returns 9999 after the earlier inserts
                        // have already been issued.
                        await backendRepository.AddOneByCustomTable(_p, "role_auth");
                    }
                }                

                apiResult.Code = "0000";
                apiResult.Msg = "儲存成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";

                var jsonPost = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + jsonPost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }

        /// <summary>
        /// 刪除角色權限
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneRoleAuth(PostDeleteRoleAuth post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            RoleManagerList data = null;
            try
            {
                var getData = await backendRepository.GetOneAsync<RoleManagerList>("role", "role_guid = @Guid", new { Guid = post.RoleId });
                data = getData;
                if (data == null)
                {
                    apiResult.Code = "9994";
                    apiResult.Msg = "查無該角色";
                    return apiResult;
                }

                // Confirms the grant exists before removing it. A pair that is not there still
                // returns 0000, so repeating the delete also reports success.
                var authCode = await backendRepository.GetOneAsync<string>("SELECT AuthCode FROM role_auth WHERE role_guid = @RoleId AND AuthCode = @AuthCode", new { RoleId = post.RoleId, AuthCode = post.AuthCode });
                if (authCode != null)
                {
                    // The purge is given the table and a WHERE condition that names both the role
                    // and the AuthCode read back above, so only that single grant is targeted.
                    await backendRepository.PurgeOneByGuidWithCustomDBNameAndTable("role_auth", $"role_guid='{post.RoleId}' AND AuthCode='{authCode}'");
                }

                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";


                var jsonPost = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + jsonPost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

    }
}
