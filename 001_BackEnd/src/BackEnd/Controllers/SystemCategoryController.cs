/*
 * Serves the admin screens for a two-level system category tree kept as rows of the variable
 * table, plus the device items and points hung under its sub categories. Main categories carry the
 * base class's main_system_type, and sub categories carry sub_system_type and point to their main
 * category through system_parent_id. Each action builds an ApiResult whose Code is "0000" on
 * success and "9999" after a caught exception, which is logged with the controller and action
 * names. The save actions pick insert or update by looking up the posted id among undeleted rows,
 * and renames are copied into auth_page labels. The delete and check actions query the rows that
 * reference a category or point, then refuse or report with the blocking names joined by "<br>".
 */
using Backend.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Repository.BackendRepository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Backend.Controllers
{
    /// <summary>
    /// Logger, myUserInfo, controllerName, actionName, main_system_type and sub_system_type are all
    /// taken from the base controller, since none of them is declared here.
    /// </summary>
    public class SystemCategoryController : MybaseController<SystemCategoryController>
    {
        /// <summary>
        /// Every read and write goes through this repository, with table names, WHERE fragments and
        /// ORDER BY text passed as plain strings.
        /// </summary>
        private readonly IBackendRepository backendRepository;

        public SystemCategoryController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }

        /// <summary>
        /// Returns only the page shell; its data is loaded afterwards through the POST actions
        /// below.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        #region 系統大類

        /// <summary>
        /// 取得系統大類列表
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<VariableInfo>>> SystemMainList()
        {
            ApiResult<List<VariableInfo>> apiResult = new ApiResult<List<VariableInfo>>();
            try
            {
                // Lists undeleted main categories, filtered by system_type rather than by parent,
                // ordered by system_priority ascending and then newest first, so rows with equal
                // priority show the latest created first.
                string sbuildArea = "deleted = 0 AND system_type = @System_type";
                var arg = new { System_type = main_system_type };
                var list = await backendRepository.GetAllAsync<VariableInfo>("variable", sbuildArea, arg, "system_priority ASC, created_at DESC");
                apiResult.Code = "0000";
                apiResult.Data = list;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                // The early return and the final return hand back the same object; on failure Data
                // stays unset and only Code changes.
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message); return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 取得系統大類
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<VariableInfo>> GetOneSystemMain(int id)
        {
            ApiResult<VariableInfo> apiResult = new ApiResult<VariableInfo>();
            try
            {
                // The lookup filters on id and deleted only, not on system_type, so any undeleted
                // variable row can be returned by id.
                string sbuildArea = "deleted = @Deleted AND id = @id";
                var arg = new { Deleted = 0, id = id };
                var item = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");
                // Code is "0000" even when no row matches; callers must check Data rather than
                // Code to detect a missing category.
                apiResult.Code = "0000";
                apiResult.Data = item;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message); return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 儲存系統大類
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveSystemMain(VariableInfo post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // An id of 0, or the id of a deleted row, finds nothing here, which routes the
                // request to the insert branch below.
                string sbuildArea = "deleted = @Deleted AND id = @id";
                object arg = new { Deleted = 0, id = post.id };
                var systemMain = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");

                if (systemMain == null)
                {
                    sbuildArea = "deleted = @Deleted AND system_type = @System_type";
                    arg = new { Deleted = 0, System_type = main_system_type };
                    // The order text includes LIMIT 1, so the highest-id main category is fetched,
                    // not the one with the highest priority.
                    string sorder = "id DESC LIMIT 1";
                    var last = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, sorder);

                    // The new priority is one above that row's priority, or 1 when none exists;
                    // for example, if the highest-id main row has priority 5, the new row gets 6.
                    var insertmain = new Dictionary<string, object>
                    {
                        { "@system_type", main_system_type},
                        { "@system_key", post.System_key},
                        { "@system_value", post.system_value},
                        { "@system_remark", "系統類別(第2層)"},
                        { "@system_priority", (last?.system_priority ?? 0) + 1},
                        { "@created_by", myUserInfo.Userinfo_guid},
                        { "@created_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},
                    };
                    await backendRepository.AddOneByCustomTable(insertmain, "variable");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    // Only the key, value and audit columns change on update; system_type and
                    // system_priority keep their stored values.
                    var updatemain = new Dictionary<string, object>();

                    updatemain.Add("@system_key", post.System_key);
                    updatemain.Add("@system_value", post.system_value);
                    updatemain.Add("@updated_by", myUserInfo.Userinfo_guid);
                    updatemain.Add("@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                    // The update is limited to the row that is still undeleted, with the id taken
                    // from the row just read rather than from the post.
                    await backendRepository.UpdateOneByCustomTable(updatemain, "variable", "id='" + systemMain.id + "' AND deleted = 0");

                    // Collects the auth_page codes whose ShowView points to a layer-1 variable row
                    // whose system_parent_id is this main category.
                    var systemSubList = await backendRepository.GetAllAsync<string>(string.Format(@"select AuthCode
                            from auth_page ap
                            join variable sv on ap.ShowView = sv.id and sv.system_type = 'device_system_category_layer1'
                            where sv.system_parent_id = '{0}'", systemMain.id));

                    // When no page matches, the rename step is skipped and only the variable row
                    // is changed.
                    if (systemSubList.Count > 0)
                    {
                        // Copies the new display key into MainName so that menu entries built from
                        // those pages show the renamed main category.
                        await backendRepository.ExecuteSql(@"UPDATE auth_page
                        SET MainName = @mainName
                        WHERE AuthCode IN @authCode;",
                            new { mainName = post.System_key, authCode = systemSubList });
                    }

                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The posted object is serialized into the log ahead of the exception message, so
                // the failing input can be seen next to the error.
                var json = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + json);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
                return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 刪除系統大類
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneSystemMain(int id)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                string sbuildArea = "deleted = @Deleted AND id = @id";
                var arg = new { Deleted = 0, id = id };

                var item = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");

                // "9998" means the id is not an undeleted row; nothing is checked or deleted after
                // this point.
                if (item == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該系統大類";
                    return apiResult;
                }

                // Finds the buildings whose area menu uses this main category's system_value as
                // main_system_tag. The LEFT JOIN keeps menu rows whose building is missing or
                // deleted, so such rows still block deletion with a null name. GROUP BY lists each
                // building name once.
                string sbuildMenu = @"SELECT
                                        b.full_name
                                    FROM building_menu bm
                                    LEFT JOIN building b ON bm.building_tag = b.building_tag AND b.deleted = 0
                                    WHERE bm.main_system_tag = @System_Value
                                    GROUP BY b.full_name";

                var arg2 = new { System_Value = item.system_value };
                var buildmenulist = await backendRepository.GetAllAsync<string>(sbuildMenu, arg2);
                if (buildmenulist.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "區域選單中尚有棟別正在使用該系統大類，故無法刪除";
                    // The blocking names are joined with "<br>" so the client can show them as
                    // HTML lines.
                    apiResult.Data = string.Join("<br>", buildmenulist);
                    return apiResult;
                }

                // Any undeleted row whose parent is this category blocks deletion, whatever its
                // system_type.
                string syssublistsql = @"SELECT id FROM variable
                                    WHERE deleted = @Deleted AND system_parent_id = @id";
                var syssublistsql_data = new { Deleted = 0, id = id };
                var syssublist = await backendRepository.GetAllAsync<VariableInfo>(syssublistsql, syssublistsql_data);
                if (syssublist.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "系統小類中尚有小類正在使用系統大類，故無法刪除";
                    apiResult.Data = string.Join("<br>", syssublist.Where(x => x.id == id).Select(x => x.System_key).ToList());
                    return apiResult;
                }

                // Runs only after every dependency check has passed, so a blocked request leaves
                // the row untouched.
                await backendRepository.DeleteOne(id.ToString(), "variable", "id");

                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】id=" + id);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        #endregion

        #region 系統小類

        /// <summary>
        /// 取得系統小類列表
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<VariableInfo>>> SystemSubList(int id)
        {
            ApiResult<List<VariableInfo>> apiResult = new ApiResult<List<VariableInfo>>();
            try
            {
                // Here id is the parent main category id, and the result is its undeleted children
                // in the same priority order as the main list.
                string sbuildArea = "deleted = @Deleted AND system_parent_id = @id";
                var arg = new { Deleted = 0, id = id };
                var list = await backendRepository.GetAllAsync<VariableInfo>("variable", sbuildArea, arg, "system_priority ASC, created_at DESC");
                apiResult.Code = "0000";
                apiResult.Data = list;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message); return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 取得單筆系統小類
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<VariableInfo>> GetOneSystemSub(int id)
        {
            ApiResult<VariableInfo> apiResult = new ApiResult<VariableInfo>();
            try
            {
                // Same id-only lookup as GetOneSystemMain, so either level's row can be returned;
                // Code stays "0000" when nothing matches.
                string sbuildArea = "deleted = @Deleted AND id = @id";
                var arg = new { Deleted = 0, id = id };
                var item = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");
                apiResult.Code = "0000";
                apiResult.Data = item;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message); return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 儲存系統小類
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveSystemSub(VariableInfo post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // As with main categories, the posted id decides the path: no undeleted row with
                // that id means insert.
                string sbuildArea = "deleted = @Deleted AND id = @id";
                object arg = new { Deleted = 0, id = post.id };
                var systemSub = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");

                // Looks for any undeleted sub category already using the posted system_value. The
                // anonymous members are named sub_system_type and system_value, which bind to the
                // parameters of the same names.
                sbuildArea = "deleted = 0 AND system_type = @sub_system_type AND system_value = @system_value";
                arg = new { sub_system_type, post.system_value };
                var check_exist = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");

                if (systemSub == null)
                {
                    // On insert, any existing sub category with the same code rejects the request
                    // with "0001", whatever its parent.
                    if (check_exist != null)
                    {
                        apiResult.Code = "0001";
                        apiResult.Msg = "不可新增相同的系統小類代號。";
                        return apiResult;
                    }

                    sbuildArea = "deleted = @Deleted AND system_type = @System_type";
                    arg = new { Deleted = 0, System_type = sub_system_type };
                    // The priority comes from the highest-id sub category of any parent, not only
                    // this parent. For example, if that row has priority 3, the new child gets 4
                    // even if its own parent has no children yet.
                    string sorder = "id DESC LIMIT 1";

                    var last = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, sorder);

                    var insertsub = new Dictionary<string, object>
                    {
                        { "@system_type", sub_system_type},
                        { "@system_key", post.System_key},
                        { "@system_value", post.system_value},
                        { "@system_parent_id", post.system_parent_id},
                        { "@system_remark", "系統類別(第3層)"},
                        { "@system_priority", (last?.system_priority ?? 0) + 1},
                        { "@created_by", myUserInfo.Userinfo_guid},
                        { "@created_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},
                    };

                    await backendRepository.AddOneByCustomTable(insertsub, "variable");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    // On edit the same lookup also matches a row that keeps its current code, so
                    // the row being edited is not counted.
                    if (check_exist != null && check_exist.id != systemSub.id)
                    {
                        apiResult.Code = "0001";
                        apiResult.Msg = "不可修改成相同的系統小類代號。";
                        return apiResult;
                    }

                    var updatesub = new Dictionary<string, object>();

                    updatesub.Add("@system_key", post.System_key);
                    updatesub.Add("@system_value", post.system_value);
                    updatesub.Add("@updated_by", myUserInfo.Userinfo_guid);
                    updatesub.Add("@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                    // The WHERE text is the row id alone, taken from the row read earlier rather
                    // than from the post.
                    await backendRepository.UpdateOneByCustomTable(updatesub, "variable", "id='" + systemSub.id + "'");

                    // auth_page rows whose ShowView equals this sub category's id have SubName
                    // rewritten to the new display key.
                    var buildarealist = await backendRepository.GetAllAsync<string>(string.Format(@"select AuthCode from auth_page ap 
                        where ap.ShowView = '{0}'", systemSub.id));

                    if (buildarealist.Count > 0)
                    {
                        await backendRepository.ExecuteSql(@"UPDATE auth_page
                        SET SubName = @subName
                        WHERE AuthCode IN @authCode;",
                            new { subName = post.System_key, authCode = buildarealist });
                    }

                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var json = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + json);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
                return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 刪除系統小類
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneSystemSub(string id)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // The id arrives as a string and is bound as a parameter in each lookup, then
                // passed unchanged to DeleteOne.
                string sbuildArea = "deleted = @Deleted AND id = @id";
                var arg = new { Deleted = 0, id = id };

                var item = await backendRepository.GetOneAsync<VariableInfo>("variable", sbuildArea, arg, "");

                if (item == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該系統小類";
                    return apiResult;
                }

                // Matches area menu rows through sub_system_tag equal to this sub category's
                // system_value. Because the WHERE filters on sv.id, only menu rows that joined to
                // this row count. The mv join adds no column to the result.
                string sbuildMenu = @"SELECT
	                                    CONCAT(b.full_name, ' - ', sv.system_key)
                                    FROM building_menu bm
                                    LEFT JOIN building b ON bm.building_tag = b.building_tag AND b.deleted = 0
                                    LEFT JOIN variable sv ON bm.sub_system_tag = sv.system_value AND sv.deleted = 0
                                    LEFT JOIN variable mv ON sv.system_parent_id = mv.id AND mv.deleted = 0
                                    WHERE sv.id = @id";

                var arg2 = new { id = id };
                var buildmenulist = await backendRepository.GetAllAsync<string>(sbuildMenu, arg2);
                // The three checks run in order (area menu, floor bindings, device items), and the
                // first non-empty one returns "9997" with its own message and list.
                if (buildmenulist.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "區域選單中尚有選單正在使用該系統小類，故無法刪除";
                    apiResult.Data = string.Join("<br>", buildmenulist);
                    return apiResult;
                }

                //1.建築-系統大類-系統小類-樓層
                var last_Tags = @"SELECT
		                                        CONCAT(b.full_name, ' - ', mv.full_name, ' - ', sv.full_name, ' - ', f.full_name)
                                        FROM sub_system_floor ssf
                                        LEFT JOIN building b ON ssf.building_tag = b.building_tag AND b.deleted = 0
                                        LEFT JOIN variable sv ON sv.system_value = ssf.sub_system_tag AND sv.deleted = 0
                                        LEFT JOIN variable mv ON sv.system_parent_id = mv.id AND mv.deleted = 0
                                        LEFT JOIN floor f ON ssf.floor_guid = f.floor_guid AND f.deleted = 0
                                        WHERE sv.id = @id AND ssf.deleted = 0";

                // Each blocking floor binding is labeled building - main - sub - floor from the
                // joined full_name columns.
                var last_args = new { id = id };
                var l_result = await backendRepository.GetAllAsync<string>(last_Tags, last_args);
                if (l_result.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "區域選單中尚有樓層正在使用該系統小類，故無法刪除";
                    apiResult.Data = string.Join("<br>", l_result);
                    return apiResult;
                }

                // Device items are tied to the sub category through device_name_tag equal to its
                // system_value; only undeleted items and an undeleted category row count.
                var item_Tags = @"SELECT 
		                                di.full_name
                                    FROM device_item di
                                    INNER JOIN variable sv on di.device_name_tag = sv.system_value
                                    WHERE sv.deleted = 0 AND sv.id = @id AND di.deleted = 0";

                var item_args = new { id = id };
                var item_result = await backendRepository.GetAllAsync<string>(item_Tags, item_args);
                if (item_result.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "設備項目中尚有項目正在使用該系統小類，故無法刪除";
                    apiResult.Data = string.Join("<br>", item_result);
                    return apiResult;
                }

                // Reached only when none of the three queries returned a row.
                await backendRepository.DeleteOne(id, "variable", "id");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】id=" + id);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }
        #endregion

        #region 系統小類-系統項目

        /// <summary>
        /// 儲存系統項目
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> Savedevice_item(Device_item device_Item)
        {
            ApiResult<string> apiResult = new ApiResult<string>();

            try
            {
                // Checks whether the item is already flagged for the riser diagram before another
                // save sets the flag again; the lookup leaves out this item's own id.
                if (device_Item.is_show_riserDiagram == 1)
                {
                    // The query has no category filter, so a flagged item anywhere in device_item
                    // blocks setting the flag on another item.
                    string riserlist = @"SELECT * FROM device_item di 
                                                    WHERE di.id != @id AND di.deleted = 0 AND is_show_riserDiagram = 1";
                    var riser_args = new { id = device_Item.id };
                    var riserresult = await backendRepository.GetAllAsync<string>(riserlist, riser_args);
                    if (riserresult.Count() > 0)
                    {
                        // "9998" is returned before any insert or update, so nothing is written
                        // while another item holds the flag.
                        apiResult.Code = "9998";
                        apiResult.Msg = "請先取消已選擇顯示於昇位圖點位。";
                        return apiResult;
                    }
                }

                // An id of 0 marks a new item; any other value is treated as an existing row id.
                if (device_Item.id == 0)
                {
                    // On insert, the posted device_system_tag and device_name_tag carry variable
                    // row ids and are turned into the system_value codes that device_item stores.
                    // If a lookup finds nothing, the column receives whatever GetOneAsync returns
                    // for no match.
                    string main_tag = await backendRepository.GetOneAsync<string>("SELECT system_value FROM variable WHERE id = @id", new { id = device_Item.device_system_tag });

                    //找小類代號
                    var device_name_tag1 = await backendRepository.GetOneAsync<string>("SELECT system_value FROM variable WHERE id = @id", new { id = device_Item.device_name_tag });

                    var keyValues = new Dictionary<string, object>
                    {
                        { "@device_system_tag", main_tag},
                        { "@device_name_tag", device_name_tag1},
                        { "@full_name", device_Item.full_name},
                        { "@points", device_Item.points},
                        { "@unit", device_Item.unit},
                        { "@is_show", device_Item.is_show},
                        { "@is_show_riserDiagram", device_Item.is_show_riserDiagram},
                        { "@is_controll", device_Item.is_controll},
                        { "@is_bool", device_Item.is_bool},
                        { "@is_show_history", device_Item.is_show_history},
                        { "@created_by", myUserInfo.Userinfo_guid},

                    };
                    await backendRepository.AddOneByCustomTable(keyValues, "device_item");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    // Updates leave both tag columns alone, so an edited item keeps the main and
                    // sub codes it was created with.
                    var updateValues = new Dictionary<string, object>
                    {
                        { "@full_name", device_Item.full_name},
                        { "@points", device_Item.points},
                        { "@unit", device_Item.unit},
                        { "@is_show", device_Item.is_show},
                        { "@is_show_riserDiagram", device_Item.is_show_riserDiagram},
                        { "@is_controll", device_Item.is_controll},
                        { "@is_bool", device_Item.is_bool},
                        { "@is_show_history", device_Item.is_show_history},
                        { "@updated_by", myUserInfo.Userinfo_guid},
                        { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}
                    };
                    // The row is chosen by the posted id alone; unlike the delete path, existence
                    // is not checked first.
                    await backendRepository.UpdateOneByCustomTable(updateValues, "device_item", "id='" + device_Item.id + "'");
                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var json = JsonSerializer.Serialize(device_Item);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + json);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
                return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 取得系統類別的系統項目List
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<Device_item>>> DeviceItemTable(int id)
        {
            ApiResult<List<Device_item>> apiResult = new ApiResult<List<Device_item>>();
            try
            {
                // An item is listed only when both codes match: its device_name_tag equals the sub
                // category's system_value, and its device_system_tag equals the system_value of
                // that sub category's parent. An item with the same sub code under another main
                // code is left out.
                string sbuildArea = @"SELECT di.*
                            FROM device_item di
                            JOIN variable sv ON di.device_name_tag = sv.system_value
                            JOIN variable mv ON sv.system_parent_id = mv.id AND di.device_system_tag = mv.system_value
                            WHERE sv.id = @id AND di.deleted = @Deleted";
                var arg = new { Deleted = 0, id = id };
                var list = await backendRepository.GetAllAsync<Device_item>(sbuildArea, arg);
                apiResult.Code = "0000";
                apiResult.Data = list;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message); return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 取得單筆設備項目
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<Device_item>> GetOneDeviceItem(int id)
        {
            ApiResult<Device_item> apiResult = new ApiResult<Device_item>();
            try
            {
                string sbuildArea = "deleted = @Deleted AND id = @id";
                var arg = new { Deleted = 0, id = id };
                // Returns only an undeleted item; Code is "0000" even when nothing matches.
                var item = await backendRepository.GetOneAsync<Device_item>("device_item", sbuildArea, arg, "");
                apiResult.Code = "0000";
                apiResult.Data = item;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message); return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 刪除系統小類的系統項目
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneSystemSubDeviceItem(int id)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                string sbuildArea = "deleted = @Deleted AND id = @id";
                var arg = new { Deleted = 0, id = id };

                // Only checks that the item exists and is undeleted; no other table is consulted
                // before the delete.
                var item = await backendRepository.GetOneAsync<Device_item>("device_item", sbuildArea, arg, "");

                if (item == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該設備項目";
                    return apiResult;
                }

                await backendRepository.DeleteOne(id.ToString(), "device_item", "id");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】id=" + id);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// 檢查是否有相同的點位
        /// </summary>
        public async Task<ApiResult<bool>> HaveSamePoints(Checksame post)
        {
            ApiResult<bool> apiResult = new ApiResult<bool>();

            try
            {
                // Looks for another undeleted item under the sub category subId with the same
                // points value. di.id != @Id leaves out the item being edited, so a new item (id
                // 0) is compared against all items. For example, editing item 7 with points "AI01"
                // while item 9 under the same sub also has "AI01" gives true.
                string sbuildArea = @"SELECT *
                            FROM device_item di
                            INNER JOIN variable v ON di.device_name_tag = v.system_value
                            WHERE v.id = @SubId AND di.id != @Id AND points = @Points AND di.deleted = 0";

                var arg = new { SubId = post.subId, Points = post.points, Id = post.id };

                var result = await backendRepository.GetOneAsync<Device_item>(sbuildArea, arg);

                // Data is true when a clash exists, and Code is "0000" either way.
                if (result != null)
                {

                    apiResult.Data = true;
                }
                else
                {
                    apiResult.Data = false;
                }
                apiResult.Code = "0000";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var json = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + json);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }


        /// <summary>
        /// 檢查是否能刪除
        /// </summary>
        public async Task<ApiResult<Deletebool>> CheckCanDelete(guidandsubguid post)
        {
            ApiResult<Deletebool> apiResult = new ApiResult<Deletebool>();

            try
            {
                // Gathers the building, system and name tags of every device_kind row that uses
                // post.guid as its normal, close or error point. UNION drops repeated tag triples.
                var tags = await backendRepository.GetAllAsync<Tags>(@"select * from (select dk.device_building_tag ,dk.device_name_tag,dk.device_system_tag from device_kind dk  where dk.device_normal_point_id = @id) dkn
                    union(select dk.device_building_tag, dk.device_name_tag, dk.device_system_tag from device_kind dk  where dk.device_close_point_id = @id)
                    union(select dk.device_building_tag, dk.device_name_tag, dk.device_system_tag from device_kind dk  where dk.device_error_point_id = @id)", new { id = post.guid });
                // No referencing device_kind row gives Delete false with an empty Reason.
                if (tags.Count == 0)
                {
                    Deletebool deletebool1 = new Deletebool()
                    {
                        Delete = false,
                        Reason = ""
                    };
                    apiResult.Data = deletebool1;
                }
                else
                {
                    // Delete starts as true once references exist; Reason is filled below and can
                    // stay empty if no device matches.
                    Deletebool deletebool = new Deletebool()
                    {
                        Delete = true,
                        Reason = ""
                    };
                    string unionsql = "";
                    var last = tags.Last();
                    // If post.subguid matches no row, reading subid.system_value throws, and the
                    // request ends in the "9999" branch.
                    var subid = await backendRepository.GetOneAsync<VariableInfo>("SELECT * FROM variable WHERE id = @id", new { id = post.subguid });
                    var sqlarg = new Dictionary<string, object>
                    {
                        { "main_system_type", main_system_type },
                        { "sub_system_type", sub_system_type },
                        { "sub_system_value", subid.system_value }
                    };
                    // The index suffix gives each tag its own parameter names (building_tag0,
                    // system_tag0, name_tag0, then building_tag1 and so on), so tag values are
                    // bound rather than written into the SQL.
                    int tagIndex = 0;
                    foreach (var tag in tags)
                    {
                        unionsql += $@"select d.building_tag,d.device_system_tag,d.device_name_tag,d.device_last_name from device d where d.device_name_tag = @sub_system_value 
                                        and d.device_building_tag = @building_tag{tagIndex} and d.device_system_tag = @system_tag{tagIndex} and d.device_name_tag = @name_tag{tagIndex} group by d.building_guid,d.main_system_guid,d.sub_system_guid,d.device_name_tag";
                        sqlarg.Add("building_tag" + tagIndex, tag.device_building_tag);
                        sqlarg.Add("system_tag" + tagIndex, tag.device_system_tag);
                        sqlarg.Add("name_tag" + tagIndex, tag.device_name_tag);
                        tagIndex++;
                        // " union " is placed between parts but not after the one equal to the
                        // last tag; for three tags the text is q0 union q1 union q2.
                        if (!last.Equals(tag))
                        {
                            unionsql += " union ";
                        }
                    }
                    // Wraps the union as the derived table de and resolves main category, building
                    // and sub category names through LEFT JOINs, so unmatched codes come back as
                    // null names.
                    string sql = $@"select mv.system_key msname, b.full_name bname, sv.system_key subname,de.device_last_name as device_name_tag from 
                                ({unionsql}) de
                                left join variable mv on mv.system_value = de.device_system_tag and mv.system_type = @main_system_type
                                left join building b on b.building_tag = de.building_tag
                                left join variable sv on sv.system_value = de.device_name_tag and sv.system_type = @sub_system_type";
                    var subIsUsed = await backendRepository.GetAllAsync<GetCheckName>(sql, sqlarg);
                    int i = 0;
                    // Each device becomes a numbered line "n.building-main-sub-device<br>",
                    // counting from 1.
                    foreach (var item in subIsUsed)
                    {
                        i++;
                        deletebool.Reason += i + "." + item.bname + "-" + item.msname + "-" + item.subname + "-" + item.device_name_tag + "<br>";
                    }
                    apiResult.Data = deletebool;
                }
                apiResult.Code = "0000";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var json = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + json);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }
        #endregion

        /// <summary>
        /// 檢查是否能刪除
        /// </summary>
        public async Task<ApiResult<Deletebool>> CheckCanSubDelete(string guid)
        {
            ApiResult<Deletebool> apiResult = new ApiResult<Deletebool>();
            try
            {
                string deletereason = "";
                // Counts undeleted device items whose sub_system_guid equals the given value; any
                // match adds the first fixed reason.
                var deviceIteml = await backendRepository.GetAllAsync<string>("select device_item_guid from device_item where deleted = 0 and sub_system_guid = @guid", new { guid });
                if (deviceIteml.Count > 0)
                {
                    deletereason += "項目還有尚未刪除<br>";
                }
                // Any building_menu row with that sub_system_guid adds the second reason,
                // independent of the first check.
                var buildAreal = await backendRepository.GetAllAsync<string>("select sub_system_guid from building_menu where sub_system_guid = @guid", new { guid });
                if (buildAreal.Count > 0)
                {
                    deletereason += "區域選單還有尚未刪除<br>";
                }

                Deletebool deletebool = new Deletebool
                {
                    Delete = false,
                    Reason = ""
                };
                // Delete is true exactly when at least one reason was added. When both checks hit,
                // Reason holds both messages in order, each ending with "<br>".
                if (deletereason != "")
                {
                    deletebool.Delete = true;
                    deletebool.Reason = deletereason;
                }
                else
                {
                    deletebool.Delete = false;
                }
                // The result is always returned with Code "0000" unless a query threw.
                apiResult.Data = deletebool;
                apiResult.Code = "0000";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + guid);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }
    }
}
