/*
 * Serves a view plus POST endpoints that list, read, create or update, and delete rows of the
 * variable table, which holds keyed settings grouped by system_type. Every read skips rows flagged
 * as deleted. Each endpoint wraps its work in an ApiResult: code 0000 on success, or 9999 with a
 * generic message on any exception, logged with the controller and action names. SaveVariable can
 * also store an uploaded image under wwwroot/img and record the generated file name as the
 * variable's value.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Threading.Tasks;
using Backend.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using NPOI.OpenXmlFormats.Dml;
using Repository.BackendRepository.Interface;
using Microsoft.Extensions.Logging;

namespace Backend.Controllers
{
    public class VariableController : MybaseController<VariableController>
    {
        private readonly IBackendRepository backendRepository;
        /// <summary>
        /// Built from the process working directory, so the image folder moves if the app starts
        /// from somewhere else.
        /// </summary>
        private string variableFilePath = "";

        public VariableController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;

            variableFilePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "img");
        }

        public IActionResult Index()
        {            
            return View();
        }

        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> SystemTypeList()
        {
            var apiResult = new ApiResult<List<KeyValue>>();
            try
            {
                // Both Name and Value carry the type text, and DISTINCT collapses the many
                // variables that share a type into one entry.
                var dsql = @"SELECT DISTINCT system_type as Name, system_type as Value
                                FROM variable v
                                WHERE v.deleted = 0
                                ORDER BY v.system_type";
                var apiReturn = await backendRepository.GetAllAsync<KeyValue>(dsql);
                apiResult.Code = "0000";
                apiResult.Data = apiReturn;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<List<VariableInfo>>> VariableInfoList(PostVariableInfoFilter post)
        {
            var apiResult = new ApiResult<List<VariableInfo>>();
            try
            {
                var where_clause = "deleted = 0";
                // The condition is added only for a non-empty type. The SystemType parameter is
                // still passed but goes unused when the type is null or empty, and then every type
                // is returned.
                if (!string.IsNullOrEmpty(post.SelectedSystemType)) { where_clause += " AND system_type = @SystemType"; }
                // Ordered by type and then by priority, so each group's variables come out in
                // priority order.
                var apiReturn = await backendRepository.GetAllAsync<VariableInfo>("variable", where_clause, new { SystemType = post.SelectedSystemType }, "system_type, system_priority");
                apiResult.Code = "0000";
                apiResult.Data = apiReturn;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<VariableInfo>> GetOneVariable(int id)
        {
            var apiResult = new ApiResult<VariableInfo>();
            try
            {
                var where_clause = "deleted = 0 AND id = @Id";
                // An unknown or deleted id still reports 0000; Data then carries whatever
                // GetOneAsync returns for no match.
                var apiReturn = await backendRepository.GetOneAsync<VariableInfo>("variable", where_clause, new { Id = id });
                apiResult.Code = "0000";
                apiResult.Data = apiReturn;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<string>> SaveVariable([FromForm] VariableInfo post) 
        {
            var apiResult = new ApiResult<string>();
            try
            {
                var where_clause1 = "deleted = 0 AND id = @Id";
                // Whether a non-deleted row with this id exists decides below between an insert
                // and an update.
                var apiReturn = await backendRepository.GetOneAsync<VariableInfo>("variable", where_clause1, new { Id = post.id });
                // Guid.Empty marks that no image was stored, so the value column falls back to the
                // posted system_value.
                Guid imgFileName = Guid.Empty;
                if (post.file != null)
                {
                        // A fresh GUID names the file, so the uploaded file's own name never
                        // reaches the disk and repeated uploads do not overwrite each other.
                        imgFileName = Guid.NewGuid();
                        string strFileName = imgFileName + "." + post.extName;
                        // Rejects an extension that is outside the image list (compared
                        // case-insensitively) or that contains characters invalid in a file name.
                        // For example, PNG passes and is saved as <guid>.PNG, while exe throws.
                        if (strFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Array.IndexOf(new[] { "jpg", "jpeg", "png", "gif", "bmp", "webp" }, (post.extName ?? "").ToLowerInvariant()) < 0)
                        {
                            throw new ArgumentException("Invalid file extension.", nameof(post.extName));
                        }
                        string fileFullPath = Path.Combine(variableFilePath, strFileName);
                        // As a second check, the resolved file must sit directly inside the image
                        // folder, compared ordinally after trailing separators are trimmed.
                        if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(fileFullPath)), Path.GetFullPath(variableFilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.Ordinal))
                        {
                            throw new ArgumentException("Invalid file extension.", nameof(post.extName));
                        }
                        // The folder is created on demand, so the first upload works even before
                        // it exists.
                        if (!Directory.Exists(variableFilePath))
                        {
                            Directory.CreateDirectory(variableFilePath);
                        }

                        using (FileStream fs = new FileStream(fileFullPath, FileMode.Create))
                        {
                            post.file.CopyTo(fs);
                        }
                }
                if (apiReturn == null)
                {
                    // The insert path records the creator, while the update path sets updated_by
                    // and a formatted updated_at instead.
                    var dsql = new Dictionary<string, object>
                                                 {
                                                 {"@system_type", post.System_type},
                                                 {"@system_key", post.System_key},
                                                 {"@system_value", imgFileName != Guid.Empty ? imgFileName.ToString() + "." + post.extName : post.system_value},
                                                 {"@system_remark", post.system_remark},
                                                 {"@system_priority", post.system_priority},
                                                 {"@system_parent_id", post.system_parent_id},
                                                 {"@created_by", myUserInfo.Userinfo_guid},
                                             };
                    await this.backendRepository.AddOneByCustomTable(dsql, "variable");

                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                    return apiResult;
                }
                else
                {
                    // Updates target the stored row's id, taken from the database lookup rather
                    // than from the request, and leave created_by untouched.
                    var dsql = new Dictionary<string, object>
                                                 {
                                                 {"@system_type", post.System_type},
                                                 {"@system_key", post.System_key},
                                                 {"@system_value", imgFileName != Guid.Empty ? imgFileName.ToString() + "." + post.extName : post.system_value},
                                                 {"@system_remark", post.system_remark},
                                                 {"@system_priority", post.system_priority},
                                                 {"@system_parent_id", post.system_parent_id},
                                                 {"@updated_by", myUserInfo.Userinfo_guid},
                                                 {"@updated_at",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},
                                             };
                    await this.backendRepository.UpdateOneByCustomTable(dsql, "variable", "id=" + apiReturn.id.ToString());

                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
            }
            catch(Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The posted model is logged alongside the message to show which input failed.
                string dataJson = System.Text.Json.JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + dataJson);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneVariable(int id)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                var where_clause1 = "deleted = 0 AND id = @Id";
                // Existence is checked first, so a missing or already deleted id gives 9998
                // instead of reaching DeleteOne.
                var apiReturn = await backendRepository.GetOneAsync<VariableInfo>("variable", where_clause1, new { Id = id });
                if (apiReturn == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該系統變數";
                    return apiResult;
                }
                await backendRepository.DeleteOne(id.ToString(), "variable", "id");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";

            }
            catch(Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The id is logged before the message so the failing row can be identified.
                Logger.LogError("【" + controllerName + "/" + actionName + "】id=" + id.ToString());
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }
    }
}
