/*
 * Serves the back-office screens that manage devices, their sub-nodes, device kinds (icon, colours
 * and state points), device masters and import candidates, by running SQL through two repositories
 * and returning ApiResult envelopes. Each action wraps its work in a try/catch. Success sets Code
 * "0000". A missing live row sets "9998". Any exception sets "9999", logs the error under the
 * controller and action name, and is not rethrown. Device inserts and deletes end by calling
 * ResetDeviceGroup, which rebuilds the device_group summary table. SaveDeviceInfoAdd also calls
 * AddDeviceKind so that every imported building/system/name triple gets a device_kind row.
 * Uploaded icons are written to the folder held in deviceKindFileSaveAsPath and are served back
 * under deviceKindFilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Backend.Models;
using Repository.BackendRepository.Interface;
using System.Text.Json;
using Repository.Models;
using Microsoft.Extensions.Options;
using System.Web;
using FileInfo = Repository.Models.FileInfo;

namespace Backend.Controllers
{
    /// <summary>
    /// Several members used here but not declared in this class come from the base controller:
    /// Logger, controllerName, actionName, baseURL, myUserInfo, main_system_type and
    /// sub_system_type.
    /// </summary>
    public class DeviceManageController : MybaseController<DeviceManageController>
    {
        /// <summary>
        /// Used for generic table reads and writes, raw SQL, priority lookup and queuing background
        /// file uploads.
        /// </summary>
        private readonly IBackendRepository backendRepository;
        /// <summary>
        /// Used only for the bulk inserts in SaveDeviceInfoAdd and the combined device/disaster
        /// update in SaveDeviceInfoEdit.
        /// </summary>
        private readonly IDeviceManageRepository deviceManageRepository;
        /// <summary>
        /// Physical folder where device-kind images and device-master icons are written and
        /// deleted; it is set once in the constructor.
        /// </summary>
        private string deviceKindFileSaveAsPath = "";
        /// <summary>
        /// A relative URL segment, used only in DeviceTableList, where SQL joins it between baseURL
        /// and the stored image file name to build device_image_url.
        /// </summary>
        private string deviceKindFilePath = "upload/device_icon/";        // => 要跟 Startup.cs 的 OnPrepareResponse 路徑一致


        /// <summary>
        /// Both repositories arrive through dependency injection; the constructor only stores them
        /// and computes the icon folder.
        /// </summary>
        public DeviceManageController(
            IBackendRepository backendRepository,
            IDeviceManageRepository deviceManageRepository
            )
            : base()
        {
            this.backendRepository = backendRepository;
            this.deviceManageRepository = deviceManageRepository;
            // The path is resolved against the process working directory, not the content root, so
            // it lands under wwwroot only when the app is started from its project folder.
            deviceKindFileSaveAsPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "device_icon");
        }

        /// <summary>
        /// Renders the management page; every data call goes through the POST actions below.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }




        /// <summary>
        /// Builds the navigation tree building → main system → sub system → floor from
        /// building_menu and sub_system_floor, optionally narrowed by a text filter.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<BuildingCollapse>>> GetBuildingMenuCollapse(string filter)
        {
            ApiResult<List<BuildingCollapse>> apiResult = new ApiResult<List<BuildingCollapse>>();
            try
            {
                // The LEFT JOINs keep menu rows whose building or variable has been deleted or is
                // missing; those rows still appear, with null display names.
                string sql_raw = @"SELECT 
	                            bm.*,
	                            b.full_name AS bFull_name,
	                            b.priority AS bPriority,
	                            mv.system_key AS mFull_name,
	                            mv.system_priority AS mPriority,
	                            sv.system_key AS sFull_name,
	                            sv.system_priority AS sPriority
                            FROM building_menu bm 
                            LEFT JOIN building b ON bm.building_tag = b.building_tag AND b.deleted = 0
                            LEFT JOIN variable mv ON bm.main_system_tag = mv.system_value AND mv.deleted = 0
                            LEFT JOIN variable sv ON bm.sub_system_tag = sv.system_value AND sv.deleted = 0";
                // With a null or empty filter no WHERE clause is added and every building_menu row
                // is returned. Otherwise a row is kept when the filter text occurs inside the
                // building name, the main system key or the sub system key.
                if (!string.IsNullOrEmpty(filter))
                {
                    sql_raw += @" WHERE (
                                        b.full_name LIKE CONCAT('%', @Filter, '%')
                                    OR  mv.system_key LIKE CONCAT('%', @Filter, '%')
                                    OR  sv.system_key LIKE CONCAT('%', @Filter, '%')
                                  )";
                }
                // This ordering matters later: LINQ GroupBy keeps groups in the order their first
                // row appears, so building, main system and sub system order in the tree all come
                // from this ORDER BY.
                sql_raw += @" ORDER BY b.priority, mv.system_priority, sv.system_priority, sv.created_at DESC";

                // The filter is passed as a parameter even when the WHERE clause is absent; the
                // query then simply ignores it.
                List<BuildingMenuRawData> buildingMenuRawDatas = await backendRepository.GetAllAsync<BuildingMenuRawData>(sql_raw, new { Filter = filter });

                // Loads every live sub_system_floor row in one query, sorted by floor priority, so
                // the loops below can pick floors from memory instead of querying once per sub
                // system.
                string sql2 = @"SELECT 
	                                ssf.*,
	                                f.full_name AS fFull_name,
	                                f.InitMapName,
	                                f.floor_map_name,
	                                f.priority AS fPriority
                                FROM sub_system_floor ssf
                                LEFT JOIN floor f ON ssf.floor_tag = f.full_name AND ssf.building_tag = f.building_tag AND f.deleted = 0
                                WHERE ssf.deleted = 0
                                ORDER BY f.priority, f.created_at
";
                // null is passed because sql2 has no parameters.
                List<SubSystemFloorRawData> sub_Systems = await backendRepository.GetAllAsync<SubSystemFloorRawData>(sql2, null);




                // Example: rows (B1,M1,S1), (B1,M1,S2) and (B2,M1,S1) give two building groups; B1
                // then splits into one main group holding two sub groups.
                List<IGrouping<string, BuildingMenuRawData>> buildingMenuList = buildingMenuRawDatas
                    .GroupBy(x => x.building_tag).ToList();
                List<BuildingCollapse> buildingCollapses = new List<BuildingCollapse>();
                foreach (var buildingMenuItem in buildingMenuList)
                {
                    BuildingCollapse buildingCollapse = new BuildingCollapse();
                    buildingCollapse.Building_tag = buildingMenuItem.Key;
                    // All rows in a group share the same building_tag, so the first row's joined
                    // name stands for the whole group.
                    buildingCollapse.Full_name = buildingMenuItem.First().bFull_name;
                    buildingCollapse.Main_systems = new List<Main_system>();

                    // Groups inside the current building only, so the same main_system_tag under
                    // another building forms a separate node.
                    List<IGrouping<string, BuildingMenuRawData>> main_sys = buildingMenuItem.GroupBy(x => x.main_system_tag).ToList();
                    foreach (var main_sys_item in main_sys)
                    {
                        Main_system main_System = new Main_system();
                        main_System.Main_system_tag = main_sys_item.Key;
                        main_System.Full_name = main_sys_item.First().mFull_name;
                        main_System.Sub_systems = new List<Sub_system>();

                        // Sub systems are grouped inside the current main system and building,
                        // mirroring the two levels above.
                        List<IGrouping<string, BuildingMenuRawData>> sub_sys = main_sys_item.GroupBy(x => x.sub_system_tag).ToList();
                        foreach (var sub_sys_item in sub_sys)
                        {
                            Sub_system sub_System = new Sub_system();
                            sub_System.Sub_system_tag = sub_sys_item.Key;
                            sub_System.Full_name = sub_sys_item.First().sFull_name;
                            sub_System.Floors = new List<Floor>();

                            // Floors are matched on all three tags. Where keeps sql2's order, so
                            // floors come out by floor priority. A sub system with no matching
                            // rows keeps an empty Floors list rather than null.
                            List<SubSystemFloorRawData> floors = sub_Systems.Where(x => x.building_tag == buildingCollapse.Building_tag && x.main_system_tag == main_System.Main_system_tag && x.sub_system_tag == sub_System.Sub_system_tag).ToList();
                            foreach (SubSystemFloorRawData floor in floors)
                            {
                                Floor floorObj = new Floor();
                                floorObj.Floor_tag = floor.Floor_tag;
                                floorObj.Full_name = floor.fFull_name;
                                floorObj.InitMapName = floor.InitMapName;
                                floorObj.Floor_map_name = floor.Floor_map_name;

                                sub_System.Floors.Add(floorObj);
                            }

                            main_System.Sub_systems.Add(sub_System);
                        }

                        buildingCollapse.Main_systems.Add(main_System);
                    }

                    buildingCollapses.Add(buildingCollapse);
                }














                // Code "0000" with the assembled list marks success; when there are no menu rows
                // the list is simply empty.
                apiResult.Code = "0000";
                apiResult.Data = buildingCollapses;
            }
            catch (Exception ex)
            {
                // Any failure in either query or in grouping ends here; Data stays unset and only
                // the exception message is logged.
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// Lists the live devices for one building, main system, sub system and floor, with display
        /// names, kind colours/flash settings, an image URL, a disaster text and each device's
        /// nodes.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<Device>>> DeviceTableList(PostDeviceFilter post)
        {
            ApiResult<List<Device>> apiResult = new ApiResult<List<Device>>();
            try
            {
                // The inner subquery filters device rows first, so the joins only touch the
                // selected devices. The inner JOINs to building, variable and floor drop any
                // device whose tag has no match, while the LEFT JOIN to device_kind keeps devices
                // that have no kind row. In MySQL, CONCAT returns NULL when dk.device_image is
                // NULL, so device_image_url is then NULL. In Device_disaster_type_text, the
                // two-argument GROUP_CONCAT appends a comma to each disaster key and joins rows
                // with the default comma: keys X and Y give "X,,Y,".
                string sql_raw = @"SELECT 
		                            d.*,
		                            d.full_name AS Device_full_name,
		                            b.full_name AS Building_full_name,
		                            mv.system_key AS Main_system_full_name,
		                            sv.system_key AS Sub_system_full_name,
		                            f.full_name AS Floor_full_name,
		                            dk.device_image,
		                            CONCAT('" + baseURL + @"', '" + deviceKindFilePath + @"', dk.device_image) AS device_image_url,
		                            dk.device_close_color,
		                            dk.device_normal_color,
		                            dk.device_error_color,
		                            dk.device_normal_flashing,
		                            dk.device_close_flashing,
		                            dk.device_error_flashing,
                            (SELECT
		                            GROUP_CONCAT( IFNULL(system_key, ' '), ',')
		                            FROM device_disaster dd 
		                            JOIN variable v ON v.deleted = 0 AND v.system_type = 'disaster' AND v.system_value = dd.device_system_value
		                            WHERE dd.device_guid = d.device_guid
                            ) AS Device_disaster_type_text
                            FROM ( 
		                            SELECT * 
				                            FROM device d
				                            WHERE d.device_building_tag = @building_tag
						                            AND d.device_system_tag = @main_system_tag
						                            AND d.device_name_tag = @sub_system_tag
						                            AND d.device_floor_tag = @floor_tag
						                            AND d.deleted = 0
                            ) d
                            JOIN building b ON d.device_building_tag = b.building_tag
                            JOIN variable mv ON d.device_system_tag = mv.system_value AND mv.system_type = @main_system_type
                            JOIN variable sv ON d.device_name_tag = sv.system_value AND sv.system_type = @sub_system_type
                            JOIN floor f ON d.device_floor_tag = f.full_name  AND d.device_building_tag = f.building_tag
                            LEFT JOIN device_kind dk ON dk.device_building_tag = d.device_building_tag AND dk.device_system_tag = d.device_system_tag AND dk.device_name_tag = d.device_name_tag
                            ORDER BY d.priority ASC, d.device_number ASC";


                // Node query run once for each device returned above. It returns only live nodes,
                // in priority order, and aliases full_name to the property name the DeviceNode
                // model expects.
                string sql_node = @"SELECT
                                    dn.device_node_guid,
                                    dn.device_guid,
                                    dn.full_name AS Device_node_full_name,
                                    dn.device_node_coordinate,
                                    dn.priority
                                FROM device_node dn 
                                WHERE dn.deleted = 0 AND dn.device_guid = @device_guid
                                ORDER BY dn.priority ASC";

                // PostDeviceFilter field names differ from the SQL parameter names, so they are
                // mapped here: device_system_tag feeds main_system_tag and device_name_tag feeds
                // sub_system_tag. The two system types come from the base controller.
                List<Device> devices = await backendRepository.GetAllAsync<Device>(sql_raw,
                    new
                    {
                        building_tag = post.building_tag,
                        main_system_tag = post.device_system_tag,
                        sub_system_tag = post.device_name_tag,
                        floor_tag = post.device_floor_tag,
                        main_system_type,
                        sub_system_type
                    }
                    );
                // This issues one extra round trip per device. With N devices the action runs N+1
                // queries, awaited one after another.
                foreach (Device device in devices)
                {
                    List<DeviceNode> deviceNodes = await backendRepository.GetAllAsync<DeviceNode>(sql_node,
                        new { device_guid = device.Device_guid });
                    device.Device_nodes = deviceNodes;
                }

                apiResult.Code = "0000";
                apiResult.Data = devices;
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
        /// Returns one live device by guid with its display names and its device_disaster rows.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<Device>> GetOneDevice(string guid)
        {
            ApiResult<Device> apiResult = new ApiResult<Device>();
            try
            {
                // Here the floor join matches on floor name only; the variable joins are limited
                // to the main and sub system types, as in DeviceTableList.
                string sql_raw = @"SELECT 
                                        d.*,
                                        d.full_name AS Device_full_name,
                                        b.full_name AS Building_full_name,
                                        mv.system_key AS Main_system_full_name,
                                        sv.system_key AS Sub_system_full_name,
                                        f.full_name AS Floor_full_name
                                        FROM (
                                            SELECT *
                                            FROM device d
                                            WHERE 
                                                    d.device_guid = @Device_guid
                                                AND d.deleted = @Deleted
                                        ) d
                                        JOIN building b ON d.device_building_tag = b.building_tag
                                        JOIN variable mv ON d.device_system_tag = mv.system_value AND mv.system_type = @main_system_type
                                        JOIN variable sv ON d.device_name_tag = sv.system_value AND sv.system_type = @sub_system_type
                                        JOIN floor f ON d.device_floor_tag = f.full_name
                                        ";

                // Deleted = 0 is bound to @Deleted, so soft-deleted devices are not returned.
                Device device = await backendRepository.GetOneAsync<Device>(sql_raw,
                    new
                    {
                        Device_guid = guid,
                        Deleted = 0,
                        main_system_type,
                        sub_system_type
                    }
                    );

                // Uses the table/where/parameters/order overload, with an empty order string, to
                // load every device_disaster row for this device.
                List<DeviceDisaster> deviceDisasters = await backendRepository.GetAllAsync<DeviceDisaster>("device_disaster", "Device_guid = @Device_guid", new { Device_guid = device.Device_guid }, "");
                device.Device_disasters = deviceDisasters;





                apiResult.Code = "0000";
                apiResult.Data = device;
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
        /// Returns the variable rows whose system_type is 'disaster'; these are the values stored
        /// in device_disaster.device_system_value and grouped in device_group.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<Variable>>> GetDisasterList()
        {
            ApiResult<List<Variable>> apiResult = new ApiResult<List<Variable>>();
            try
            {
                // The empty last argument is the order clause, so rows come back in database
                // order.
                List<Variable> variables = await backendRepository.GetAllAsync<Variable>("variable",
                    "system_type = @System_type",
                    new { System_type = "disaster" },
                    "");

                apiResult.Code = "0000";
                apiResult.Data = variables;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// Bulk-creates devices from an uploaded JSON file of selected devices. All of them share
        /// the post's building, system, floor and sub system tags. Disaster links are inserted
        /// next, then device_group is rebuilt, then a device_kind row is made if one is missing.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveDeviceInfoAdd(PostDeviceInfoAdd post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                List<Dictionary<string, object>> dicts = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> device_disaster_dicts = new List<Dictionary<string, object>>();
                PostDeviceKind postDeviceKind = new PostDeviceKind();



                // The device list arrives as an uploaded JSON file rather than a form field, and
                // replaces whatever post.SelectedDevices held. A malformed file throws here, so
                // nothing is inserted and Code is "9999".
                using (StreamReader reader = new StreamReader(post.SelectedDevicesFile.OpenReadStream()))
                {
                    string SelectedDevicesFile = reader.ReadToEnd();
                    post.SelectedDevices = JsonSerializer.Deserialize<List<SelcectedDeviceAdd>>(SelectedDevicesFile);
                }


                // All rows are collected in memory first and inserted by two bulk calls after the
                // loop, so a failure inside the loop leaves the database untouched.
                foreach (SelcectedDeviceAdd selcectedDevice in post.SelectedDevices)
                {
                    // A fresh guid per device; the same guid is reused as the key of that device's
                    // disaster rows.
                    Guid guid = Guid.NewGuid();

                    // Device_number is expected to hold at least eight underscore-separated parts.
                    // With fewer parts, indexing [6] or [7] throws IndexOutOfRangeException and
                    // the whole request fails with "9999". Example: "P0_P1_P2_P3_P4_P5_P6_P7"
                    // gives area "P0", last name "P6" and serial "P7".
                    string[] device_numbers = selcectedDevice.Device_number.Split("_");
                    // An empty first segment, as in "_P1_…", stores an empty string as the area;
                    // null is never stored.
                    string area = (!string.IsNullOrEmpty(device_numbers[0])) ? device_numbers[0] : "";
                    string buildingTag = (!string.IsNullOrEmpty(post.Building_tag)) ? post.Building_tag : "";
                    string systemTag = (!string.IsNullOrEmpty(post.Main_system_tag)) ? post.Main_system_tag : "";
                    string nameTag = (!string.IsNullOrEmpty(post.Sub_system_tag)) ? post.Sub_system_tag : "";
                    string floorTag = (!string.IsNullOrEmpty(post.Floor_tag)) ? post.Floor_tag : "";

                    // Only segments 0, 6 and 7 are read; segments 1 to 5 are not stored in
                    // separate columns, but the full Device_number is kept.
                    string ser1 = (!string.IsNullOrEmpty(device_numbers[6])) ? device_numbers[6] : "";
                    string ser = (!string.IsNullOrEmpty(device_numbers[7])) ? device_numbers[7] : "";
                    // Only layer-3 categories "L1" and "L2" get a master key, made by joining
                    // building and sub system tags with no separator: building "B" and sub system
                    // "S" give "BS". Every other category gets "NA".
                    string device_master = "NA"; if (selcectedDevice.Device_system_category_layer3 == "L1" || selcectedDevice.Device_system_category_layer3 == "L2") {
                        device_master = buildingTag + nameTag;
                    }


                    // Keys carry the "@" prefix and match column names; AddMutiByCustomTable
                    // receives them together with the target table name.
                    Dictionary<string, object> dict = new Dictionary<string, object>()
                    {
                        { "@device_guid", guid },
                        { "@device_area_tag", area },
                        { "@device_building_tag", buildingTag },
                        { "@device_system_tag", systemTag },
                        { "@device_floor_tag", floorTag },
                        { "@device_name_tag", nameTag },
                        { "@device_serial_tag", ser },
                        { "@device_last_name", ser1 },
                        { "@device_master", device_master },
                        { "@device_number", selcectedDevice.Device_number },
                        { "@device_system_category_layer3", selcectedDevice.Device_system_category_layer3 },
                        { "@created_by", myUserInfo.Userinfo_guid },
                    };

                    // Rebuilt on every pass, but every pass uses the same post-level tags, so the
                    // last value is the same as any other. With an empty device list it stays the
                    // blank instance created before the loop.
                    postDeviceKind = new PostDeviceKind
                    {
                        Device_building_tag = buildingTag,
                        Device_system_tag = systemTag,
                        Device_floor_tag = floorTag,
                        Device_name_tag = nameTag
                    };
                    dicts.Add(dict);

                    // A null, empty or whitespace-only disaster string adds no device_disaster
                    // rows for that device.
                    if (!string.IsNullOrWhiteSpace(selcectedDevice.Device_disasters))
                    {
                        // Trim removes only the outer spaces. " D1, D2 " becomes "D1" and " D2",
                        // so the space before D2 is kept in the second value.
                        string[] multipleDisaster = selcectedDevice.Device_disasters.Trim().Split(",");
                        foreach (var ss1 in multipleDisaster)
                        {
                            Dictionary<string, object> device_disaster_dict = new Dictionary<string, object>()
                            {
                                { "@device_guid", guid },
                                { "@device_system_value", ss1 }
                            };
                            device_disaster_dicts.Add(device_disaster_dict);
                        }
                    }



                }

                // Devices are inserted before their disaster rows, and both come before
                // ResetDeviceGroup, so the rebuilt counts include the new devices.
                await deviceManageRepository.AddMutiByCustomTable(dicts, "device");
                // Skips the second bulk call when no device listed a disaster.
                if (device_disaster_dicts.Count() > 0)
                {
                    await deviceManageRepository.AddMutiByCustomTable(device_disaster_dicts, "device_disaster");
                }

                // Must run after both inserts: device_group is built from device joined to
                // device_disaster, so devices added later would be missing from the counts.
                await ResetDeviceGroup();
                // Creates a default kind row for the shared building/system/name triple only if
                // none exists yet; existing kind settings are not changed.
                await AddDeviceKind(postDeviceKind);

                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The whole post, including the deserialized device list, is logged before the
                // exception message, so the failing input can be found in the log.
                string postString = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postString);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// Updates a live device's name, coordinate, IP and port, and passes its new disaster list
        /// to the repository in one call.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveDeviceInfoEdit(PostDeviceInfoEdit post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // The lookup requires deleted = 0, so editing a soft-deleted device returns "9998"
                // instead of updating it.
                Device device = await backendRepository.GetOneAsync<Device>("device", "deleted = @Deleted AND device_guid = @Guid", new { Deleted = 0, Guid = post.Device_guid }, "");
                if (device == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該設備";
                    return apiResult;
                }

                // Stays null unless both coordinates are given; sending only one coordinate
                // therefore sends a null coordinate.
                string device_coordinate = null;
                if (post.Device_coordinate_x != null && post.Device_coordinate_y != null)
                {
                    device_coordinate = Math.Round(Convert.ToDouble(post.Device_coordinate_x), 3).ToString() + "," + Math.Round(Convert.ToDouble(post.Device_coordinate_y), 3).ToString();
                }



                // Only these columns are handed to the repository; tags, number and category are
                // not part of an edit.
                Dictionary<string, object> updatePars = new Dictionary<string, object>()
                {
                    { "@full_name", post.Full_name },
                    { "@device_coordinate", device_coordinate },
                    { "@device_ip", post.Device_ip },
                    { "@device_port", post.Device_port },
                    { "@updated_by", myUserInfo.Userinfo_guid },
                    { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };


                // A null Device_disasters gives an empty list, which is still passed on, so the
                // repository decides what an empty list means for the existing links.
                List<Dictionary<string, object>> device_disaster_dicts = new List<Dictionary<string, object>>();
                if (post.Device_disasters != null)
                {
                    foreach (string ss in post.Device_disasters)
                    {
                        Dictionary<string, object> device_disaster_dcit = new Dictionary<string, object>()
                        {
                            { "device_guid", device.Device_guid },
                            { "@device_system_value", ss },
                        };
                        device_disaster_dicts.Add(device_disaster_dcit);
                    }

                }

                // The repository receives the device guid, the column values and the disaster rows
                // together.
                await deviceManageRepository.UpdateOneDeviceInfo(device.Device_guid, updatePars, device_disaster_dicts);

                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                string postString = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postString);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }


        /// <summary>
        /// Soft-deletes a device by setting deleted = 1 and then rebuilds device_group so the
        /// counts leave it out.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneDevice(string guid)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // A device that is already soft-deleted counts as not found and yields "9998".
                Device device = await backendRepository.GetOneAsync<Device>("device", "deleted = @Deleted AND device_guid = @Guid", new { Deleted = 0, Guid = guid }, "");
                if (device == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該設備";
                    return apiResult;
                }

                // The row is kept; only the flag and the audit columns change.
                Dictionary<string, object> pars = new Dictionary<string, object>()
                {
                    { "@deleted", 1 },
                    { "@updated_by", myUserInfo.Userinfo_guid },
                    { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                // The WHERE text is built from the guid read back from the database, not from the
                // request value directly.
                await backendRepository.UpdateOneByCustomTable(pars, "device", "device_guid='" + device.Device_guid + "'");

                #region 更新 device_group 資料  
                // device_group counts only rows with d.deleted = 0, so rebuilding after the flag
                // is set removes this device from the totals.
                await ResetDeviceGroup();
                #endregion

                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】 GUID = " + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;

        }


        /// <summary>
        /// Stores a coordinate string on either a device or one of its nodes. An empty
        /// Device_node_guid selects the device; otherwise the node is updated and Device_guid is
        /// not used.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveDeviceCoordinate(PostDeviceCoordinate post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // Null or empty both take the device branch.
                if (string.IsNullOrEmpty(post.Device_node_guid))
                {
                    Device device = await backendRepository.GetOneAsync<Device>("device", "deleted = @Deleted AND device_guid = @Guid", new { Deleted = 0, Guid = post.Device_guid }, "");
                    if (device == null)
                    {
                        apiResult.Code = "9998";
                        apiResult.Msg = "查無該設備";
                        return apiResult;
                    }

                    // post.Coordinate is stored exactly as sent; unlike SaveDeviceInfoEdit, it is
                    // not rounded here.
                    Dictionary<string, object> pars = new Dictionary<string, object>()
                    {
                        { "@device_coordinate", post.Coordinate },
                        { "@updated_by", myUserInfo.Userinfo_guid },
                        { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                    };
                    await backendRepository.UpdateOneByCustomTable(pars, "device", "device_guid='" + device.Device_guid + "'");

                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
                else
                {
                    // Node lookup likewise ignores soft-deleted nodes and returns "9998" with its
                    // own message when none is found.
                    DeviceNode node = await backendRepository.GetOneAsync<DeviceNode>("device_node", "deleted = @Deleted AND device_node_guid = @Guid", new { Deleted = 0, Guid = post.Device_node_guid }, "");
                    if (node == null)
                    {
                        apiResult.Code = "9998";
                        apiResult.Msg = "查無該設備子節點";
                        return apiResult;
                    }

                    // Only the coordinate and audit columns change; the node name and priority are
                    // kept.
                    Dictionary<string, object> pars = new Dictionary<string, object>()
                    {
                        { "@device_node_coordinate", post.Coordinate },
                        { "@updated_by", myUserInfo.Userinfo_guid },
                        { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                    };
                    await backendRepository.UpdateOneByCustomTable(pars, "device_node", "device_node_guid='" + node.Device_node_guid + "'");

                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }





            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                string postString = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postString);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// Returns one live node with full_name aliased to Device_node_full_name. When nothing
        /// matches, Data is whatever GetOneAsync returns and Code is still "0000".
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<DeviceNode>> GetOneDeviceNode(string guid)
        {
            ApiResult<DeviceNode> apiResult = new ApiResult<DeviceNode>();
            try
            {
                // The alias is needed because the DeviceNode model reads the name from
                // Device_node_full_name, as the node list in DeviceTableList does.
                string sql = @"SELECT 
                                    dn.*,
                                    dn.full_name AS Device_node_full_name
                                FROM device_node dn
                                WHERE dn.deleted = @Deleted
                                    AND dn.device_node_guid = @Device_node_guid
                                        ";

                // The local is named device but holds a DeviceNode.
                DeviceNode device = await backendRepository.GetOneAsync<DeviceNode>(sql,
                    new
                    {
                        Deleted = 0,
                        Device_node_guid = guid
                    }
                    );



                apiResult.Code = "0000";
                // Callers must check Data; a missing node is not reported as "9998" here, unlike
                // the save and delete actions.
                apiResult.Data = device;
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
        /// Upsert for a device node, keyed by Device_node_guid. If no live node matches, including
        /// when the guid is empty or unknown, a new node is inserted under Device_guid. Otherwise
        /// the name and coordinate are updated.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveDeviceNode(PostDeviceNode post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // This lookup decides between add and edit; a soft-deleted node's guid leads to a
                // new insert, not a revival.
                DeviceNode deviceNode = await backendRepository.GetOneAsync<DeviceNode>("device_node", "deleted = @Deleted AND device_node_guid = @Guid", new { Deleted = 0, Guid = post.Device_node_guid }, "");

                // Same rule as SaveDeviceInfoEdit: both coordinates are rounded to three decimals
                // and joined with a comma, otherwise null.
                string coordinate = null;
                if (post.Device_node_coordinate_x != null && post.Device_node_coordinate_y != null)
                {
                    coordinate = Math.Round(Convert.ToDouble(post.Device_node_coordinate_x), 3).ToString() + "," + Math.Round(Convert.ToDouble(post.Device_node_coordinate_y), 3).ToString();
                }

                //add
                if (deviceNode == null)
                {
                    // The server makes a new guid; the guid in the request is not reused for the
                    // new row.
                    Guid guid = Guid.NewGuid();
                    // New nodes go to the end. If GetCurrentPriority returns 5, the node is stored
                    // with priority 6, which the node query in DeviceTableList sorts last.
                    int priority = await backendRepository.GetCurrentPriority("device_node");
                    int newpriority = priority;
                    var dict2 = new Dictionary<string, object>();

                    // Replaces the empty dictionary made just above; only this instance is
                    // inserted.
                    dict2 = new Dictionary<string, object>()
                    {
                        { "@device_node_guid", guid },
                        { "@device_guid", post.Device_guid },
                        { "@full_name", post.Full_name },
                        { "@device_node_coordinate", coordinate },
                        { "@priority", newpriority + 1 },
                        { "@created_by", myUserInfo.Userinfo_guid }
                    };

                    // Device_guid is stored as sent; this action does not check that a live device
                    // with that guid exists.
                    await backendRepository.AddOneByCustomTable(dict2, "device_node");

                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";


                    // The early return keeps the add path from falling through into the update
                    // below.
                    return apiResult;
                }


                // An edit cannot change device_guid or priority; with no coordinates the
                // coordinate column gets null.
                Dictionary<string, object> pars = new Dictionary<string, object>()
                {
                    { "@full_name", post.Full_name },
                    { "@device_node_coordinate", coordinate },
                    { "@updated_by", myUserInfo.Userinfo_guid },
                    { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                // Updates by the guid read from the database, which by this point is known to
                // exist and be live.
                await backendRepository.UpdateOneByCustomTable(pars, "device_node", "device_node_guid='" + deviceNode.Device_node_guid + "'");

                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";

            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                string postString = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postString);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// Soft-deletes one node by setting deleted = 1; the node query and lookups in this
        /// controller then skip it.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteOneDeviceNode(string guid)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // A missing or already deleted node gives "9998".
                DeviceNode node = await backendRepository.GetOneAsync<DeviceNode>("device_node", "deleted = @Deleted AND device_node_guid = @Guid", new { Deleted = 0, Guid = guid }, "");
                if (node == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = "查無該設備子節點";
                    return apiResult;
                }

                // Same audit pattern as the device delete; device_group is not rebuilt, since it
                // does not count nodes.
                Dictionary<string, object> pars = new Dictionary<string, object>()
                {
                    { "@deleted", 1 },
                    { "@updated_by", myUserInfo.Userinfo_guid },
                    { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                await backendRepository.UpdateOneByCustomTable(pars, "device_node", "device_node_guid='" + node.Device_node_guid + "'");

                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】 GUID = " + guid);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }






        /// <summary>
        /// Turns the import_niagara_tag table into a four-level filter tree: building → system →
        /// floor → distinct name tags, for choosing which import batch to show.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<DeviceImportCheckTempFilter>>> GetDeviceImportCheckTempFilter()
        {
            ApiResult<List<DeviceImportCheckTempFilter>> apiResult = new ApiResult<List<DeviceImportCheckTempFilter>>();
            try
            {

                // No where clause and no parameters, so every import row is read; the order string
                // sorts by all four tags, and that decides the order of each level.
                List<DeviceImportCheckTempRawData> rawDatas = await backendRepository.GetAllAsync<DeviceImportCheckTempRawData>(
                    "import_niagara_tag",
                    null, null
                    , "device_building_tag, device_system_tag, device_floor_tag, device_name_tag"
                    );

                //1. 東別分類
                List<IGrouping<string, DeviceImportCheckTempRawData>> group_device_building_tag = rawDatas.GroupBy(x => x.Device_building_tag).ToList();

                // One entry per distinct building tag, in sorted order.
                List<DeviceImportCheckTempFilter> result = new List<DeviceImportCheckTempFilter>();
                foreach (IGrouping<string, DeviceImportCheckTempRawData> items in group_device_building_tag)
                {
                    DeviceImportCheckTempFilter item = new DeviceImportCheckTempFilter();
                    item.Device_building_tag = items.Key;
                    item.Device_system_tags = new List<ImportTempDeviceSystemTag>();

                    List<IGrouping<string, DeviceImportCheckTempRawData>> group_device_system_tag = items.GroupBy(x => x.Device_system_tag).ToList();

                    foreach (IGrouping<string, DeviceImportCheckTempRawData> items1 in group_device_system_tag)
                    {
                        ImportTempDeviceSystemTag item1 = new ImportTempDeviceSystemTag();
                        item1.Device_system_tag = items1.Key;
                        item1.Device_floor_tags = new List<ImportTempDeviceFloorTag>();

                        List<IGrouping<string, DeviceImportCheckTempRawData>> group_device_floor_tag = items1.GroupBy(x => x.Device_floor_tag).ToList();
                        foreach (IGrouping<string, DeviceImportCheckTempRawData> items2 in group_device_floor_tag)
                        {
                            ImportTempDeviceFloorTag item2 = new ImportTempDeviceFloorTag();
                            item2.Device_floor_tag = items2.Key;
                            item2.Device_name_tags = new List<string>();

                            // Grouping by name tag removes repeats, so each name appears once per
                            // floor even if many import rows share it.
                            List<IGrouping<string, DeviceImportCheckTempRawData>> group_device_name_tag = items2.GroupBy(x => x.Device_name_tag)
                                .ToList();
                            foreach (IGrouping<string, DeviceImportCheckTempRawData> items3 in group_device_name_tag)
                            {
                                // Only the key is kept; the import rows themselves are not
                                // returned by this action.
                                item2.Device_name_tags.Add(items3.Key);
                            }

                            item1.Device_floor_tags.Add(item2);
                        }

                        item.Device_system_tags.Add(item1);
                    }


                    result.Add(item);
                }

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




        /// <summary>
        /// Lists import rows for one building/system/floor/name combination that are not yet live
        /// devices, in the shape the device list uses.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<DeviceImportCheckTemp>>> DeviceImportCheckTempTableList(DeviceImportCheckTemp post)
        {
            ApiResult<List<DeviceImportCheckTemp>> apiResult = new ApiResult<List<DeviceImportCheckTemp>>();
            try
            {
                // Rows whose niagara_tags equals the device_number of any live device are left
                // out, so devices already imported disappear from the list. Both sides are
                // converted to nchar before comparing. device_last_name_tag is returned as
                // device_name_tag and niagara_tags as device_number. The two disaster columns are
                // fixed at 0. GROUP BY on every selected column removes duplicate import rows.
                string sql_raw = @"SELECT
	                            di.device_building_tag,
	                            di.device_system_tag,
	                            di.device_floor_tag,
	                            di.device_last_name_tag as device_name_tag,
	                            di.device_serial_tag,
                                0 as Device_disasters,
                                0 as Device_disaster_type_text,
	                            di.niagara_tags as device_number
                            FROM
	                            (
	                            SELECT
		                            * 
	                            FROM
		                            import_niagara_tag intag 
	                            WHERE
		                            device_building_tag = @Device_building_tag 
		                            AND device_system_tag = @Device_system_tag
		                            AND device_floor_tag = @Device_floor_tag
		                            AND device_name_tag = @Device_name_tag
		                            AND convert(intag.niagara_tags, nchar) NOT IN ( SELECT convert(d.device_number, nchar) FROM device d WHERE d.deleted = 0 ) 
	                            ) di 
                            GROUP BY
	                            di.device_building_tag,
	                            di.device_system_tag,
	                            di.device_floor_tag,
                                di.device_last_name_tag,
	                            di.device_serial_tag,
	                            di.niagara_tags";

                // The posted model itself is the parameter object, so its Device_* properties must
                // match the @Device_* names in the SQL.
                List<DeviceImportCheckTemp> list = await backendRepository.GetAllAsync<DeviceImportCheckTemp>(sql_raw, post);


                apiResult.Code = "0000";
                apiResult.Data = list;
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
        /// Lists one row per distinct building/system/sub-system combination among live devices,
        /// with its device_kind settings. Kind columns are null where no kind row exists yet.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<DeviceKind>>> DeviceKindTableList(PostDeviceFilter post)
        {
            ApiResult<List<DeviceKind>> apiResult = new ApiResult<List<DeviceKind>>();
            try
            {
                // Floor is commented out in the select, the filter, the grouping and the join, so
                // one kind row covers a sub system on every floor. The LEFT JOIN keeps
                // combinations without a kind, whose device_kind_guid is then null.
                string sql_raw = @"SELECT 
			                    dk.device_kind_guid,
			                    dd.device_building_tag,
			                    dd.device_system_tag,
			                    -- dd.device_floor_tag,
			                    dd.device_name_tag,
			                    dk.device_image,
			                    dk.device_normal_text,
			                    dk.device_normal_point_name,
			                    dk.device_normal_point_col,
			                    dk.device_normal_point_value,
			                    dk.device_normal_color,
			                    dk.device_normal_flashing,
			                    dk.device_close_text,
			                    dk.device_close_point_name,
			                    dk.device_close_point_col,
			                    dk.device_close_point_value,
			                    dk.device_close_color,
			                    dk.device_close_flashing,
			                    dk.device_error_text,
			                    dk.device_error_point_name,
			                    dk.device_error_point_col,
			                    dk.device_error_point_value,
			                    dk.device_error_color,
			                    dk.device_error_flashing,
			                    dk.device_error_independent
                            FROM ( SELECT
		                            d.device_building_tag,
		                            d.device_system_tag,
		                            -- d.device_floor_tag,
		                            d.device_name_tag
			                            FROM ( 
				                            SELECT * 
					                            FROM device d
					                            WHERE 
							                            d.device_building_tag = @building_tag
							                            AND d.device_system_tag = @device_system_tag
							                            AND d.device_name_tag = @device_name_tag
							                            -- AND d.floor_guid = @Floor_tag
							                            AND d.deleted = 0
			                            ) d
		                            GROUP BY d.device_building_tag,
				                             d.device_system_tag,
				                             -- d.device_floor_tag,
				                             d.device_name_tag) dd
                            LEFT JOIN device_kind dk ON dd.device_building_tag = dk.device_building_tag
				                            AND dd.device_system_tag = dk.device_system_tag
				                            -- AND dd.device_floor_tag = dk.device_floor_tag
				                            AND dd.device_name_tag = dk.device_name_tag";

                // Post is bound directly; building_tag, device_system_tag and device_name_tag fill
                // the matching parameters, and the floor is not used.
                List<DeviceKind> deviceKinds = await backendRepository.GetAllAsync<DeviceKind>(sql_raw, post);


                apiResult.Code = "0000";
                apiResult.Data = deviceKinds;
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
        /// Reads one device_kind by guid. The Deleted value in the parameter object is not
        /// referenced in the where text.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<DeviceKind>> GetOneDevicekind(string guid)
        {
            ApiResult<DeviceKind> apiResult = new ApiResult<DeviceKind>();
            try
            {
                // A guid that matches nothing leaves Data as whatever GetOneAsync returns, with
                // Code "0000".
                DeviceKind deviceKind = await backendRepository.GetOneAsync<DeviceKind>("device_kind",
                    "device_kind_guid = @Device_kind_guid",
                    new { Deleted = 0, Device_kind_guid = guid },
                    "");

                apiResult.Code = "0000";
                apiResult.Data = deviceKind;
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
        /// Inserts a device_kind row for a building/system/name triple only when no row with that
        /// triple exists; otherwise it does nothing. It has no try/catch, so exceptions pass to the
        /// caller, which in SaveDeviceInfoAdd turns them into "9999".
        /// </summary>
        public async System.Threading.Tasks.Task AddDeviceKind(PostDeviceKind post)
        {

            //先確認有無相同
            var deviceKind = await backendRepository.GetOneAsync<DeviceKind>("device_kind",
                "device_building_tag = @building_tag and device_system_tag = @system_tag and device_name_tag = @name_tag",
                new { 
                    building_tag = post.Device_building_tag,
                    system_tag = post.Device_system_tag,
                    name_tag = post.Device_name_tag
                }, 
                "");

            //沒找到就新增一筆
            if (deviceKind == null) {
                // The guid is made only on the insert path, so an existing kind keeps its own
                // guid.
                Guid guid = Guid.NewGuid();
                // The image and the three point names are always null here; text, colour and point
                // fields take whatever the passed PostDeviceKind holds. From SaveDeviceInfoAdd
                // only the four tags are set.
                Dictionary<string, object> pars = new Dictionary<string, object>()
                {
                    { "@device_kind_guid", guid },
                    { "@device_building_tag", post.Device_building_tag },
                    { "@device_system_tag", post.Device_system_tag },
                    { "@device_name_tag", post.Device_name_tag },
                    { "@device_image", null },
                    { "@device_normal_text", post.Device_normal_text },
                    { "@device_normal_point_guid", post.Device_normal_point_guid },
                    { "@device_normal_point_name", null },
                    { "@device_normal_point_col", post.Device_normal_point_col },
                    { "@device_normal_point_value", post.Device_normal_point_value },
                    { "@device_normal_color", post.Device_normal_color },
                    { "@device_normal_flashing", post.Device_normal_flashing },
                    { "@device_close_text", post.Device_close_text },
                    { "@device_close_point_guid", post.Device_close_point_guid },
                    { "@device_close_point_name", null },
                    { "@device_close_point_col", post.Device_close_point_col },
                    { "@device_close_point_value", post.Device_close_point_value },
                    { "@device_close_color", post.Device_close_color },
                    { "@device_close_flashing", post.Device_close_flashing },
                    { "@device_error_text", post.Device_error_text },
                    { "@device_error_point_guid", post.Device_error_point_guid },
                    { "@device_error_point_name", null },
                    { "@device_error_point_col", post.Device_error_point_col },
                    { "@device_error_point_value", post.Device_error_point_value },
                    { "@device_error_color", post.Device_error_color },
                    { "@device_error_flashing", post.Device_error_flashing },
                    { "@device_error_independent", post.Device_error_independent },
                    { "@created_by", myUserInfo.Userinfo_guid }
                };

                // The existence check and this insert are separate calls, so two requests for the
                // same triple can each see no row before either inserts.
                await backendRepository.AddOneByCustomTable(pars, "device_kind");
            }


        }


        /// <summary>
        /// Add-or-edit for a device kind keyed by Device_kind_guid. An unknown guid inserts a new
        /// kind with its own guid, an optional validated image and point names looked up from
        /// device_item. A known guid updates the display fields and may replace the image file.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveDeviceKind(PostDeviceKind post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // This lookup has no deleted condition, so any row with this guid counts as
                // existing.
                DeviceKind deviceKind = await backendRepository.GetOneAsync<DeviceKind>("device_kind",
                    "device_kind_guid = @Guid",
                    new
                    {
                        Guid = post.Device_kind_guid
                    }, ""
                    );

                // The add path ends with an early return; the code after this block handles only
                // the edit path.
                if (deviceKind == null)
                {
                    Guid guid = Guid.NewGuid();

                    // With no uploaded file the column gets an empty string, not null.
                    string image_name = string.Empty;
                    string[] ss = new string[0];
                    if (post.Device_image_file != null)
                    {
                        // The extension is the text after the last dot. "photo.PNG" gives "PNG",
                        // and "a.b.jpg" gives "jpg".
                        ss = post.Device_image_file.FileName.Split(".");
                        // The check is case-insensitive against the six listed extensions. A name
                        // without a dot, such as "photo", yields "photo", fails the check and
                        // throws, so the request ends with "9999" before anything is written.
                        if (Array.IndexOf(new[] { "jpg", "jpeg", "png", "gif", "bmp", "webp" }, ss[ss.Length - 1].ToLowerInvariant()) < 0)
                        {
                            throw new ArgumentException("Invalid file extension.", nameof(post.Device_image_file));
                        }
                        // The stored name is the new kind guid plus the extension in its original
                        // case: "photo.PNG" becomes "<guid>.PNG".
                        image_name = guid.ToString() + "." + ss[ss.Length - 1];
                    }

                    // The three *_point_guid values are used as device_item.id; each query returns
                    // that item's points column, stored as the readable point name.
                    PointName point_name = new PointName();
                    // Parameters are always bound, even when the posted id is null; what a query
                    // that matches no row returns depends on GetOneAsync<string>.
                    string sql_normal_point = "SELECT n.points AS device_normal_point_name FROM (SELECT * FROM device_item di WHERE di.id = @device_normal_point_id) n";
                    point_name.Device_normal_point_name = await backendRepository.GetOneAsync<string>(sql_normal_point, new { device_normal_point_id = post.Device_normal_point_guid });
                    string sql_close_point = "SELECT c.points AS device_close_point_name FROM (SELECT * FROM device_item di WHERE di.id = @device_close_point_id) c";
                    point_name.Device_close_point_name = await backendRepository.GetOneAsync<string>(sql_close_point, new { device_close_point_id = post.Device_close_point_guid });
                    string sql_error_point = "SELECT e.points AS device_error_point_name FROM (SELECT * FROM device_item di WHERE di.id = @device_error_point_id) e";
                    point_name.Device_error_point_name = await backendRepository.GetOneAsync<string>(sql_error_point, new { device_error_point_id = post.Device_error_point_guid });

                    Dictionary<string, object> pars = new Dictionary<string, object>()
                    {
                        { "@device_kind_guid", guid },
                        { "@device_building_tag", post.Device_building_tag },
                        { "@device_system_tag", post.Device_system_tag },
                        { "@device_name_tag", post.Device_name_tag },
                        { "@device_image", image_name },
                        { "@device_normal_text", post.Device_normal_text },
                        { "@device_normal_point_guid", post.Device_normal_point_guid },
                        { "@device_normal_point_name", point_name.Device_normal_point_name },
                        { "@device_normal_point_col", post.Device_normal_point_col },
                        { "@device_normal_point_value", post.Device_normal_point_value },
                        { "@device_normal_color", post.Device_normal_color },
                        { "@device_normal_flashing", post.Device_normal_flashing },
                        { "@device_close_text", post.Device_close_text },
                        { "@device_close_point_guid", post.Device_close_point_guid },
                        { "@device_close_point_name", point_name.Device_close_point_name },
                        { "@device_close_point_col", post.Device_close_point_col },
                        { "@device_close_point_value", post.Device_close_point_value },
                        { "@device_close_color", post.Device_close_color },
                        { "@device_close_flashing", post.Device_close_flashing },
                        { "@device_error_text", post.Device_error_text },
                        { "@device_error_point_guid", post.Device_error_point_guid },
                        { "@device_error_point_name", point_name.Device_error_point_name },
                        { "@device_error_point_col", post.Device_error_point_col },
                        { "@device_error_point_value", post.Device_error_point_value },
                        { "@device_error_color", post.Device_error_color },
                        { "@device_error_flashing", post.Device_error_flashing },
                        { "@device_error_independent", post.Device_error_independent },
                        { "@created_by", myUserInfo.Userinfo_guid }
                    };

                    // The row is inserted before the image file is written. If the file write then
                    // throws, the row already exists and the caller still gets "9999".
                    await backendRepository.AddOneByCustomTable(pars, "device_kind");



                    #region 儲存圖片
                    // The name is computed again from the same guid and file name, so it equals
                    // the image_name stored in the row.
                    string[] ss1 = new string[0];
                    if (post.Device_image_file != null)
                    {
                        ss1 = post.Device_image_file.FileName.Split(".");
                        // The extension is not checked again here; the check above has already
                        // passed or thrown for this same file.
                        image_name = guid.ToString() + "." + ss1[ss1.Length - 1];
                        string imgPath = Path.Combine(deviceKindFileSaveAsPath, image_name);

                        // FileMode.Create overwrites any file of the same name, which can only be
                        // a file from this same guid.
                        using (FileStream newFile = new FileStream(imgPath, FileMode.Create))
                        {
                            post.Device_image_file.CopyTo(newFile);
                        }



                    }
                    #endregion


                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";

                    return apiResult;
                }


                // From here on deviceKind is known to be non-null; this is the edit path.
                string image_name1 = string.Empty;

                // A fresh guid names the replacement image, so the new file never reuses the old
                // file name.
                Guid guid1 = Guid.NewGuid();
                string[] ss2 = new string[0];
                // Same extension check as the add path; a rejected file stops the edit before the
                // update runs.
                if (post.Device_image_file != null)
                {
                    ss2 = post.Device_image_file.FileName.Split(".");
                    if (Array.IndexOf(new[] { "jpg", "jpeg", "png", "gif", "bmp", "webp" }, ss2[ss2.Length - 1].ToLowerInvariant()) < 0)
                    {
                        throw new ArgumentException("Invalid file extension.", nameof(post.Device_image_file));
                    }
                    image_name1 = guid1.ToString() + "." + ss2[ss2.Length - 1];
                }
                else
                {
                    // Without a new file the stored image name is written back unchanged.
                    image_name1 = deviceKind.Device_image;
                }



                // Point names are looked up again on every edit, so changing a point id also
                // refreshes its stored name.
                PointName point_name1 = new PointName();

                string sql_normal_point1 = "SELECT n.points AS device_normal_point_name FROM (SELECT * FROM device_item di WHERE di.id = @device_normal_point_id) n";
                point_name1.Device_normal_point_name = await backendRepository.GetOneAsync<string>(sql_normal_point1, new { device_normal_point_id = post.Device_normal_point_guid });
                string sql_close_point1 = "SELECT c.points AS device_close_point_name FROM (SELECT * FROM device_item di WHERE di.id = @device_close_point_id) c";
                point_name1.Device_close_point_name = await backendRepository.GetOneAsync<string>(sql_close_point1, new { device_close_point_id = post.Device_close_point_guid });
                string sql_error_point1 = "SELECT e.points AS device_error_point_name FROM (SELECT * FROM device_item di WHERE di.id = @device_error_point_id) e";
                point_name1.Device_error_point_name = await backendRepository.GetOneAsync<string>(sql_error_point1, new { device_error_point_id = post.Device_error_point_guid });

                // Tags and device_kind_guid are left out of the update, so an edit cannot move a
                // kind to another building/system/name triple.
                Dictionary<string, object> pars1 = new Dictionary<string, object>()
                {
                    { "@device_image", image_name1 },
                    { "@device_normal_text", post.Device_normal_text },
                    { "@device_normal_point_guid", post.Device_normal_point_guid },
                    { "@device_normal_point_name", point_name1 == null ? null : point_name1.Device_normal_point_name },
                    { "@device_normal_point_col", post.Device_normal_point_col },
                    { "@device_normal_point_value", post.Device_normal_point_value },
                    { "@device_normal_color", post.Device_normal_color },
                    { "@device_normal_flashing", post.Device_normal_flashing },
                    { "@device_close_text", post.Device_close_text },
                    { "@device_close_point_guid", post.Device_close_point_guid },
                    { "@device_close_point_name", point_name1 == null ? null : point_name1.Device_close_point_name },
                    { "@device_close_point_col", post.Device_close_point_col },
                    { "@device_close_point_value", post.Device_close_point_value },
                    { "@device_close_color", post.Device_close_color },
                    { "@device_close_flashing", post.Device_close_flashing },
                    { "@device_error_text", post.Device_error_text },
                    { "@device_error_point_guid", post.Device_error_point_guid },
                    { "@device_error_point_name", point_name1 == null ? null : point_name1.Device_error_point_name },
                    { "@device_error_point_col", post.Device_error_point_col },
                    { "@device_error_point_value", post.Device_error_point_value },
                    { "@device_error_color", post.Device_error_color },
                    { "@device_error_flashing", post.Device_error_flashing },
                    { "@device_error_independent", post.Device_error_independent },
                    { "@updated_by", myUserInfo.Userinfo_guid },
                    { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                // The row is updated before the old file is deleted and the new one written, so
                // the row names the new file while it is still being saved.
                await backendRepository.UpdateOneByCustomTable(pars1, "device_kind", "device_kind_guid='" + deviceKind.Device_kind_guid + "'");




                #region 儲存圖片
                // The files on disk change only when a new image was uploaded.
                if (post.Device_image_file != null)
                {
                    FolderFunction folderFunction = new FolderFunction();

                    // The old file is removed only when the row had an image name; an empty string
                    // still reaches DeleteFile, joined to the folder path.
                    if (deviceKind.Device_image != null) folderFunction.DeleteFile(Path.Combine(deviceKindFileSaveAsPath, deviceKind.Device_image));



                    // Built from guid1 and the same file name as image_name1, so the file on disk
                    // matches the name just stored.
                    string[] ss3 = post.Device_image_file.FileName.Split(".");
                    string image_name2 = guid1.ToString() + "." + ss3[ss3.Length - 1];
                    string imgPath = Path.Combine(deviceKindFileSaveAsPath, image_name2);

                    using (FileStream newFile = new FileStream(imgPath, FileMode.Create))
                    {
                        post.Device_image_file.CopyTo(newFile);
                    }

                }
                #endregion



                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                string postString = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postString);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }

        /// <summary>
        /// Rebuilds device_group from scratch: it drops and recreates the table, then fills it with
        /// one count per disaster, building, floor guid, layer-2 category and layer-3 category,
        /// over live devices.
        /// </summary>
        async System.Threading.Tasks.Task ResetDeviceGroup()
        {

            // Both statements are sent in one ExecuteSql call. Any rows or schema changes made to
            // device_group elsewhere are lost on every rebuild.
            string reset_device_group_table_sql = @"DROP TABLE IF EXISTS `device_group` ;
                                    CREATE TABLE `device_group` (
                                      `id` int(11) NOT NULL AUTO_INCREMENT,
                                      `device_disaster` varchar(50) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci DEFAULT NULL COMMENT '災類',
                                      `device_building_tag` varchar(36) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci DEFAULT NULL COMMENT '設備東別guid',
                                      `device_floor_guid` varchar(36) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci DEFAULT NULL COMMENT '設備樓層guid',
                                      `device_area_tag` varchar(50) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci DEFAULT NULL COMMENT '設備區域',
                                      `device_system_category_layer2` varchar(50) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci DEFAULT NULL COMMENT '系統大類device_system_tag',
                                      `device_system_category_layer3` varchar(50) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci DEFAULT NULL COMMENT '系統小類device_name_tag',
                                      `device_amount` int(11) NOT NULL DEFAULT '0' COMMENT '設備總計',
                                      PRIMARY KEY (`id`)
                                    ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci COMMENT='設備類別 - UI 過濾用';";
            // Between this call and the insert below the table exists but is empty, so a reader at
            // that moment sees no groups.
            await backendRepository.ExecuteSql(reset_device_group_table_sql, null);



            // The inner joins keep only live devices that have at least one disaster link, a floor
            // row matching name and building, and a layer-3 variable. A device with two disaster
            // values is counted in two rows. Layer 2 is the parent variable of the layer-3 entry,
            // and a missing parent leaves it null. device_area_tag is not in the column list, so
            // it stays NULL. Example: three live devices on the same floor with the same layer-3
            // category and disaster D give one row with device_amount 3.
            string resetDeviceGroupSql = @"
                            INSERT INTO device_group (device_disaster, device_building_tag, device_floor_guid, device_system_category_layer2, device_system_category_layer3, device_amount)
                            SELECT 
	                            dd.device_system_value AS device_disaster,
	                            d.device_building_tag AS device_building_tag,
	                            f.floor_guid AS device_floor_guid,
	                            vv.device_system_category_layer2 AS device_system_category_layer2,
	                            d.device_system_category_layer3 AS device_system_category_layer3,
	                            count(*) AS device_amount
	                            FROM device d
	                            JOIN device_disaster dd ON d.device_guid = dd.device_guid
                                JOIN floor f ON d.device_floor_tag = f.full_name AND d.device_building_tag = f.building_tag
	                            JOIN (SELECT 
				                            v.system_value AS device_system_category_layer3,
				                            v2.system_value AS device_system_category_layer2
				                            FROM variable v 
				                            LEFT JOIN variable v2 ON v.system_parent_id = v2.id
				                            WHERE v.system_type = 'device_system_category_layer3'
				                            ) vv ON d.device_system_category_layer3 = vv.device_system_category_layer3
	                            WHERE d.deleted = 0
	                            GROUP BY dd.device_system_value,
			                                d.device_building_tag, 
			                                f.floor_guid,
			                                vv.device_system_category_layer2,
			                                d.device_system_category_layer3";
            // The insert runs as a separate statement after the table is recreated; if it fails,
            // device_group stays empty until the next rebuild.
            await backendRepository.ExecuteSql(resetDeviceGroupSql, null);
        }







        /// <summary>
        /// Lists one row per distinct building/sub-system pair among live devices that match all
        /// four filter tags, joined to any device_master for that pair.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<DeviceMaster>>> GetDeviceMasterTableList(PostDeviceFilter post)
        {
            ApiResult<List<DeviceMaster>> apiResult = new ApiResult<List<DeviceMaster>>();
            try
            {
                // Unlike DeviceKindTableList, this filter uses the floor, but the master join
                // matches only on building and name tag. The same master row can therefore appear
                // under any floor that has such devices.
                string sql_raw = @"SELECT 
		                            dm.device_master_guid,
		                            dd.device_building_tag,
		                            dd.device_name_tag,
		                            dm.device_master_number,
		                            dm.device_master_full_name,
		                            dm.device_master_icon
                            FROM ( SELECT
		                            d.device_building_tag,
		                            d.device_name_tag
			                            FROM ( 
				                            SELECT * 
					                            FROM device d
					                            WHERE 
							                            d.device_building_tag = @building_tag
							                            AND d.device_system_tag = @main_system_tag
							                            AND d.device_name_tag = @sub_system_tag
							                            AND d.device_floor_tag = @floor_tag
							                            AND d.deleted = 0
			                            ) d
                            GROUP BY d.device_building_tag, d.device_name_tag) dd
                            LEFT JOIN device_master dm ON dd.device_building_tag = dm.device_building_tag
		                            AND dd.device_name_tag = dm.device_name_tag";

                // Maps the filter fields to the SQL parameter names, as DeviceTableList does.
                List<DeviceMaster> deviceKinds = await backendRepository.GetAllAsync<DeviceMaster>(sql_raw, new { building_tag = post.building_tag, main_system_tag = post.device_system_tag, sub_system_tag = post.device_name_tag, floor_tag = post.device_floor_tag });


                apiResult.Code = "0000";
                apiResult.Data = deviceKinds;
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
        /// Reads one device_master by guid; an unknown guid still returns "0000", with Data as
        /// GetOneAsync returns it.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<DeviceMaster>> GetOneDeviceMaster(string guid)
        {
            ApiResult<DeviceMaster> apiResult = new ApiResult<DeviceMaster>();
            try
            {
                // No deleted condition is applied in this lookup.
                DeviceMaster deviceMaster = await backendRepository.GetOneAsync<DeviceMaster>("device_master",
                    "device_master_guid = @Device_master_guid",
                    new { Device_master_guid = guid },
                    "");

                apiResult.Code = "0000";
                apiResult.Data = deviceMaster;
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
        /// Add-or-edit for a device master keyed by Device_master_guid. It also saves the icon to
        /// the same folder as device-kind images and queues a background upload of that file.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> SaveDeviceMaster(PostDeviceMaster post)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // An unknown or empty guid leads to the add path, with a new guid made by the
                // server.
                DeviceMaster deviceMaster = await backendRepository.GetOneAsync<DeviceMaster>("device_master",
                    "device_master_guid = @Guid",
                    new
                    {
                        Guid = post.Device_master_guid
                    }, ""
                    );

                // The add path returns early; the code after this block handles only the edit.
                if (deviceMaster == null)
                {
                    Guid guid = Guid.NewGuid();

                    string image_name = string.Empty;
                    string[] ss = new string[0];
                    if (post.Device_master_icon_file != null)
                    {
                        ss = post.Device_master_icon_file.FileName.Split(".");
                        image_name = guid.ToString() + "." + ss[ss.Length - 1];
                    }

                    // Null unless both tags are given. Building "B" and name "S" give "B_S".
                    string device_master_number = null;
                    // The number is set only when the master is created; the edit path below never
                    // recalculates it.
                    if (!string.IsNullOrEmpty(post.Device_building_tag) && !string.IsNullOrEmpty(post.Device_name_tag))
                    {
                        device_master_number = post.Device_building_tag + "_" + post.Device_name_tag;
                    }

                    Dictionary<string, object> pars = new Dictionary<string, object>()
                    {
                        { "@device_master_guid", guid },
                        { "@device_building_tag", post.Device_building_tag },
                        { "@device_name_tag", post.Device_name_tag },
                        { "@device_master_number",  device_master_number},
                        { "@device_master_full_name", post.Device_master_full_name },
                        { "@device_master_icon", image_name },
                        { "@created_by", myUserInfo.Userinfo_guid }
                    };

                    // As with kinds, the row is inserted before the icon file is written.
                    await backendRepository.AddOneByCustomTable(pars, "device_master");



                    #region 儲存圖片
                    string[] ss1 = new string[0];
                    if (post.Device_master_icon_file != null)
                    {
                        ss1 = post.Device_master_icon_file.FileName.Split(".");
                        image_name = guid.ToString() + "." + ss1[ss1.Length - 1];
                        // The icon goes into deviceKindFileSaveAsPath, the same device_icon folder
                        // used for kind images.
                        string imgPath = Path.Combine(deviceKindFileSaveAsPath, image_name);

                        using (FileStream newFile = new FileStream(imgPath, FileMode.Create))
                        {
                            post.Device_master_icon_file.CopyTo(newFile);
                        }



                    }
                    #endregion


                    #region 執行背景上傳檔案任務
                    // The background task is queued only after the file has been written, since it
                    // is handed the local path of the saved file.
                    List<FileInfo> files = new List<FileInfo>();
                    if (post.Device_master_icon_file != null)
                    {
                        string[] ss5 = post.Device_master_icon_file.FileName.Split(".");
                        string newName = guid.ToString() + "." + ss5[ss5.Length - 1];
                        string imgPath = Path.Combine(deviceKindFileSaveAsPath, newName);



                        // This is the Repository.Models FileInfo brought in by the alias at the
                        // top, not System.IO.FileInfo.
                        FileInfo fileInfo = new FileInfo();
                        fileInfo.Folder = "device_icon";
                        // Null on add, since no older file is being replaced.
                        fileInfo.OriginalFileName = null;
                        fileInfo.FileName = newName;
                        fileInfo.File = imgPath;
                        files.Add(fileInfo);



                        //儲存圖片後，執行背景上傳檔案任務
                        await backendRepository.ManualInsertFileBackgroundServiceTask("", "", "device_master", files);
                    }

                    #endregion


                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";

                    return apiResult;
                }

                // Edit path: only the icon name, full name and audit columns are updated.
                string image_name1 = string.Empty;

                #region 修改模式，若有選圖片

                // A fresh guid names the replacement icon, so the old and new files never share a
                // name.
                Guid guid1 = Guid.NewGuid();
                string[] ss2 = new string[0];
                if (post.Device_master_icon_file != null)
                {
                    ss2 = post.Device_master_icon_file.FileName.Split(".");
                    image_name1 = guid1.ToString() + "." + ss2[ss2.Length - 1];
                }
                else
                {
                    // Without a new upload the stored icon name is kept.
                    image_name1 = deviceMaster.Device_master_icon;
                }

                // Building, name tag and device_master_number are not part of the update.
                Dictionary<string, object> pars1 = new Dictionary<string, object>()
                {
                    { "@device_master_icon", image_name1 },
                    { "@device_master_full_name", post.Device_master_full_name },
                    { "@updated_by", myUserInfo.Userinfo_guid },
                    { "@updated_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                // The update runs before the file swap, so the row names the new icon while it is
                // being written.
                await backendRepository.UpdateOneByCustomTable(pars1, "device_master", "device_master_guid='" + deviceMaster.Device_master_guid + "'");



                #region 儲存圖片
                // The files on disk change only when a new icon was uploaded.
                if (post.Device_master_icon_file != null)
                {
                    FolderFunction folderFunction = new FolderFunction();

                    // The previous icon is deleted before the new one is written.
                    folderFunction.DeleteFile(Path.Combine(deviceKindFileSaveAsPath, deviceMaster.Device_master_icon));

                    string[] ss3 = post.Device_master_icon_file.FileName.Split(".");
                    string image_name2 = guid1.ToString() + "." + ss3[ss3.Length - 1];
                    string imgPath = Path.Combine(deviceKindFileSaveAsPath, image_name2);

                    using (FileStream newFile = new FileStream(imgPath, FileMode.Create))
                    {
                        post.Device_master_icon_file.CopyTo(newFile);
                    }

                }
                #endregion



                #endregion


                #region 修改後，執行背景上傳檔案任務
                // The background task is queued after the new file exists on disk, with
                // OriginalFileName set to the replaced icon's name.
                List<FileInfo> files1 = new List<FileInfo>();
                if (post.Device_master_icon_file != null)
                {
                    string[] ss4 = post.Device_master_icon_file.FileName.Split(".");
                    string newName = guid1.ToString() + "." + ss4[ss4.Length - 1];
                    string imgPath = Path.Combine(deviceKindFileSaveAsPath, newName);


                    FileInfo fileInfo = new FileInfo();
                    fileInfo.Folder = "device_icon";
                    // On edit this carries the previous icon name, so the background task knows
                    // which stored file is being replaced.
                    fileInfo.OriginalFileName = deviceMaster.Device_master_icon;
                    fileInfo.FileName = newName;
                    fileInfo.File = imgPath;
                    files1.Add(fileInfo);



                    //儲存圖片後，執行背景上傳檔案任務
                    await backendRepository.ManualInsertFileBackgroundServiceTask("", "", "device_kind", files1);
                }

                #endregion



                apiResult.Code = "0000";
                apiResult.Msg = "修改成功";
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                string postString = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + postString);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }






        /// <summary>
        /// Lists the live device_item rows for one sub system tag; their ids are what
        /// SaveDeviceKind uses as the normal, close and error point ids.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<Device_item>>> GetDeviceItem(string sub_system_tag)
        {
            ApiResult<List<Device_item>> apiResult = new ApiResult<List<Device_item>>();
            try
            {
                // An unknown or null tag simply matches no rows and returns an empty list with
                // "0000".
                List<Device_item> device_items = await backendRepository.GetAllAsync<Device_item>("device_item",
                    "deleted = 0 AND device_name_tag = @Sub_system_tag",
                    new { Sub_system_tag = sub_system_tag },
                    "");

                apiResult.Code = "0000";
                apiResult.Data = device_items;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }











    }
}
