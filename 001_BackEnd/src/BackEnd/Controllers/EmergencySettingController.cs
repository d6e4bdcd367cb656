/*
 * Serves the JSON endpoints behind the emergency-setting page. They cover disasters, each
 * disaster's ordered major steps with a verification switch, the sub-settings under each step, and
 * the event and item records created when an event is run. Disasters, major steps and Verify
 * switches are all rows of the shared variable table, chained through system_parent_id (disaster,
 * then DisasterSetting step, then Verify row). Sub-settings live in emergency_setting, keyed by
 * emergency_guid, and point at their step through big_setting. Running an event inserts an
 * emergency_event; GetContentAndMakeItem then finds or creates one emergency_item per event and
 * sub-step, and NextStep records that item's outcome.
 */
using Backend.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Repository.BackendRepository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders.Physical;

namespace Backend.Controllers
{
    /// <summary>
    /// Logger, controllerName, actionName and myUserInfo come from MybaseController;
    /// myUserInfo.Userinfo_guid is what gets written into the created_by and updated_by columns.
    /// </summary>
    public class EmergencySettingController : MybaseController<EmergencySettingController>
    {
        /// <summary>
        /// Every query, insert, update and delete in this controller goes through this repository,
        /// against the variable, emergency_setting, emergency_event, emergency_item and userinfo
        /// tables.
        /// </summary>
        private readonly IBackendRepository backendRepository;

        public EmergencySettingController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }

