/*
 * Manages emergency response groups and their members. A group is a row of the shared variable
 * table with system_type 'grouping', tied to a disaster through system_parent_id and ordered by
 * system_priority; a member is an emergency_member row whose grouping column holds a group's
 * variable id and whose department matches a department entry's system_value. Actions list
 * departments, create or rename groups, list, fetch and delete them, and create, update, fetch and
 * delete members. Each data action catches its own exceptions and returns code "0000" on success
 * or "9999" with a generic message after logging the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Backend.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Repository.BackendRepository.Interface;
using static Backend.Models.Emergency_member;

namespace Backend.Controllers
{
    public class EmergencyGroupingController : MybaseController<EmergencyGroupingController>
    {
        private readonly IBackendRepository backendRepository;
        public EmergencyGroupingController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }

        public IActionResult Index()
        {
            return View();
        }

        //獲取該資料庫內的人員部門
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> Getdepartlist()
        {
            // Supplies department choices: Value is the system_value that a member's department
            // column stores and that the contact queries join on, and Name is its system_key.
            var apiResult = new ApiResult<List<KeyValue>>();
            var data = new List<KeyValue>();
            try
            {
                var sqlstr = @"select system_value as Value, system_key as Name from variable a where a.system_type = 'department' and a.deleted = 0";
                data = await backendRepository.GetAllAsync<KeyValue>(sqlstr, null);
                apiResult.Code = "0000";
                apiResult.Data = data;
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }

            return apiResult;
        }

        /// <summary>
        /// An id of 0 inserts a new group; any other id renames and re-prioritises the existing
        /// variable row with that id.
        /// </summary>
        [HttpPost] //儲存組別 
        public async Task<ApiResult<string>> SaveGrouping(SaveGrouping post)
        {  
            //我們在此return 的型態因為不是直接回傳string ，因此若有需要更動此型態回傳給前端
            var apiResult = new ApiResult<string>();
                //從組別組中取得排名Max數，統一用搜尋後 最大數＋１
            try
            {
                if (post.id == 0)
                {
                    // Takes the first value of a descending sort, which is the highest grouping
                    // system_value, deleted rows included, and adds one; with existing values 1, 2
                    // and 5 the new group gets 6.
                    var systemValue = await backendRepository.GetOneAsync<int>(
                             @"select td.system_value from variable td where td.system_type = 'grouping' order by td.system_value desc"
                         , null);
                    var mysystemValue = systemValue + 1;
                    // system_parent_id stores the disaster, which is what GetGroupingList filters
                    // on; the remark is the same fixed text for every group.
                    var data = new Dictionary<string, object>()
                     {
                            {"@system_type",   "grouping"},
                            {"@system_key",  post.name},
                            {"@system_value",  mysystemValue},
                            {"@system_remark", "急救編組"},
                            {"@system_priority",post.priority },
                            {"@system_parent_id",post.disaster },

                     };
                    await backendRepository.AddOneByCustomTable(data, "variable");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    // Only the name and priority change on update; the disaster link and
                    // system_value stay as they were created.
                    var data = new Dictionary<string, object>()
                        {
                            {"@system_key",  post.name },
                            {"@system_priority", post.priority},
                        };
                    // post.id forms the where clause, so only the row with that id is updated.
                    await backendRepository.UpdateOneByCustomTable(data, "variable", $" id = {post.id}");
                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";

                }

            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var postStr = System.Text.Json.JsonSerializer.Serialize(post);
                // The posted group is logged as JSON so the failing input appears next to the
                // error.
                Logger.LogError($"【{controllerName}/{actionName}】" + postStr);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
        /// <summary>
        /// Lists the members of one group, using the same joins as the contact list but with
        /// grouping_name and department_name aliases to fit Emergency_member_table, and wraps the
        /// result under a data property.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Emergency_member_table(int grouping)
        {
            var data = new List<Emergency_member_table>();
            var apiResult = new ApiResult<List<Emergency_member_table>>();
            try
            {
                 data = await backendRepository.GetAllAsync<Backend.Models.Emergency_member_table>(
                                  $@"
                    select  v.system_key grouping_name,va.system_key department_name,* from emergency_member em left join variable v on em.grouping = v.id
                    left join (select * from variable vs where vs.system_type = 'department' and vs.deleted = 0) va on va.system_value = em.department
                    where em.grouping = {grouping} and em.deleted = 0"     
                    , null
                );
                apiResult.Code = "0000";
                apiResult.Data = data;

            }
            catch(Exception e){
                //錯誤處理
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);

            }
            var result = Json(new { data = apiResult });

            return result;
        }

        [HttpPost]
        public async Task<ApiResult<List<KeyValueID>>> GetGroupingList(int system_parent_id)
        {
            var apiResult = new ApiResult<List<KeyValueID>>();
            var data = new List<KeyValueID>();
            try
            {
                // Only undeleted groups of the given disaster are returned, lowest system_priority
                // first; value carries system_value and id the row id used by the other group
                // actions.
                var sqlstr = $@"select id, system_key as name,system_value as value from variable where deleted = 0 and system_parent_id = {system_parent_id} and system_type = 'grouping' order by system_priority";
                //取得排名列表
                data = await backendRepository.GetAllAsync<KeyValueID>(sqlstr, null);
                apiResult.Data = data;
                apiResult.Code = "0000";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + system_parent_id.ToString());
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }

            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<SaveGrouping>> GetOneGrouping(int selectgroupid)
        {
            var apiResult = new ApiResult<SaveGrouping>();
            try
            {
                // Returns the fields in SaveGrouping shape, so posting them back to SaveGrouping
                // takes the update branch because id is not 0.
                var sqlstr = $@"select v.system_priority as priority,v.system_key as name,id from variable v where id = {selectgroupid} and deleted = 0";
                var data = await backendRepository.GetOneAsync<SaveGrouping>(sqlstr, null);
                apiResult.Data = data;
                apiResult.Code = "0000";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + selectgroupid.ToString());
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }

            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<string>> DeleteOne(int selectgroupid)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                // Only the variable row is passed to DeleteOne; members whose grouping points at
                // it are not changed by this action.
                await backendRepository.DeleteOne(selectgroupid.ToString(), "variable", "id");
                apiResult.Msg = "刪除成功";
                apiResult.Code = "0000";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + selectgroupid.ToString());
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// A null emergency_member_guid inserts a member under a new Guid with created_by set to
        /// the current user; otherwise the member with that guid is updated.
        /// </summary>
        [HttpPost] //儲存人員 
        public async Task<ApiResult<string>> SaveMember(Emergency_member post)
        {
            //我們在此return 的型態因為不是直接回傳string ，因此若有需要更動此型態回傳給前端
            var apiResult = new ApiResult<string>();
            try
            {
                if (post.emergency_member_guid == null)
                {
                    var data = new Dictionary<string, object>()
                     {
                            {"@emergency_member_guid", Guid.NewGuid()},
                            {"@grouping",            post.grouping},
                            {"@full_name",           post.full_name},
                            {"@department",          post.department },
                            {"@phone",               post.phone},
                            {"@lineid",              post.lineid},
                            {"@email",               post.email},
                            {"@created_by",          myUserInfo.Userinfo_guid},
                     };
                    await backendRepository.AddOneByCustomTable(data, "emergency_member");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";

                }
                else
                {
                    // The update records who changed the row and when, as local time text in
                    // yyyy-MM-dd HH:mm:ss form; the guid itself is not among the updated columns.
                    var data = new Dictionary<string, object>()
                         {
                            {"@grouping",   post.grouping},
                            {"@full_name",  post.full_name},
                            {"@department",  post.department},
                            {"@phone",       post.phone},
                            {"@lineid",      post.lineid},
                            {"@email",       post.email},
                            {"@updated_by",   myUserInfo.Userinfo_guid},
                            {"@updated_at",  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}
                         };
                    // Doubling single quotes keeps the guid text inside the quoted literal of the
                    // where clause; for example ab'c becomes ab''c.
                    var memberGuid = post.emergency_member_guid.ToString().Replace("'", "''");
                    await backendRepository.UpdateOneByCustomTable(data, "emergency_member", $"emergency_member_guid = '{memberGuid}'");
                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";

                }

            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var postStr = System.Text.Json.JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postStr);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<Emergency_member>> GetOneMember(string guid)
        {
            var apiResult = new ApiResult<Emergency_member>();
            try
            {
               // The whole row comes back as Emergency_member, including emergency_member_guid, so
               // posting it back to SaveMember takes the update branch.
               var data = await backendRepository.GetOneAsync<Models.Emergency_member>(
                    "emergency_member"
                    , "emergency_member_guid = @guid"
                    , new { guid = guid }, "");
                apiResult.Data = data;
                apiResult.Code = "0000";
            }
            catch (Exception e)
            {
                // 錯誤把 guid 輸出
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }


        [HttpPost]
        public async Task<ApiResult<string>> DeletedOneMember(string guid)
        {
            //被呼叫的前端要寫try catch
            var apiResult = new ApiResult<string>();
            try
            {
                // Members are matched by their guid column, the same key SaveMember uses for
                // updates.
                await backendRepository.DeleteOne(guid, "emergency_member", "emergency_member_guid");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
    }

}
