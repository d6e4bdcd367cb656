/*
 * Serves the back-office screens that decide which main and sub systems appear in each building's
 * menu, and which floors each menu entry lists. Lookup actions read buildings, main systems, sub
 * systems and floors from the building, variable, floor and sub_system_floor tables through the
 * injected IBackendRepository. Save and delete actions write building_menu and sub_system_floor
 * rows. Saving a new menu entry also adds an auth_page row, renumbers every "F" page code and
 * re-grants all pages to layer-0 roles; deleting an entry removes its page code and role rights.
 * Each data action catches its own exceptions and reports them through ApiResult codes ("0000"
 * success, "9999" internal error, "9997" floor still in use) rather than HTTP errors.
 */
using Backend.Models;
using Repository.BackendRepository;
using Repository.BackendRepository.Interface;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.StaticFiles;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HPSF;
using System.Net.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration.UserSecrets;

namespace Backend.Controllers
{
    /// <summary>
    /// Logger, controllerName, actionName, myUserInfo and the main_system_type, sub_system_type and
    /// system_setting_type values used in the queries are not declared here, so they come from the
    /// MybaseController base class; the type values pick which rows of the shared variable table
    /// count as main systems, sub systems or settings.
    /// </summary>
    public class BuildMenuController : MybaseController<BuildMenuController>
    {
        /// <summary>
        /// Single data-access dependency: every query, insert, update and delete in this controller
        /// goes through it, so the controller holds no other state of its own.
        /// </summary>
        private readonly IBackendRepository backendRepository;

        public BuildMenuController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }

        /// <summary>
        /// Only action that returns a page instead of JSON data; the lookup and save actions below
        /// are posted to from that page.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 擷取建物清單(List)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> BuildInfoList()
        {
            // Data stays an empty list if the query throws, so a "9999" reply carries an empty
            // list rather than null.
            var result = new ApiResult<List<KeyValue>>();
            var buildings = new List<KeyValue>();
            try
            {
                // Only buildings that are not deleted and have status 0 are offered, ordered by
                // priority and, within the same priority, newest first; building_tag is returned
                // as Value so later calls can post it back as building_tag.
                var sql = "select building_tag as Value, full_name as Name from building a where a.deleted = 0 and a.status = 0 ORDER BY a.priority ASC, a.created_at DESC";

                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql);
                buildings = resultSql;

                result.Code = "0000";
                result.Data = buildings;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                // Only the exception message is logged, prefixed with controller and action names
                // taken from the base class; the stack trace is not written.
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 擷取某一捷運站的主系統(List)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> MainListBybuild(string building_tag)
        {
            var result = new ApiResult<List<KeyValue>>();
            var mains = new List<KeyValue>();
            try
            {
                // The inner query reduces building_menu to one row per main_system_tag used by
                // this building, then names each tag from the variable table. Because the join is
                // a LEFT JOIN and both output columns come from v, a tag with no live variable row
                // of the main type comes back with null Value and Name instead of being dropped.
                var sql = @"select v.system_value value, v.system_key name
                                    from (
                                        select main_system_tag from building_menu bm where bm.building_tag = @building_tag group by bm.main_system_tag
                                    ) bm
                                    left join variable v on v.system_value = bm.main_system_tag AND v.system_type = @main_system_type and v.deleted = 0
                                    ORDER BY v.system_priority ASC";
                // The anonymous object's property names must match the @ placeholders in the SQL
                // text, since the repository binds parameters by name.
                var where = new
                {
                    building_tag = building_tag,
                    main_system_type = main_system_type
                };

                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql, where);
                mains = resultSql;

                result.Code = "0000";
                result.Data = mains;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 擷取主系統清單(List)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> MainList()
        {
            var result = new ApiResult<List<KeyValue>>();
            var mains = new List<KeyValue>();
            try
            {
                // Lists every live main-system entry regardless of building; compare
                // MainListBybuild, which lists only the main systems already used in one
                // building's menu.
                var sql = @"select system_key Name, system_value Value
                                from variable 
                                where deleted = 0 and system_type = @main_system_type
                                ORDER BY system_priority ASC";
                var where = new
                {
                    main_system_type = main_system_type
                };

                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql, where);
                mains = resultSql;

                result.Code = "0000";
                result.Data = mains;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 擷取次系統新增清單(List)(在該選單下尚未加入的次系統)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> SubListNotAdd(SubListIn post)
        {
            var result = new ApiResult<List<KeyValue>>();
            var subs = new List<KeyValue>();
            try
            {
                // First step of two: turns the posted main system tag into the id or ids of its
                // variable rows, because sub-system rows point at their main system through
                // system_parent_id rather than by tag.
                var mainListSql = "select id from variable where system_value = @main_system_tag and system_type = @main_system_type";
                var mainListWhere = new
                {
                    main_system_tag = post.main_system_tag,
                    main_system_type = main_system_type
                };

                // More than one id can come back if several variable rows share the tag and type;
                // all of them are then used in the IN list below.
                var mainList = await backendRepository.GetAllAsync<int>(mainListSql, mainListWhere);
                // Anti-join: a sub system is kept only when no building_menu row of this building
                // has its tag (bm.sub_system_tag is null after the LEFT JOIN). The join ignores
                // main_system_tag, so a sub system already placed under any main system of the
                // building is left out. Children of the chosen main system are found only by
                // system_parent_id; the sub rows are not filtered by system_type here.
                var sql = @"select 
	                                sv.system_value value, sv.system_key name
                                from variable sv
                                left join (
	                                select * from building_menu bm where bm.building_tag = @building_tag
                                ) bm
                                on sv.system_value = bm.sub_system_tag
                                where bm.sub_system_tag is null and sv.deleted = 0 and sv.system_parent_id in @mainList ORDER BY sv.system_priority ASC, sv.created_at DESC";
                var where = new
                {
                    building_tag = post.building_tag,
                    mainList = mainList
                };

                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql, where);
                subs = resultSql;

                result.Code = "0000";
                result.Data = subs;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                // On failure the whole posted object is serialized into the log before the
                // exception message, so the failing input can be traced.
                var post_log = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + post_log);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 儲存選單Modal
        /// </summary>
        /// <param name="buildMenu"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> SavebuildMenuModal(BuildMenu buildMenu)
        {
            var result = new ApiResult<string>();
            try
            {
                // Composite key of a menu entry: building, main system and sub system together.
                // The same where string is reused for the update at the end, which is why the edit
                // branch must add all three @ values to its dictionary.
                var where = "building_tag = @building_tag and main_system_tag = @main_system_tag and sub_system_tag = @sub_system_tag";
                var buildMenuAdd = await backendRepository.GetOneAsync<BuildMenu>("building_menu", where, new { building_tag = buildMenu.building_tag, main_system_tag = buildMenu.main_system_tag, sub_system_tag = buildMenu.sub_system_tag });
                // No existing row means insert and rebuild page rights; an existing row means
                // update the drawing settings only.
                if (buildMenuAdd == null)
                {
                    // Looks up the sub system's variable row; its id is later stored as ShowView
                    // on the new auth_page row, linking the page to the sub system.
                    var subVSql = "system_value = @sub_tag and system_type = @sub_system_type";
                    var subVWhere = new
                    {
                        sub_tag = buildMenu.sub_system_tag,
                        sub_system_type = sub_system_type
                    };
                    var subV = await backendRepository.GetOneAsync<VariableInfo>("variable", subVSql, subVWhere);

                    // Base columns written for every new entry; columns that depend on the drawing
                    // type are added below. created_by is the current user's Userinfo_guid.
                    Dictionary<string, object> dicAdd = new Dictionary<string, object>
                    {
                        { "@building_tag", buildMenu.building_tag },
                        { "@main_system_tag", buildMenu.main_system_tag },
                        { "@sub_system_tag", buildMenu.sub_system_tag },
                        { "@left_drawing", buildMenu.left_drawing },
                        { "@right_drawing", buildMenu.right_drawing },
                        { "@created_by", myUserInfo.Userinfo_guid },
                        { "@left_planimetric_click", buildMenu.left_planimetric_click },
                        { "@right_planimetric_click", buildMenu.right_planimetric_click }
                    };

                    // Drawing codes, as the BuildMenuTable query labels them: 1 floor plan, 2
                    // system diagram, 4 riser diagram. Each code decides which of the left-side
                    // columns are written.
                    if (buildMenu.left_drawing == 2)//系統圖
                    {
                        if(buildMenu.left_system_url != null && ((buildMenu.left_system_url.CompareTo("http://") < 0) && (buildMenu.left_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_leftip = @"deleted = 0 AND building_tag = @Building_tag";
                            // Reads the live building row only when a prefix is needed; if the
                            // building is missing or deleted, leftip is null and the next line
                            // throws, which the catch turns into "9999".
                            BuildInfo leftip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_leftip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.left_system_url = string.Format("http://{0}:{1}{2}", leftip.Ip_address, leftip.Ip_port, buildMenu.left_system_url);
                        }
                        dicAdd.Add("@left_system_url", buildMenu.left_system_url);
                    }    
                    else if (buildMenu.left_drawing == 4)//昇降圖
                    {
                        if (buildMenu.left_system_url != null && ((buildMenu.left_system_url.CompareTo("http://") < 0) && (buildMenu.left_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_leftip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo leftip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_leftip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.left_system_url = string.Format("http://{0}:{1}{2}", leftip.Ip_address, leftip.Ip_port, buildMenu.left_system_url);
                        }
                        // The riser-diagram branch stores the riser diagram URL and the icon-click
                        // settings (on/off flag, popup URL, width, height).
                        dicAdd.Add("@left_riser_diagram_url", buildMenu.left_riser_diagram_url);
                        dicAdd.Add("@left_icon_click", buildMenu.left_icon_click);
                        dicAdd.Add("@left_icon_click_url", buildMenu.left_icon_click_url);
                        dicAdd.Add("@left_icon_click_url_width", buildMenu.left_icon_click_url_width);
                        dicAdd.Add("@left_icon_click_url_height", buildMenu.left_icon_click_url_height);
                    }    
                    else if (buildMenu.left_drawing == 1)
                    {
                        // Floor-plan drawings store which floor to show, by floor_guid; the
                        // BuildMenuTable query joins this column to floor to show the floor's
                        // name.
                        dicAdd.Add("@left_planimetric_floor_guid", buildMenu.left_planimetric_floor_guid);
                    }

                    // Right side repeats the left-side rules column for column: the same drawing
                    // codes, the same URL prefixing from the building's address and the same
                    // column sets.
                    if (buildMenu.right_drawing == 2)
                    {
                        if (buildMenu.right_system_url != null && ((buildMenu.right_system_url.CompareTo("http://") < 0) && (buildMenu.right_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_rightip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo rightip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_rightip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.right_system_url = string.Format("http://{0}:{1}{2}", rightip.Ip_address, rightip.Ip_port, buildMenu.right_system_url);
                        }
                        dicAdd.Add("@right_system_url", buildMenu.right_system_url);
                    }
                    else if (buildMenu.right_drawing == 4)
                    {
                        if (buildMenu.right_system_url != null && ((buildMenu.right_system_url.CompareTo("http://") < 0) && (buildMenu.right_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_rightip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo rightip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_rightip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.right_system_url = string.Format("http://{0}:{1}{2}", rightip.Ip_address, rightip.Ip_port, buildMenu.right_system_url);
                        }
                        dicAdd.Add("@right_riser_diagram_url", buildMenu.right_riser_diagram_url);
                        dicAdd.Add("@right_icon_click", buildMenu.right_icon_click);
                        dicAdd.Add("@right_icon_click_url", buildMenu.right_icon_click_url);
                        dicAdd.Add("@right_icon_click_url_width", buildMenu.right_icon_click_url_width);
                        dicAdd.Add("@right_icon_click_url_height", buildMenu.right_icon_click_url_height); 
                    }
                    else if (buildMenu.right_drawing == 1)
                    {
                        dicAdd.Add("@right_planimetric_floor_guid", buildMenu.right_planimetric_floor_guid);
                    }

                    

                    // The menu row is inserted before any auth_page work, so the rows read and
                    // rebuilt below already include this new entry.
                    await backendRepository.AddOneByCustomTable(dicAdd, "building_menu");

                    // Highest number used by an "F" page code: characters 2 to 6 of AuthCode are
                    // converted to a signed integer. For codes F1 to F12 this gives 12, so the new
                    // page is given F13 below.
                    int max = await backendRepository.GetOneAsync<int>(@"select Max(CONVERT(SUBSTRING(AuthCode,2,5), SIGNED)) AuthCode from auth_page ap where ap.AuthCode like 'F%'");
                    // Fetches the display names of the sub system and its parent main system,
                    // pairing them through system_parent_id and checking that both tags and both
                    // types match the posted entry.
                    var auth_value_sql = @"select sv.system_key SubName, mv.system_key MainName
                                    from variable sv
                                    left join variable mv on sv.system_parent_id = mv.id
                                    where (sv.system_value = @sub_system_tag and sv.system_type = @sub_system_type) and (mv.system_value = @main_system_tag and mv.system_type = @main_system_type)";

                    var auth_value_where = new
                    {
                        sub_system_tag = buildMenu.sub_system_tag,
                        main_system_tag = buildMenu.main_system_tag,
                        sub_system_type = sub_system_type,
                        main_system_type = main_system_type
                    };

                    // If no sub/main pair matches, auth_Page is null and building its dictionary
                    // throws, ending in the "9999" reply.
                    Auth_page auth_Page = await backendRepository.GetOneAsync<Auth_page>(auth_value_sql, auth_value_where);


                    // AuthType 1 and the "F" prefix mark pages generated from menu entries;
                    // ShowView stores the sub system's variable id.
                    Dictionary<string, object> dicAddAuthPage = new Dictionary<string, object>
                    {
                        { "@AuthCode", "F" + (max + 1).ToString()},
                        { "@AuthType", 1},
                        { "@MainName", auth_Page.MainName },
                        { "@SubName", auth_Page.SubName},
                        { "@building_tag", buildMenu.building_tag },
                        { "@ShowView", subV.id }
                    };

                    await backendRepository.AddOneByCustomTable(dicAddAuthPage, "auth_page");

                    // Deletes every "F" page and rebuilds the set from all building_menu rows,
                    // numbered F1, F2, ... by ROW_NUMBER ordered by building_tag. Codes are
                    // therefore renumbered on every save, and the row inserted just above is
                    // replaced; the roles' rights are moved to the new code of the same page
                    // (building_tag and ShowView).
                    var sql_auth = @"CREATE TEMPORARY TABLE old_auth_page SELECT AuthCode, building_tag, ShowView FROM auth_page WHERE AuthCode like 'F%';
                                                        DELETE FROM auth_page 
                                                        WHERE auth_page.AuthCode like 'F%';
                                                        INSERT INTO auth_page (AuthCode,AuthType,MainName,SubName,building_tag,ShowView)
                                                        SELECT concat('F', CONVERT(ROW_NUMBER() OVER(ORDER BY bm.building_tag ASC), nchar)) AuthCode, '1' as AuthType,
				                                                        mv.system_key MainName, sv.system_key SubName, bm.building_tag, sv.id ShowView
                                                        FROM building_menu bm
                                                        LEFT JOIN variable mv ON bm.main_system_tag = mv.system_value AND mv.system_type = @main_system_type
                                                        LEFT JOIN variable sv ON bm.sub_system_tag = sv.system_value AND sv.system_type = @sub_system_type;
                                                        UPDATE role_auth ra JOIN old_auth_page o ON ra.AuthCode = o.AuthCode
                                                        JOIN auth_page ap ON ap.AuthCode like 'F%' AND ap.building_tag = o.building_tag AND ap.ShowView = o.ShowView
                                                        SET ra.AuthCode = concat('~', ap.AuthCode);
                                                        UPDATE role_auth SET AuthCode = SUBSTRING(AuthCode, 2) WHERE AuthCode like '~%';
                                                        DROP TEMPORARY TABLE old_auth_page";
                    // Only the two type values are bound; the rest of the batch has no parameters.
                    var sql_auth_where = new { main_system_type = main_system_type, sub_system_type = sub_system_type };
                    // The batch runs as one repository call. The temporary table exists only in
                    // the database session that created it, so its CREATE, the UPDATE that reads
                    // it and the DROP must run on the same connection. The '~' mark tags each
                    // role_auth row moved to a new code; a second statement then removes the mark,
                    // which keeps moved codes apart from old codes that have not been moved yet.
                    await backendRepository.ExecuteSql(sql_auth, sql_auth_where);

                    // Gives layer-0 roles every page: their role_auth rows are deleted, then a
                    // cross join of auth_page and role inserts one row per page per layer-0 role,
                    // with created_by '0'. For example, 2 such roles and 30 pages give 60 rows. It
                    // runs after the renumbering so the grants use the new codes.
                    await backendRepository.ExecuteSql(@"delete a from role_auth a join role b on a.role_guid = b.role_guid where b.layer = 0;
                        INSERT INTO role_auth (role_guid,AuthCode,created_by)
                        SELECT r.role_guid,ap.AuthCode,'0' created_by FROM auth_page ap,role r
                        WHERE r.layer = 0;");

                    result.Code = "0000";
                    result.Msg = "儲存成功";
                }
                else
                {
                    // Edit path: only drawing settings and audit fields are written. The key
                    // columns are not changed and no auth_page or role_auth rows are touched.
                    // updated_at is the server's local time from DateTime.Now.
                    var dicEdit = new Dictionary<string, object>
                    {
                        { "@left_drawing", buildMenu.left_drawing },
                        { "@right_drawing", buildMenu.right_drawing },
                        { "@updated_by", myUserInfo.Userinfo_guid },
                        { "@updated_at", DateTime.Now },
                        { "@left_planimetric_click", buildMenu.left_planimetric_click },
                        { "@right_planimetric_click", buildMenu.right_planimetric_click }
                    };

                    // Same drawing-code rules and URL prefixing as the insert path, written into
                    // dicEdit. Columns for drawing types not chosen are simply left out of the
                    // update dictionary.
                    if (buildMenu.left_drawing == 2)//系統圖
                    {

                        if (buildMenu.left_system_url != null && ((buildMenu.left_system_url.CompareTo("http://") < 0) && (buildMenu.left_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_leftip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo leftip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_leftip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.left_system_url = string.Format("http://{0}:{1}{2}", leftip.Ip_address, leftip.Ip_port, buildMenu.left_system_url);
                        }
                        dicEdit.Add("@left_system_url", buildMenu.left_system_url);
                    }
                    else if (buildMenu.left_drawing == 4)
                    {
                        if (buildMenu.left_system_url != null && ((buildMenu.left_system_url.CompareTo("http://") < 0) && (buildMenu.left_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_leftip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo leftip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_leftip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.left_system_url = string.Format("http://{0}:{1}{2}", leftip.Ip_address, leftip.Ip_port, buildMenu.left_system_url);
                        }
                        dicEdit.Add("@left_riser_diagram_url", buildMenu.left_riser_diagram_url);
                        dicEdit.Add("@left_icon_click", buildMenu.left_icon_click);
                        dicEdit.Add("@left_icon_click_url", buildMenu.left_icon_click_url);
                        dicEdit.Add("@left_icon_click_url_width", buildMenu.left_icon_click_url_width);
                        dicEdit.Add("@left_icon_click_url_height", buildMenu.left_icon_click_url_height);
                    }
                    else if (buildMenu.left_drawing == 1)
                    {
                        dicEdit.Add("@left_planimetric_floor_guid", buildMenu.left_planimetric_floor_guid);
                    }

                    if (buildMenu.right_drawing == 2)
                    {

                        if (buildMenu.right_system_url != null && ((buildMenu.right_system_url.CompareTo("http://") < 0) && (buildMenu.right_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_rightip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo rightip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_rightip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.right_system_url = string.Format("http://{0}:{1}{2}", rightip.Ip_address, rightip.Ip_port, buildMenu.right_system_url);
                        }
                        dicEdit.Add("@right_system_url", buildMenu.right_system_url);
                    }
                    else if (buildMenu.right_drawing == 4)
                    {
                        if (buildMenu.right_system_url != null && ((buildMenu.right_system_url.CompareTo("http://") < 0) && (buildMenu.right_system_url.CompareTo("https://") < 0)))
                        {
                            var sql_rightip = @"deleted = 0 AND building_tag = @Building_tag";
                            BuildInfo rightip = await backendRepository.GetOneAsync<BuildInfo>("building", sql_rightip, new { Building_tag = buildMenu.building_tag });

                            buildMenu.right_system_url = string.Format("http://{0}:{1}{2}", rightip.Ip_address, rightip.Ip_port, buildMenu.right_system_url);
                        }
                        dicEdit.Add("@right_riser_diagram_url", buildMenu.right_riser_diagram_url);
                        dicEdit.Add("@right_icon_click", buildMenu.right_icon_click);
                        dicEdit.Add("@right_icon_click_url", buildMenu.right_icon_click_url);
                        dicEdit.Add("@right_icon_click_url_width", buildMenu.right_icon_click_url_width);
                        dicEdit.Add("@right_icon_click_url_height", buildMenu.right_icon_click_url_height);
                    }
                    else if (buildMenu.right_drawing == 1)
                    {
                        dicEdit.Add("@right_planimetric_floor_guid", buildMenu.right_planimetric_floor_guid);
                    }

                    // The key values are added last because the where string reused from the
                    // lookup refers to @building_tag, @main_system_tag and @sub_system_tag, so
                    // they must be present in the parameters passed with it.
                    dicEdit.Add("@building_tag", buildMenu.building_tag);
                    dicEdit.Add("@main_system_tag", buildMenu.main_system_tag);
                    dicEdit.Add("@sub_system_tag", buildMenu.sub_system_tag);
                    await backendRepository.UpdateOneByCustomTable(dicEdit, "building_menu", where);

                    result.Code = "0000";
                    result.Msg = "儲存成功";
                }
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                var post_log = JsonSerializer.Serialize(buildMenu);
                Logger.LogError($"【{controllerName}/{actionName}】" + post_log);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 擷取次系統管理主表(Json Table)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> BuildMenuTable(BuildMenuTablePost post)
        {
            // Feeds the page's table of menu entries; unlike most actions here it returns a Json
            // object wrapping the result under "apiResult", so the caller reads apiResult.Code and
            // apiResult.Data.
            List<BuildMenuTable> buildMenuTable = new List<BuildMenuTable>();

            var result = new ApiResult<List<BuildMenuTable>>();
            try
            {
                // CASE turns stored codes into labels for display: drawing 1/2/4 become floor
                // plan, system diagram and riser diagram, and click flags 1/0 become on/off; any
                // other code gives null. LEFT JOINs keep entries whose variable or floor rows are
                // missing, with null names. Results are limited to the posted main systems and
                // sorted by main priority, then sub priority, then newest sub first.
                var sql = @"select bm.*,
			                                case left_drawing when 1 then '樓層平面圖' when 2 then '系統圖' when 4 then '昇位圖' end left_drawing_name,
			                                case left_icon_click when 1 then '開' when 0 then '關' end left_icon_click_name,
			                                case left_planimetric_click when 1 then '開' when 0 then '關' end left_planimetric_click_name,
			                                case right_drawing when 1 then '樓層平面圖' when 2 then '系統圖' when 4 then '昇位圖' end right_drawing_name,
			                                case right_icon_click when 1 then '開' when 0 then '關' end right_icon_click_name,
			                                case right_planimetric_click when 1 then '開' when 0 then '關' end right_planimetric_click_name,
			                                mv.system_key main_system_guid_name, sv.system_key sub_system_guid_name,lf.full_name left_floor_guid_name, rf.full_name right_floor_guid_name
                                from building_menu bm 
                                left join variable mv on bm.main_system_tag = mv.system_value and mv.system_type = @main_system_type and mv.deleted = 0
                                left join variable sv on bm.sub_system_tag = sv.system_value and sv.system_type = @sub_system_type and sv.deleted = 0
                                left join floor lf on lf.floor_guid = bm.left_planimetric_floor_guid
                                left join floor rf on rf.floor_guid = bm.right_planimetric_floor_guid
                                where bm.building_tag = @building_tag and bm.main_system_tag in @MainList ORDER BY mv.system_priority ASC, sv.system_priority ASC, sv.created_at DESC ";
                var where = new
                {
                    // MainList is a collection bound to IN @MainList, so the posted list of main
                    // system tags decides which entries appear.
                    building_tag = post.building_tag,
                    MainList = post.MainList,
                    main_system_type = main_system_type,
                    sub_system_type = sub_system_type
                };

                var resultSql = await backendRepository.GetAllAsync<BuildMenuTable>(sql, where);
                buildMenuTable = resultSql;

                result.Code = "0000";
                result.Data = buildMenuTable;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                // This action logs an empty prefix line in place of the posted data, then the
                // exception message.
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return Json(new { apiResult = result });
        }

        /// <summary>
        /// 取得單一選單
        /// </summary>
        /// <param name="post">建物Tag、大系統Tag、次系統Tag</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<BuildMenuAddSub>> GetBuildMenu(MenuIn post)
        {
            var result = new ApiResult<BuildMenuAddSub>();
            try
            {
                // Returns the full building_menu row plus the sub system's display name. If no row
                // matches, Data is whatever GetOneAsync returns for no row, still with code
                // "0000".
                BuildMenuAddSub buildMenu = await backendRepository.GetOneAsync<BuildMenuAddSub>("select bm.*, sv.system_key sub_system_guid_name\r\n                                from building_menu bm\r\n                                left join variable sv on bm.sub_system_tag = sv.system_value and sv.system_type = @sub_system_type\r\n                                where bm.building_tag = @building_tag and bm.main_system_tag = @main_system_tag and bm.sub_system_tag = @sub_system_tag", new { building_tag = post.building_tag, main_system_tag = post.main_system_tag, sub_system_tag = post.sub_system_tag, sub_system_type = sub_system_type });

                result.Code = "0000";
                result.Data = buildMenu;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                var post_log = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + post_log);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 刪除一筆選單
        /// </summary>
        /// <param name="post">建物Tag、大系統Tag、次系統Tag</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteBuildMenu(MenuIn post)
        {
            var result = new ApiResult<string>();
            try
            {
                // Removes the menu row first. The floors linked to this entry in sub_system_floor
                // are not touched here.
                var deleteMenuSql = "DELETE FROM building_menu WHERE building_tag = @building_tag and main_system_tag = @main_system_tag and sub_system_tag = @sub_system_tag";
                var deleteMenuWhere = new
                {
                    building_tag = post.building_tag,
                    main_system_tag = post.main_system_tag,
                    sub_system_tag = post.sub_system_tag
                };
                await backendRepository.ExecuteSql(deleteMenuSql, deleteMenuWhere);

                var subSql = "select * from variable where system_value = @sub_system_tag and system_type = @sub_system_type and deleted = 0";
                var subWhere = new
                {
                    sub_system_tag = post.sub_system_tag,
                    sub_system_type = sub_system_type
                };
                // Finds the sub system's variable id, which is what auth_page stores in ShowView.
                // If no live variable row exists, sub_id is null and reading sub_id.id throws, so
                // the reply is "9999" after the menu row is already deleted.
                var sub_id = await backendRepository.GetOneAsync<VariableInfo>(subSql, subWhere);

                var authCodeSql = "select AuthCode from auth_page where building_tag = @building_tag and ShowView = @sub_id";
                var authCodeWhere = new
                {
                    building_tag = post.building_tag,
                    sub_id = sub_id.id
                };
                // A single AuthCode is read for the building and sub system pair; when none
                // exists, the role steps are skipped and the delete still reports success.
                var authCode = await backendRepository.GetOneAsync<string>(authCodeSql, authCodeWhere);
                if (authCode != null)
                {
                    // Role rights are removed before the page row itself; remaining "F" codes are
                    // not renumbered here, so a gap stays until the next new entry triggers the
                    // rebuild in SavebuildMenuModal.
                    await backendRepository.ExecuteSql("DELETE FROM role_auth WHERE AuthCode = @AuthCode", new { AuthCode = authCode });
                    await backendRepository.ExecuteSql("DELETE FROM auth_page WHERE AuthCode = @AuthCode", new { AuthCode = authCode });
                    // Same layer-0 rebuild as after a save: these roles get exactly the pages left
                    // after this deletion.
                    var sql_auth = @"delete a from role_auth a join role b on a.role_guid = b.role_guid where b.layer = 0;
                        INSERT INTO role_auth (role_guid,AuthCode,created_by)
                        SELECT r.role_guid,ap.AuthCode,'0' created_by FROM auth_page ap,role r
                        WHERE r.layer = 0;";
                    await backendRepository.ExecuteSql(sql_auth);
                }

                result.Code = "0000";
                result.Msg = "刪除成功";
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                var post_log = JsonSerializer.Serialize(post);
                Logger.LogError($"【{controllerName}/{actionName}】" + post_log);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }
        
        /// <summary>
        /// (選單子樓層表)擷取次系統管理主表(Json Table)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> BuildMenuFloorTable(MenuIn post)
        {
            // Lists the floors linked to one menu entry, returned in the same apiResult wrapper as
            // BuildMenuTable.
            List<BuildMenuFloorTable> buildMenuTable = new List<BuildMenuFloorTable>();

            var result = new ApiResult<List<BuildMenuFloorTable>>();
            try
            {
                // Only live, status-0 sub_system_floor rows of the posted building, main and sub
                // system are kept. A floor is matched by comparing floor_tag with the floor's
                // full_name within the same building, not by guid. sf.id is also returned as
                // sub_system_floor_id, the value DeleteBuildFloorMenu expects. Rows are sorted by
                // main priority, sub priority, then floor priority.
                var sql = @"
                select sf.id sub_system_floor_id, f.full_name floor_guid_name, sf.*, mv.system_key main_system_guid_name, sv.system_key sub_system_guid_name 
                from (
		                select *
		                from sub_system_floor ssf
		                where ssf.building_tag = @building_tag and ssf.main_system_tag = @main_system_tag and ssf.sub_system_tag = @sub_system_tag and deleted = 0 and status = 0
                ) sf 
                left join floor f on sf.floor_tag = f.full_name and sf.building_tag = f.building_tag
                left join variable mv on sf.main_system_tag = mv.system_value and mv.system_type = @main_system_type and mv.deleted = 0
                left join variable sv on sf.sub_system_tag = sv.system_value and sv.system_type = @sub_system_type and sv.deleted = 0
                ORDER BY mv.system_priority, sv.system_priority, f.priority";

                var where = new
                {
                    building_tag = post.building_tag,
                    main_system_tag = post.main_system_tag,
                    sub_system_tag = post.sub_system_tag,
                    main_system_type = main_system_type,
                    sub_system_type = sub_system_type
                };

                var resultSql = await backendRepository.GetAllAsync<BuildMenuFloorTable>(sql, where);
                buildMenuTable = resultSql;

                result.Code = "0000";
                result.Data = buildMenuTable;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return Json(new { apiResult = result });
        }

        /// <summary>
        /// 找尚未有加入選單的樓層
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> GetNotUsefloor(MenuIn post)
        {
            var result = new ApiResult<List<KeyValue>>();
            var buildings = new List<KeyValue>();
            try
            {
                // Anti-join: returns the building's live floors that have no live sub_system_floor
                // row for this building, main and sub system, matching floor_tag against
                // full_name. Each floor is returned with floor_guid as Value and full_name as
                // Name, ordered by floor priority.
                var sql = @"select f.floor_guid value, f.full_name name
                                    from (
		                                    select * from floor f where f.building_tag = @building_tag and f.deleted = 0 and f.status = 0
                                    ) f
                                    left join (
		                                    select * from sub_system_floor where building_tag = @building_tag and main_system_tag = @main_system_tag and sub_system_tag = @sub_system_tag and deleted = 0 and status = 0
                                    ) ssf 
                                    on ssf.floor_tag = f.full_name
                                    where ssf.floor_tag is null ORDER BY f.priority";
                var where = new
                {
                    building_tag = post.building_tag,
                    main_system_tag = post.main_system_tag,
                    sub_system_tag = post.sub_system_tag
                };

                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql, where);
                buildings = resultSql;

                result.Code = "0000";
                result.Data = buildings;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 儲存選單子樓層新增Modal
        /// </summary>
        /// <param name="menuInfloor"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> SaveAddsubfloor(MenuInfloor menuInfloor)
        {
            var result = new ApiResult<string>();
            try
            {
                //foreach 多筆次系統樓層加入到 sub_system_floor
                List<Dictionary<string, object>> sub_system_floor = new List<Dictionary<string, object>>();

                // An empty floorlist sends an empty list to the repository; a null floorlist
                // throws here and the reply is "9999". The values are stored as floor_tag exactly
                // as posted, and duplicates are not filtered.
                foreach (string floor in menuInfloor.floorlist)
                {
                    // Each row repeats the entry's three tags with its own floor_tag, is_link 1
                    // and the current user as creator.
                    Dictionary<string, object> dicAdd = new Dictionary<string, object>
                    {
                        { "@building_tag", menuInfloor.building_tag },
                        { "@main_system_tag", menuInfloor.main_system_tag },
                        { "@sub_system_tag", menuInfloor.sub_system_tag },
                        { "@floor_tag", floor},
                        { "@is_link", 1 },
                        { "@created_by", myUserInfo.Userinfo_guid }
                    };
                    sub_system_floor.Add(dicAdd);
                }
                await backendRepository.AddMutiByCustomTable(sub_system_floor, "sub_system_floor");
                

                result.Code = "0000";
                result.Msg = "儲存成功";
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                var post_log = JsonSerializer.Serialize(menuInfloor);
                Logger.LogError($"【{controllerName}/{actionName}】" + post_log);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 選單子樓層刪除
        /// </summary>
        /// <param name="sub_system_floor_id">次系統樓層id</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> DeleteBuildFloorMenu(string sub_system_floor_id)
        {
            var result = new ApiResult<string>();
            try
            {
                //使用中不給刪除 device 檢查
                var checkWhere = @"SELECT 
		                            CONCAT(b.full_name, ' - ', mv.system_key, ' - ', sv.system_key, ' - ', f.full_name)
                            FROM device d
                            LEFT JOIN (
		                            SELECT * 
		                            FROM sub_system_floor ssf
		                            WHERE ssf.deleted = 0 AND ssf.id = @sub_system_floor_id
                            ) ssf
                            ON d.deleted = 0
		                            AND d.device_building_tag = ssf.building_tag
		                            AND d.device_system_tag = ssf.main_system_tag
		                            AND d.device_name_tag = ssf.sub_system_tag
		                            AND d.device_floor_tag = ssf.floor_tag
                            LEFT JOIN building b ON b.deleted = 0 AND d.device_building_tag = b.building_tag
                            LEFT JOIN variable mv on mv.deleted = 0 AND d.device_system_tag = mv.system_value AND mv.system_type = @main_system_type and mv.deleted = 0
                            LEFT JOIN variable sv on sv.deleted = 0 AND d.device_name_tag = sv.system_value AND sv.system_type = @sub_system_type and sv.deleted = 0
                            LEFT JOIN floor f ON f.deleted = 0 AND d.full_name = f.full_name
                            WHERE ssf.id = @sub_system_floor_id";
                var checkWhere_where = new
                {
                    sub_system_floor_id = sub_system_floor_id,
                    main_system_type = main_system_type,
                    sub_system_type = sub_system_type
                };
                // The labels are only counted, never returned: any match, for example 2 devices on
                // that floor, stops the delete with "9997".
                var checkResult = await backendRepository.GetAllAsync<string>(checkWhere, checkWhere_where);
                if (checkResult.Count > 0)
                {
                    result.Code = "9997";
                    result.Msg = "設備管理中尚有設備正在使用該選單樓層，故無法刪除";
                    return result;
                }
                else
                {
                    // Removes the sub_system_floor row whose id column equals the posted id.
                    await backendRepository.DeleteOne(sub_system_floor_id, "sub_system_floor", "id");

                    result.Code = "0000";
                    result.Msg = "刪除成功";
                }
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                var post_log = JsonSerializer.Serialize(sub_system_floor_id);
                Logger.LogError($"【{controllerName}/{actionName}】" + post_log);
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }
        
        /// <summary>
        /// 找在該次系統中加入的樓層
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> GetFloorInSubSystem(MenuIn post)
        {
            var result = new ApiResult<List<KeyValue>>();
            var buildings = new List<KeyValue>();
            try
            {
                // Floors linked to the menu entry that have a map. In MySQL, + between the two map
                // columns is numeric addition, which is null when either column is null. The
                // filter therefore keeps a floor only when both InitMapName and floor_map_name are
                // set, and also drops links whose floor row is missing. Results are ordered by
                // floor priority, then creation time.
                var sql = @"select f.floor_guid Value, f.full_name Name
                                    from sub_system_floor sf
                                    left join floor f on sf.floor_tag = f.full_name and sf.building_tag = f.building_tag 
                                    where sf.deleted = 0 and sf.status = 0 and sf.building_tag = @building_tag and sf.main_system_tag = @main_system_tag and sf.sub_system_tag = @sub_system_tag
                                            and (f.InitMapName + f.floor_map_name) is not null
                                    ORDER BY f.priority, f.created_at";
                var where = new
                {
                    building_tag = post.building_tag,
                    main_system_tag = post.main_system_tag,
                    sub_system_tag = post.sub_system_tag
                };

                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql, where);
                buildings = resultSql;

                result.Code = "0000";
                result.Data = buildings;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Replies with a count, not a flag: Data is the number of rows found, so 0 means no 3D
        /// model and any higher value means one is available.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<int>> GetBuildingHas3D(MenuIn post)
        {
            var result = new ApiResult<int>();
            var buildings = new List<KeyValue>();
            try
            {
                // A row exists only when the system-setting variable keyed 是否有3D has value 'Y' and
                // is not deleted, and the building has both 3D name columns set (the + is null if
                // either is null). The setting is global, so with it turned off every building
                // answers 0.
                var sql = @"select v.id
                                    from building b
                                    join variable v on v.system_type = @system_type and system_key = N'是否有3D' and system_value = 'Y' and v.deleted = 0
                                    where b.building_tag = @building_tag and (b.orgName_3D + b.saveName_3D) is not null;";
                var where = new
                {
                    building_tag = post.building_tag,
                    system_type = system_setting_type
                };

                // Only the number of rows is used, so the KeyValue mapping of the id column does
                // not matter here.
                var resultSql = await backendRepository.GetAllAsync<KeyValue>(sql, where);
                buildings = resultSql;

                result.Code = "0000";
                result.Data = buildings.Count;
            }
            catch (Exception ex)
            {
                result.Code = "9999";
                result.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return result;
        }
    }
}