        /// <summary>
        /// Renders the page view; all data reaches it through the POST actions below.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        #region 查詢事件列表
        /// <summary>
        /// Lists disaster types from variable rows of system_type disaster, mapping system_value to
        /// Value and system_key to Name and leaving out deleted rows.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> DisasterList()
        {
            ApiResult<List<KeyValue>> apiResult = new ApiResult<List<KeyValue>>();
            List<KeyValue> result = new List<KeyValue>();

            try
            {
                string sql = @"select system_value as Value, system_key as Name from variable a where a.system_type = 'disaster' and a.deleted = 0";
                var query = await backendRepository.GetAllAsync<KeyValue>(sql);
                result = (List<KeyValue>)query;
                // Code 0000 marks success throughout this controller; each data action's catch
                // sets 9999 with a generic message and logs the exception message instead of
                // letting it propagate.
                apiResult.Code = "0000";
                apiResult.Data = result;

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 緊急設定黨查詢大步驟設定
        [HttpPost]
        public async Task<ApiResult<List<KeyValueID>>> GetSettingList(int system_parent_id)
        {
            ApiResult<List<KeyValueID>> apiResult = new ApiResult<List<KeyValueID>>();
            List<KeyValueID> result = new List<KeyValueID>();

            try
            {
                string sql = $@"select id, system_key as name,system_value as value from variable where deleted = 0 and system_parent_id = {system_parent_id} and system_type = 'DisasterSetting' order by system_priority";
                var query = await backendRepository.GetAllAsync<KeyValueID>(sql);
                result = (List<KeyValueID>)query;
                apiResult.Data = result;
                apiResult.Code = "0000";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + system_parent_id);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 大步驟設定儲存
        [HttpPost]
        public async Task<ApiResult<string>> SaveSettingModal(SaveGrouping post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            try
            {
                if (post.id == 0)
                {
                    // Sorting by the int cast puts the largest numeric system_value of any
                    // DisasterSetting row first, across every disaster; the new step takes that
                    // plus one. For example, 3, 7 and 12 give 13, whereas text order would have
                    // put 7 first.
                    int value = await backendRepository.GetOneAsync<int>("select td.system_value from variable td where td.system_type = 'DisasterSetting' order by cast(td.system_value as int) desc");
                    var setting = new Dictionary<string, object>
                    {
                        { "@system_type", "DisasterSetting" },
                        { "@system_key", post.name },
                        { "@system_value", value + 1 },
                        { "@system_remark", "急救大步驟設定" },
                        { "@system_priority", post.priority },
                        { "@system_parent_id", post.disaster }
                    };
                    await backendRepository.AddOneByCustomTable(setting, "variable");

                    // The insert does not hand back the new id, so it is read back by name
                    // together with the freshly assigned value; the value keeps the lookup from
                    // matching an older step with the same name.
                    int id = await backendRepository.GetOneAsync<int>("select id from variable where system_type = 'DisasterSetting' and system_key = @name and system_value = @value",
                        new { name = post.name, value = (value + 1).ToString() });
                    // Each step gets one Verify row whose system_parent_id is the step's id;
                    // GetBigsetting and GetOnesetting read the switch from it.
                    var verify = new Dictionary<string, object>
                    {
                        { "@system_type", "Verify" },
                        { "@system_key", "驗證開關" },
                        { "@system_remark", "急救大步驟設定驗證開關" },
                        { "@system_priority", 0 },
                        { "@system_parent_id", id }
                    };
                    // Any non-zero verify is stored as 1, e.g. a posted 2 is saved as 1.
                    if (post.verify == 0)
                    {
                        verify.Add("@system_value", 0);
                    }
                    else
                    {
                        verify.Add("@system_value", 1);
                    }
                    await backendRepository.AddOneByCustomTable(verify, "variable");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    // Only name and priority change on update; the step's system_value and parent
                    // disaster stay as they were when created.
                    var setting = new Dictionary<string, object>
                    {
                        { "@system_key", post.name },
                        { "@system_priority", post.priority }
                    };
                    await backendRepository.UpdateOneByCustomTable(setting, "variable", $" id = {post.id}");
                    // Turning verification off only updates an existing Verify row; if the step
                    // has none, nothing is inserted.
                    if (post.verify == 0)
                    {
                        var verify = new Dictionary<string, object>
                        {
                            { "@system_value", 0 }
                        };
                        await backendRepository.UpdateOneByCustomTable(verify, "variable", $" system_type = 'Verify' and system_parent_id = '{post.id}'");
                    }
                    else
                    {
                        // Turning it on first checks whether the step has a Verify row; if none is
                        // found, one is inserted with value 1, otherwise the existing row is set
                        // to 1.
                        string exist = await backendRepository.GetOneAsync<string>("variable", $"system_type = 'Verify' and system_parent_id = '{post.id}'");
                        if (exist == null)
                        {
                            var verify = new Dictionary<string, object>
                            {
                                { "@system_type", "Verify" },
                                { "@system_key", "驗證開關" },
                                { "@system_remark", "急救大步驟設定驗證開關" },
                                { "@system_priority", 0 },
                                { "@system_parent_id", post.id },
                                { "@system_value", 1 }
                            };
                            await backendRepository.AddOneByCustomTable(verify, "variable");
                        }
                        else
                        {
                            var verify = new Dictionary<string, object>
                            {
                                { "@system_value", 1 }
                            };
                            await backendRepository.UpdateOneByCustomTable(verify, "variable", $" system_type = 'Verify' and system_parent_id = '{post.id}'");
                        }
                    }
                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The posted model is serialized into the log next to the exception message.
                var stringpost = System.Text.Json.JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + stringpost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 關聯設置儲存
        [HttpPost]
        public async Task<ApiResult<string>> SaveSubSetting(EmergencySetting post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            try
            {
                if (post.emergency_guid == null)
                {
                    var item = new Dictionary<string, object>
                    {
                        { "@emergency_guid", Guid.NewGuid() },
                        { "@priority", post.priority },
                        { "@big_setting", post.big_setting },
                        { "@full_name", post.full_name },
                        { "@set_doing", post.set_doing },
                        { "@url_text", post.url_text },
                        { "@url_link", post.url_link },
                        { "@not_answer", post.not_answer },
                        { "@created_by", myUserInfo.Userinfo_guid }
                    };
                    await backendRepository.AddOneByCustomTable(item, "emergency_setting");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    var item = new Dictionary<string, object>
                    {
                        { "@priority", post.priority },
                        { "@big_setting", post.big_setting },
                        { "@full_name", post.full_name },
                        { "@set_doing", post.set_doing },
                        { "@url_text", post.url_text },
                        { "@url_link", post.url_link },
                        { "@not_answer", post.not_answer },
                        { "@updated_by", myUserInfo.Userinfo_guid },
                        { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                    };
                    // If the text is not a valid GUID, Guid.Parse throws, so the update below
                    // never runs and the catch answers 9999; the parsed value itself is not used.
                    Guid.Parse(post.emergency_guid.ToString());
                    await backendRepository.UpdateOneByCustomTable(item, "emergency_setting", "emergency_guid = '" + post.emergency_guid + "'");
                    apiResult.Code = "0000";
                    apiResult.Msg = "儲存成功";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var stringpost = System.Text.Json.JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + stringpost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 查詢關聯設定表數據
        [HttpPost]
        public async Task<ApiResult<List<EmergencySettingTable>>> GetEmergencySetting( int selectsetting)
        {
            List<EmergencySettingTable> result = new List<EmergencySettingTable>();
            ApiResult<List<EmergencySettingTable>> apiResult = new ApiResult<List<EmergencySettingTable>>();

            try
            {
                var query = await backendRepository.GetAllAsync<EmergencySettingTable>($@"
                    select v.system_key big_setting_name,* from emergency_setting es left join variable v on es.big_setting = v.id
                    where es.big_setting = {selectsetting} and es.deleted = 0 order by es.priority");
                result = query;
                apiResult.Code = "0000";
                apiResult.Data = result;

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + selectsetting);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 查詢單一大步驟設定
        [HttpPost]
        public async Task<ApiResult<SaveGrouping>> GetOnesetting(int selectsetting)
        {
            ApiResult<SaveGrouping> apiResult = new ApiResult<SaveGrouping>();
            try
            {
                string sql = $@"select v.system_priority as priority,v.system_key as name,s.system_value verify
                              from variable v 
                              left join variable s on v.id = s.system_parent_id
                              where v.id = {selectsetting} and v.deleted = 0";
                var result = await backendRepository.GetOneAsync<SaveGrouping>(sql);
                apiResult.Data = result;
                apiResult.Code = "0000";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + selectsetting);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }
        #endregion

        #region 關聯設置刪除單一資料
        [HttpPost]
        public async Task<ApiResult<string>> DeletedOneSubSetting(string guid)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            try
            {
                await backendRepository.DeleteOne(guid, "emergency_setting", "emergency_guid");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 查詢單一關聯設置資料儲存
        [HttpPost]
        public async Task<ApiResult<EmergencySetting>> GetOneSubSetting(string guid)
        {
            ApiResult<EmergencySetting> apiResult = new ApiResult<EmergencySetting>();

            try
            {
                var result = await backendRepository.GetOneAsync<EmergencySetting>("emergency_setting", "emergency_guid = @guid", new { guid });
                apiResult.Data = result;
                apiResult.Code = "0000";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 儲存並打開演練編輯畫面
        [HttpPost]
        public async Task<ApiResult<string>> SaveAndOpenSimulationExercise(Eventpost eventpost)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            try
            {
                // Generating the GUID here lets it be returned without reading the inserted row
                // back.
                Guid newguid = Guid.NewGuid();
                var item = new Dictionary<string, object>
                {
                    { "@emergency_event_guid", newguid },
                    { "@disaster", eventpost.disaster },
                    { "@building_guid", eventpost.build },
                    { "@type", eventpost.type },
                };
                await backendRepository.AddOneByCustomTable(item, "emergency_event");
               
                apiResult.Data = newguid.ToString();
                apiResult.Code = "0000";
                apiResult.Msg = "新增成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var stringpost = System.Text.Json.JsonSerializer.Serialize(eventpost);
                Logger.LogError($"【{controllerName}/{actionName}】" + stringpost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }
        #endregion

        #region 建立事件時查詢大步驟
        [HttpPost]
        public async Task<ApiResult<List<SaveGrouping>>> GetBigsetting(int disaster)
        {

            ApiResult<List<SaveGrouping>> apiResult = new ApiResult<List<SaveGrouping>>();
            try
            {
                string sql = $@"  
                      select 
                      v.id id,
                      v.system_key name,
                      f.system_value verify
                      from variable v 
                      join variable f on v.id = f.system_parent_id and f.system_type = 'Verify'
                      where v.system_type = 'DisasterSetting' 
                      and v.system_parent_id = '{disaster}' 
                      and v.deleted = 0 
                      order by v.system_priority";
                var result = await backendRepository.GetAllAsync<SaveGrouping>(sql);
                apiResult.Data = result;
                apiResult.Code = "0000";
                apiResult.Msg = "新增成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + disaster);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 查詢關聯設定
        [HttpPost]
        public async Task<ActionResult> Emergency_Setting_table(int selectsetting)
        {
            List<EmergencySettingTable> result = new List<EmergencySettingTable>();
            ApiResult<List<EmergencySettingTable>> apiResult = new ApiResult<List<EmergencySettingTable>>();

            try
            {
                var query = await backendRepository.GetAllAsync<EmergencySettingTable>($@"
                    select v.system_key big_setting_name,* from emergency_setting es left join variable v on es.big_setting = v.id
                    where es.big_setting = {selectsetting} and es.deleted = 0 ");
                result = query;
                apiResult.Code = "0000";
                apiResult.Data = result;

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + selectsetting);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);                
            }

            return Json(new { data = apiResult });
        }
        #endregion

        #region 創建履歷編輯
        [HttpPost]
        public async Task<ApiResult<EmergencyitemWithguid>> GetContentAndMakeItem(Emergencyitempost post)
        {
            ApiResult<EmergencyitemWithguid> apiResult = new ApiResult<EmergencyitemWithguid>();

            try
            {
                               
                EmergencyitemWithguid Emergency_Setting_tables = await backendRepository.GetOneAsync<EmergencyitemWithguid>(@"
                    select v.system_key big_setting_name,* from emergency_setting es left join variable v on es.big_setting = v.id
                    where es.emergency_guid = @emergency_guid", new { emergency_guid = post.emergency_guid });
                // Any make_item other than 1 returns the setting alone, with no item lookup or
                // insert.
                if (post.make_item == 1)
                {
                    // An item is identified by event_guid, big_setting and step_setting together,
                    // so repeated calls for the same step reuse the existing item instead of
                    // inserting another.
                    string emergency_item_guid = await backendRepository.GetOneAsync<string>("select emergency_item_guid from emergency_item where event_guid = @event_guid" +
                        " and big_setting = @big_setting and step_setting = @step_setting", new { event_guid = post.event_guid, big_setting = post.big_setting, step_setting = post.step_setting });
                    if (emergency_item_guid == null)
                    {
                        Guid newguid = Guid.NewGuid();
                        var item = new Dictionary<string, object>
                        {
                            { "@emergency_item_guid", newguid },
                            { "@event_guid", post.event_guid },
                            { "@big_setting", post.big_setting },
                            { "@step_setting", post.step_setting },
                            { "@created_by", myUserInfo.Userinfo_guid }
                        };
                        await backendRepository.AddOneByCustomTable(item, "emergency_item");
                        // The item GUID is set on the returned setting, and the caller sends it
                        // back to NextStep as eventguid.
                        Emergency_Setting_tables.emergency_item_guid = newguid.ToString();
                    }
                    else {
                        Emergency_Setting_tables.emergency_item_guid = emergency_item_guid;
                    }
                }
                  
                apiResult.Code = "0000";
                apiResult.Data = Emergency_Setting_tables;

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var stringpost = System.Text.Json.JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + stringpost);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion

        #region 儲存並下個步驟
        [HttpPost]
        public async Task<ApiResult<string>> NextStep(Itempost item)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            byte gotonext = 0;
            if (item.choose == 0)
            {
                gotonext = 1;
            }
            else
            {
                gotonext = 2;
            }
            try
            {

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("@finished", gotonext);
                dic.Add("@updated_by", myUserInfo.Userinfo_guid);
                dic.Add("@updated_at", DateTime.Now);
                if (item.choose == 1) { dic.Add("@reason", item.reason); }
                // eventguid holds the emergency_item_guid of the row to update; a value that is
                // not a GUID makes Guid.Parse throw, so the update is skipped.
                if (item.eventguid != null) { Guid.Parse(item.eventguid.ToString()); }
                await backendRepository.UpdateOneByCustomTable(dic, "emergency_item", "emergency_item_guid = '" + item.eventguid + "'");
                apiResult.Code = "0000";
                apiResult.Msg = "更新成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                string stringitem2 = System.Text.Json.JsonSerializer.Serialize(item);
                Logger.LogError($"【{controllerName}/{actionName}】" + stringitem2);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }
        #endregion

        #region 查詢單一次步驟詳情
        [HttpPost]
        public async Task<ActionResult> Dohistorytotable(string eventguid)
        {
            List<Eventitem> result = new List<Eventitem>();
            ApiResult<List<Eventitem>> apiResult = new ApiResult<List<Eventitem>>();
            try
            {

                var query = await backendRepository.GetAllAsync<Eventitem>($"select * from emergency_item where event_guid = @Guid", new { Guid = eventguid ?? "" });
                result = query;
                apiResult.Data = result;
                apiResult.Code = "0000";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + eventguid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }


            return Json(new { data = apiResult });
        }
        #endregion

        #region 檢查驗證密碼
        [HttpPost]
        public async Task<ApiResult<bool>> CheckVerifybool(string pass)
        {
            ApiResult<bool> apiResult = new ApiResult<bool>();
            try
            {
                EDFunction cls = new EDFunction();
                string pwd = "";
                if (pass != null) { pwd = cls.GetSHA256Encryption(pass); };
                List<string> result = await backendRepository.GetAllAsync<string>($"userinfo", $" role_guid = 'B0556AD7-C1E1-47A1-A1F1-802E22714B33' and password = '{pwd}'");
                // No matching row fails the check; one or more matches pass it.
                if (result.Count == 0)
                {
                    apiResult.Data = false;
                }
                else
                {
                    apiResult.Data = true;
                }
                apiResult.Code = "0000";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return apiResult;
        }
        #endregion
    }
}
