/*
 * Serves an admin page plus POST endpoints that manage building rows and their floor rows, reading
 * and writing the "building" and "floor" tables through the injected repository. It also stores
 * uploaded building 3D files and floor SVG maps under wwwroot/upload. Every action wraps its work
 * in try/catch and returns an ApiResult whose Code is "0000" on success and "9999" when an
 * exception is caught, after logging the controller and action name. Buildings are keyed by
 * building_tag and floors by floor_guid, with floors tied to a building through building_tag.
 * Deletes are refused while other tables still reference the row. Each uploaded file is named
 * after a new Guid kept in the row, so the column value and the file on disk must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Backend.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Backend.Controllers
{
    /// <summary>
    /// controllerName, actionName, Logger, myUserInfo, main_system_type and sub_system_type are
    /// used here but not declared in this class, so they come from MybaseController;
    /// myUserInfo.Userinfo_guid fills every created_by and updated_by value.
    /// </summary>
    public class BuildInfoController : MybaseController<BuildInfoController>
    {
        /// <summary>
        /// All SQL access for buildings, floors, menus and variables goes through this repository;
        /// the controller never opens a connection itself.
        /// </summary>
        private readonly Repository.BackendRepository.Interface.IBackendRepository backendRepository;
        /// <summary>
        /// Absolute folder for floor SVG maps, set in the constructor; GetOneBuildFloor builds
        /// "/upload/floor_map/..." URLs that point into this same folder under wwwroot.
        /// </summary>
        private string mapFileSaveAsPath = "";
        /// <summary>
        /// Absolute folder for building 3D files, set in the constructor; SaveBuildInfo and
        /// EditBuildInfo write here and EditBuildInfo deletes old files from here.
        /// </summary>
        private string buildMapFileSaveAsPath = "";
        /// <summary>
        /// Both upload paths are resolved from the process working directory at construction time,
        /// so they follow wherever the host was started.
        /// </summary>
        public BuildInfoController(Repository.BackendRepository.Interface.IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
            mapFileSaveAsPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "floor_map");
            buildMapFileSaveAsPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "build_map");
        }

        /// <summary>
        /// Returns the page view; its data is loaded afterwards through the POST actions below.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<ApiResult<List<BuildInfo>>> BuildInfoList()
        {
            var apiResult = new ApiResult<List<BuildInfo>>();
            var data = new List<BuildInfo>();
            try
            {
                // floorNum is a correlated count of the building's non-deleted floors. Rows are
                // sorted by priority and, for equal priority, by newest creation time first.
                string sql = @"SELECT A.priority, A.building_tag, A.full_name, A.ip_address, A.ip_port, (SELECT COUNT(*) FROM floor f WHERE f.deleted = 0 AND f.building_tag = A.building_tag) AS 'floorNum', A.created_at,
                                        A.orgName_3D, A.extName_3D
                                   FROM building A
                                   WHERE A.deleted = 0
                                   ORDER BY A.priority ASC, A.created_at DESC";
                // On success Data holds the list; if the query throws, Data is left unset and only
                // Code and Msg are filled.
                data = await backendRepository.GetAllAsync<BuildInfo>(sql);
                apiResult.Code = "0000";
                apiResult.Data = data;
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
        public async Task<ApiResult<string>> SaveBuildInfo([FromForm] BuildInfo post)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                // extName_3D later becomes part of a file name, so any character that is invalid
                // in file names is rejected. The throw lands in the catch below and the caller
                // gets "9999".
                if (post.extName_3D != null && post.extName_3D.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new ArgumentException("Invalid file extension.", nameof(post.extName_3D));
                }
                bool judgeIPAddressRepeat = true;
                // A conflict is another non-deleted building with the same address and port; the
                // building's own tag is excluded so that it cannot clash with itself.
                string judgeIPAddressWhere = "deleted = 0 AND ip_address = @ip_address AND ip_port = @ip_port AND building_tag != @building_tag";
                var ipList = await backendRepository.GetAllAsync<BuildInfo>("building", judgeIPAddressWhere, new { ip_address = post.Ip_address, ip_port = post.Ip_port, building_tag = post.building_tag });
                if (ipList.Count == 0)
                {
                    judgeIPAddressRepeat = false;
                }

                // The tag check only runs after the IP check passes, so a request that fails both
                // gets "0001", not "0002".
                if (judgeIPAddressRepeat == false)
                {
                    // Only live rows count as duplicates here; a tag held only by a soft-deleted
                    // row passes and is revived further down.
                    judgeIPAddressWhere = "deleted = 0 AND building_tag = @Building_tag";
                    var judgeData = await backendRepository.GetAllAsync<BuildInfo>("building", judgeIPAddressWhere, new { Building_tag = post.building_tag });
                    if (judgeData.Count > 0)
                    {
                        apiResult.Code = "0002";
                        apiResult.Msg = "區域代號不可重複";
                        return apiResult;
                    }
                    // The new building gets one more than the value GetCurrentPriority returns.
                    // For example, a returned 4 gives priority 5, which puts the new building
                    // after the existing ones in BuildInfoList order.
                    int current_priority = await backendRepository.GetCurrentPriority("building");

                    // The Guid is created before the row is written so that the same value is
                    // stored as saveName_3D and used as the file name below. It is stored even
                    // when no file is uploaded.
                    Guid map_3d_guid = Guid.NewGuid();

                    // The area tag is read once from the variable table, from the non-deleted row
                    // whose system_type is 'area', and is copied into the new building row.
                    string areaTag = await backendRepository.GetOneAsync<string>(@"select system_value from variable where system_type = 'area' and deleted = 0");

                    // The two branches build the same columns except urn_3D, which is only
                    // included when posted. A revived row therefore keeps its old urn_3D when none
                    // is sent.
                    if (post.urn_3D != null)
                    {
                        Dictionary<string, object> columObjects = new Dictionary<string, object>();
                        columObjects = new Dictionary<string, object> {
                                { "@area_tag", areaTag },
                                { "@building_tag",post.building_tag },
                                { "@full_name", post.Full_name},
                                { "@ip_address", post.Ip_address},
                                { "@ip_port", post.Ip_port},
                                { "@priority", current_priority + 1},
                                { "@orgName_3D", post.orgName_3D},
                                { "@saveName_3D", map_3d_guid},
                                { "@extName_3D", post.extName_3D},
                                { "@urn_3D", post.urn_3D},
                                { "@created_by", myUserInfo.Userinfo_guid }
                            };

                        // A soft-deleted row with the same tag is revived by updating it, with
                        // deleted set back to 0, instead of inserting a second row with that tag.
                        // The update also overwrites its priority, area, created_by and 3D names.
                        judgeIPAddressWhere = "deleted = 1 AND building_tag = @Building_tag";
                        var buildExistData = await backendRepository.GetAllAsync<BuildInfo>("building", judgeIPAddressWhere, new { Building_tag = post.building_tag });

                        if(buildExistData.Count == 0)
                        {
                            await backendRepository.AddOneByCustomTable(columObjects, "building");
                        }
                        else
                        {
                            columObjects.Add("@deleted", 0);
                            await backendRepository.UpdateOneByCustomTable(columObjects, "building", "building_tag = @building_tag");
                        }
                    }
                    else
                    {
                        Dictionary<string, object> columObjects = new Dictionary<string, object>();
                        columObjects = new Dictionary<string, object> {
                                { "@area_tag", areaTag },
                                { "@building_tag",post.building_tag },
                                { "@full_name", post.Full_name},
                                { "@ip_address", post.Ip_address},
                                { "@ip_port", post.Ip_port},
                                { "@priority", current_priority + 1},
                                { "@orgName_3D", post.orgName_3D},
                                { "@saveName_3D", map_3d_guid},
                                { "@extName_3D", post.extName_3D},
                                { "@created_by", myUserInfo.Userinfo_guid }
                            };

                        judgeIPAddressWhere = "deleted = 1 AND building_tag = @Building_tag";
                        // Same revive-or-insert choice as the branch above, applied to the columns
                        // without urn_3D.
                        var buildExistData = await backendRepository.GetAllAsync<BuildInfo>("building", judgeIPAddressWhere, new { Building_tag = post.building_tag });
                        if (buildExistData.Count == 0)
                        {
                            await backendRepository.AddOneByCustomTable(columObjects, "building");
                        }
                        else
                        {
                            columObjects.Add("@deleted", 0);
                            await backendRepository.UpdateOneByCustomTable(columObjects, "building", "building_tag = @building_tag");
                        }
                    }

                    


                    // The file is only written when the original name, the extension and the
                    // upload are all present. It is named "{guid}.{extension}", so an extension of
                    // obj gives "<guid>.obj". The row is already saved at this point, so a failed
                    // copy leaves the row in place and returns "9999".
                    if (post.orgName_3D != null && post.extName_3D != null && post.Map3dFile != null)
                    {
                        string sFileName = $@"{map_3d_guid}.{post.extName_3D}";
                        string filePath = Path.Combine(buildMapFileSaveAsPath, sFileName);
                        if (!Directory.Exists(buildMapFileSaveAsPath))
                        {
                            Directory.CreateDirectory(buildMapFileSaveAsPath);
                        }
                        // FileMode.Create replaces any existing file at that path.
                        using (FileStream fs = new FileStream(filePath, FileMode.Create))
                        {
                            post.Map3dFile.CopyTo(fs);
                        }
                    }
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    apiResult.Code = "0001";
                    apiResult.Msg = "監控主機IP不可重複";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The posted form is serialized into the log, together with the exception message,
                // so the failing input can be seen.
                var postStr = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + postStr);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }

            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<string>> EditBuildInfo([FromForm] BuildInfo post)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                // Same file-name check as SaveBuildInfo, because the extension is again used to
                // build a path.
                if (post.extName_3D != null && post.extName_3D.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new ArgumentException("Invalid file extension.", nameof(post.extName_3D));
                }
                bool judgeIPAddressRepeat = true;
                // Same IP and port conflict test as on save, excluding the building being edited.
                string judgeIPAddressWhere = "deleted = 0 AND ip_address = @ip_address AND ip_port = @ip_port AND building_tag != @building_tag";
                var buildInfos = await backendRepository.GetAllAsync<BuildInfo>("building", judgeIPAddressWhere, new { ip_address = post.Ip_address, ip_port = post.Ip_port, building_tag = post.building_tag });
                judgeIPAddressWhere = "deleted = 0 AND building_tag = @building_tag";
                // The current row is read before any update so that the previous saveName_3D and
                // extName_3D are still known when the old 3D file is deleted.
                var buildInfo = await backendRepository.GetOneAsync<BuildInfo>("building", judgeIPAddressWhere, new { building_tag = post.building_tag });
                if (buildInfos.Count == 0)
                {
                    judgeIPAddressRepeat = false;
                }
                if (judgeIPAddressRepeat == false)
                {
                    // urn_3D is only overwritten when a value is posted; the else branch leaves
                    // the stored value as it is.
                    if (post.urn_3D != null)
                    {
                        Dictionary<string, object> columObjects = new Dictionary<string, object>();
                        columObjects = new Dictionary<string, object> {
                                { "@full_name", post.Full_name},
                                { "@ip_address", post.Ip_address},
                                { "@ip_port", post.Ip_port},
                                { "@orgName_3D", post.orgName_3D},
                                { "@extName_3D", post.extName_3D},
                                { "@urn_3D", post.urn_3D},
                                { "@updated_by", myUserInfo.Userinfo_guid },
                                { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                                { "@building_tag", post.building_tag }
                            };
                        // The update is keyed by building_tag, the value the posted form carries
                        // for the row.
                        await backendRepository.UpdateOneByCustomTable(columObjects, "building", "building_tag = @building_tag");
                    }
                    else
                    {
                        Dictionary<string, object> columObjects = new Dictionary<string, object>();
                        columObjects = new Dictionary<string, object> {
                                { "@full_name", post.Full_name},
                                { "@ip_address", post.Ip_address},
                                { "@ip_port", post.Ip_port},
                                { "@orgName_3D", post.orgName_3D},
                                { "@extName_3D", post.extName_3D},
                                { "@updated_by", myUserInfo.Userinfo_guid  },
                                { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                                { "@building_tag", post.building_tag }
                            };
                        await backendRepository.UpdateOneByCustomTable(columObjects, "building", "building_tag = @building_tag");
                    }
                    

                    // A new 3D upload deletes the previous file, stores a new Guid as saveName_3D,
                    // and then writes the new file under that Guid and the posted extension.
                    if (post.orgName_3D != null && post.extName_3D != null && post.Map3dFile != null)
                    {
                        Guid map_3d_guid = Guid.NewGuid();
                        // buildInfo is dereferenced here, so this path expects a live row for the
                        // tag. If the lookup found none, the exception is caught and the caller
                        // gets "9999".
                        if (buildInfo.saveName_3D != null) {
                            var folderFunction = new FolderFunction();
                            folderFunction.DeleteFile(Path.Combine(buildMapFileSaveAsPath, buildInfo.saveName_3D + "." + buildInfo.extName_3D));
                        }
                        Dictionary<string, object> columObjects = new Dictionary<string, object>();
                        columObjects = new Dictionary<string, object> {
                                            { "@saveName_3D", map_3d_guid},
                                            { "@building_tag", post.building_tag }
                                        };
                        // saveName_3D is changed in its own update, separately from the field
                        // update above, and only when a file is replaced.
                        await backendRepository.UpdateOneByCustomTable(columObjects, "building", "building_tag = @building_tag");
                        string sFileName = $@"{map_3d_guid}.{post.extName_3D}";
                        string filePath = Path.Combine(buildMapFileSaveAsPath, sFileName);
                        if (!Directory.Exists(buildMapFileSaveAsPath))
                        {
                            Directory.CreateDirectory(buildMapFileSaveAsPath);
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.Create))
                        {
                            post.Map3dFile.CopyTo(fs);
                        }
                    }
                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
                else
                {
                    apiResult.Code = "0001";
                    apiResult.Msg = "監控主機IP不可重複";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var postStr = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + postStr);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }

            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneBuild(string tag)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                // Only a live building can be deleted; if none matches, the action returns "9998"
                // before any other check.
                string findDataWhere = "deleted = @Deleted AND building_tag = @Tag";
                var build = await backendRepository.GetOneAsync<BuildInfo>("building", findDataWhere, new { Deleted = 0, Tag = tag });
                if (build == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該區域資料";
                    return apiResult;
                }
                findDataWhere = "building_tag = @Tag";
                // Any building_menu row with this tag blocks the delete and returns "9997". This
                // lookup has no deleted filter.
                var buildMenus = await backendRepository.GetAllAsync<BuildMenu>("building_menu", findDataWhere, new { Tag = tag });
                if (buildMenus.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "區域選單中尚有選單正在使用該棟別，故無法刪除";
                    return apiResult;
                }

                findDataWhere = "deleted = 0 AND building_tag = @tag";
                // Live floors also block the delete. Their names are joined with "<br>" into Data
                // so the page can list them, for example "1F<br>2F".
                var floorDatas = await backendRepository.GetAllAsync<BuildFloor>("floor", findDataWhere, new { tag = tag });
                if (floorDatas.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "樓層設定中尚有以下樓層正在使用該棟別，故無法刪除";
                    apiResult.Data = $@"{string.Join("<br>", floorDatas.Select(x => x.Full_name).ToList())}";
                    return apiResult;
                }
                // Removal goes through the repository's DeleteOne, matching the tag against the
                // building_tag column, and only runs after both reference checks return nothing.
                await backendRepository.DeleteOne(tag, "building", "building_tag");

                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】building_tag=" + tag);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<List<string>>> ChangeBuildInfoPriority(PostBuildInfoPriority post)
        {
            var apiResult = new ApiResult<List<string>>();
            try
            {
                // One parameter set is built per submitted item and all sets are run against the
                // single UPDATE statement below. Priorities are written exactly as posted, with no
                // renumbering.
                List<Dictionary<string, object>> sqlParameters = new List<Dictionary<string, object>>();

                // A null list updates nothing, but the action still reports "0000".
                if (post.BuildInfoPriorities != null)
                {
                    foreach (var item in post.BuildInfoPriorities)
                    {
                        Dictionary<string, object> bdItem = new Dictionary<string, object>();
                        bdItem = new Dictionary<string, object> {
                                { "building_tag", item.Building_tag },
                                { "@priority", item.Priority },
                                { "@updated_by", myUserInfo.Userinfo_guid },
                                { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                            };
                        sqlParameters.Add(bdItem);
                    }
                    string updateSql = @"UPDATE building SET priority = @priority, updated_by = @updated_by, updated_at=@updated_at WHERE building_tag = @building_tag";
                    await backendRepository.ExecuteSql(updateSql, sqlParameters);
                }


                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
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
        public async Task<ApiResult<List<BuildFloor>>> BuildFloorList(string build_tag)
        {
            var apiResult = new ApiResult<List<BuildFloor>>();
            List<BuildFloor> datas = new List<BuildFloor>();
            try
            {
                // ".svg" is appended in SQL, so initMapName comes back as a file name. Floors are
                // listed in ascending priority.
                string sql = @"SELECT A.floor_guid, A.full_name, InitMapName + '.svg' AS 'initMapName', A.priority, A.created_at
                                   FROM floor A
                                   WHERE deleted = @deleted
                                   AND A.building_tag = @building_tag
                                   ORDER BY A.priority ASC";

                // Only non-deleted floors of the given building are returned; on an exception Code
                // is "9999" and Msg is left empty.
                datas = await backendRepository.GetAllAsync<BuildFloor>(sql, new { deleted = 0, building_tag = build_tag });

                apiResult.Code = "0000";
                apiResult.Data = datas;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }

            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<BuildFloor>> GetOneBuildFloor(string guid)
        {
            var apiResult = new ApiResult<BuildFloor>();
            try
            {
                string findDataWhere = "deleted = @Deleted AND floor_guid = @Guid";
                // The floor is looked up by guid among non-deleted rows. If the lookup yields
                // null, the property read below throws and the caller gets "9999".
                var datas = await backendRepository.GetOneAsync<BuildFloor>("floor", findDataWhere, new { Deleted = 0, Guid = guid });

                if (!string.IsNullOrEmpty(datas.InitMapName))
                {
                    // MapUrl is built from Floor_map_name, the Guid the stored SVG was saved
                    // under, and is only set when InitMapName is not empty. It is a relative URL
                    // served from wwwroot.
                    datas.MapUrl = "/upload/floor_map/" + datas.Floor_map_name + ".svg";
                }

                apiResult.Code = "0000";
                apiResult.Data = datas;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<string>> SaveBuildFloor([FromForm] BuildFloor post)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                string findDataWhere = "deleted = @Deleted AND floor_guid = @Guid";
                // Whether this is an insert or an update is decided by whether a live floor with
                // the posted guid exists. An empty or unknown Floor_guid leads to an insert, and
                // the insert always uses a freshly generated guid.
                var buildFloor = await backendRepository.GetOneAsync<BuildFloor>("floor", findDataWhere, new { Deleted = 0, Guid = post.Floor_guid });

                if (buildFloor == null)
                {
                    Guid floor_guid = Guid.NewGuid();
                    // floor_map_name gets its own Guid and is stored even when no map file is
                    // uploaded.
                    Guid floor_map_guid = Guid.NewGuid();
                    // Priority is counted only within the same building's live floors. If
                    // GetCurrentPriority returns 3, the new floor gets 4 and is listed last for
                    // that building.
                    var current_priority = await backendRepository.GetCurrentPriority("floor", "deleted = 0 AND building_tag = @building_tag", new { building_tag = post.Building_tag });
                    Dictionary<string, object> columObject = new Dictionary<string, object>();
                    columObject = new Dictionary<string, object> {
                                { "@floor_guid",floor_guid },
                                { "@building_tag", post.Building_tag },
                                { "@full_name", post.Full_name },
                                { "@InitMapName", post.InitMapName },
                                { "@floor_map_name", floor_map_guid },
                                { "@orgName_3D", post.orgName_3D },
                                { "@saveName_3D", post.saveName_3D },
                                { "@extName_3D", post.extName_3D },
                                { "@priority", current_priority + 1 },
                                { "@created_by", myUserInfo.Userinfo_guid }
                            };
                    await backendRepository.AddOneByCustomTable(columObject, "floor");
                    //---如果地圖檔不為null，則需要新增
                    if (post.MapFile != null)
                    {
                        // The map is always saved as "{floor_map_guid}.svg", whatever name or type
                        // the uploaded file had.
                        string sFileName = $@"{floor_map_guid}.svg";
                        string filePath = Path.Combine(mapFileSaveAsPath, sFileName);
                        if (!Directory.Exists(mapFileSaveAsPath))
                        {
                            Directory.CreateDirectory(mapFileSaveAsPath);
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.Create))
                        {
                            post.MapFile.CopyTo(fs);
                        }
                    }

                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else//修改
                {
                    //先更新該筆覺的主檔
                    Dictionary<string, object> columObject = new Dictionary<string, object>();
                    columObject = new Dictionary<string, object> {
                                { "@full_name", post.Full_name },
                                { "@InitMapName", post.InitMapName },
                                { "@updated_by", myUserInfo.Userinfo_guid },
                                { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                                { "@floor_guid", post.Floor_guid }
                            };
                    // An update only changes the name and InitMapName; the map columns change only
                    // when a new file is sent.
                    await backendRepository.UpdateOneByCustomTable(columObject, "floor", "floor_guid = @floor_guid");

                    // A new Guid is generated on every update but is only stored and used when a
                    // map file is present.
                    Guid floor_map_guid = Guid.NewGuid();
                    if (post.MapFile != null)
                    {
                        var fDelete = new FolderFunction();
                        // The old SVG is deleted using the stored Floor_map_name before the new
                        // name is written, so the replaced file is not left behind.
                        fDelete.DeleteFile(Path.Combine(mapFileSaveAsPath, buildFloor.Floor_map_name + ".svg"));
                        columObject = new Dictionary<string, object> {
                                { "@floor_map_name", floor_map_guid },
                                { "@floor_guid", post.Floor_guid }
                            };
                        // floor_map_name is updated before the new file is written; if the copy
                        // then fails, the row already points to the new name and the caller gets
                        // "9999".
                        await backendRepository.UpdateOneByCustomTable(columObject, "floor", "floor_guid = @floor_guid");
                        string sFileName = $@"{floor_map_guid}.svg";
                        string filePath = Path.Combine(mapFileSaveAsPath, sFileName);
                        if (!Directory.Exists(mapFileSaveAsPath))
                        {
                            Directory.CreateDirectory(mapFileSaveAsPath);
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.Create))
                        {
                            post.MapFile.CopyTo(fs);
                        }
                    }

                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                var postStr = JsonSerializer.Serialize(post);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + postStr);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }

        [HttpPost]
        public async Task<ApiResult<List<string>>> ChangeFloorPriority(PostFloorPriority post)
        {
            var apiResult = new ApiResult<List<string>>();
            try
            {
                // Same batch pattern as ChangeBuildInfoPriority, but each parameter set is matched
                // on floor_guid.
                List<Dictionary<string, object>> sqlParameters = new List<Dictionary<string, object>>();

                // A null list changes nothing and still returns "0000".
                if (post.FloorPriorities != null)
                {
                    foreach (var item in post.FloorPriorities)
                    {
                        Dictionary<string, object> bdItem = new Dictionary<string, object>();
                        bdItem = new Dictionary<string, object> {
                                { "@floor_guid", item.Floor_guid },
                                { "@priority", item.Priority },
                                { "@updated_by", myUserInfo.Userinfo_guid },
                                { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                            };
                        sqlParameters.Add(bdItem);
                    }
                    string updateSql = @"UPDATE floor SET priority = @priority, updated_by = @updated_by, updated_at=@updated_at WHERE floor_guid = @floor_guid";
                    await backendRepository.ExecuteSql(updateSql, sqlParameters);
                }


                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";


            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }


        /// <summary>
        /// 刪除該樓層資料
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneFloor(string guid)
        {
            var apiResult = new ApiResult<string>();
            try
            {
                string findDataWhere = "deleted = @Deleted AND floor_guid = @Guid";
                // Only a live floor can be deleted; if none matches, the action returns "9998"
                // before the reference check.
                var floorInfo = await backendRepository.GetOneAsync<BuildFloor>("floor", findDataWhere, new { Deleted = 0, Guid = guid });
                if (floorInfo == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該樓層設定";
                    return apiResult;
                }
                // Lists each live sub_system_floor row that uses the floor as "building name -
                // main system key - sub system key". The left joins keep a reference in the list
                // even when its building or variable rows have no match.
                string checkRelationship = @"SELECT
	                                        CONCAT(b.full_name, ' - ', mv.system_key, ' - ', sv.system_key)
                                        FROM (
	                                        SELECT
		                                        ssf.building_tag,
		                                        ssf.main_system_tag,
		                                        ssf.sub_system_tag
	                                        FROM sub_system_floor ssf
	                                        WHERE ssf.deleted = 0 AND ssf.floor_tag = @floor_tag
                                        ) ssf
                                        LEFT JOIN building b ON ssf.building_tag = b.building_tag AND b.deleted = 0
                                        LEFT JOIN variable mv ON ssf.main_system_tag = mv.system_value AND mv.system_type = @main_system_type AND mv.deleted = 0
                                        LEFT JOIN variable sv ON ssf.sub_system_tag = sv.system_value AND sv.system_type = @sub_system_type AND sv.deleted = 0";

                // The floor_tag parameter is filled with the floor's Full_name, so references are
                // matched by floor name. The two system types come from the base class and choose
                // which variable rows supply the displayed keys.
                var haveMenu = await backendRepository.GetAllAsync<string>(checkRelationship, new { floor_tag = floorInfo.Full_name, main_system_type = main_system_type, sub_system_type = sub_system_type });
                // Any reference returns "9997", with the listed names joined by "<br>" in Data,
                // and nothing is deleted.
                if (haveMenu.Count > 0)
                {
                    apiResult.Code = "9997";
                    apiResult.Msg = "區域選單中尚有以下選單正在使用該樓層，故無法刪除";
                    apiResult.Data = $@"{string.Join("<br>", haveMenu)}";
                    return apiResult;
                }

                // Removal goes through the repository's DeleteOne matched on floor_guid. The SVG
                // map file is not touched here.
                await backendRepository.DeleteOne(guid, "floor", "floor_guid");

                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The guid is logged before the exception message so the failed delete can be
                // traced to its floor.
                Logger.LogError("【" + controllerName + "/" + actionName + "】floor_guid=" + guid);
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
            }
            return apiResult;
        }
    }
}
