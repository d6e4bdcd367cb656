/*
 * Serves the emergency record page and two POST endpoints that return JSON for its tables.
 * EmergencyRecordTable lists emergency events for one building and disaster, with optional type
 * and date filters, and adds device, disaster and building names. EmergencyItemTable lists the
 * items of one event. Both put the rows in an ApiResult with code "0000", or on an exception set
 * "9999" with a generic message and log the error.
 */
using Backend.Models;
using Microsoft.AspNetCore.Mvc;
using NPOI.XSSF.UserModel;
using Repository.BackendRepository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Backend.Controllers
{
    public class EmergencyRecordController : MybaseController<EmergencyRecordController>
    {

        private readonly IBackendRepository backendRepository;

        public EmergencyRecordController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }

        //緊急記錄表
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<ActionResult> EmergencyRecordTable(EmergencyRecordEventPost post)
        {
            var data = new List<EmergencyRecordEventTable>();
            var apiResult = new ApiResult<List<EmergencyRecordEventTable>>();

             try
             {
                string notClosed = "";
                string startDate = null;
                string endDate = null;
                // A selectaType of 2 adds no type condition; every other value limits ee.type to
                // the posted type.
                if (post.selectaType != 2) {
                    notClosed = "and ee.type = @type ";
                }
                if (post.dateranger != null)
                {
                    // Spaces are stripped and the text split on '-', so the first piece becomes
                    // the start of its day and the second the end of its day. Input with no '-'
                    // leaves no second piece, throws, and ends in the "9999" branch.
                    string[] strArray = post.dateranger.Replace(" ", "").Split("-");
                    startDate = strArray[0].Replace(" / ", " - ") + " 00:00:00";
                    endDate = strArray[1].Replace(" / ", " - ") + " 23:59:59";
                    notClosed = notClosed + "and ee.created_at between @start_date and @end_date";
                }
                // Only fixed SQL fragments are interpolated; all posted values go in as Dapper
                // parameters. Left joins keep events whose device, disaster variable or building
                // has no match, with a null name.
                var list = await backendRepository.GetAllAsync<EmergencyRecordEventTable>($@"
                    select d.device_number device_name,v.system_key disaster_name,ee.*,b.full_name building_name from emergency_event ee 
                    left join (select * from variable v where v.system_type = 'disaster') v on v.system_value = ee.disaster
                    left join device d on d.device_guid = ee.device_guid 
                    left join building b on b.building_guid = ee.building_guid
                    where ee.deleted = 0 and ee.building_guid = @building_guid and ee.disaster = @disaster  {notClosed}
                    ", new { building_guid = post.selectaBuild, disaster = post.selectaDisaster, type = post.selectaType, start_date = startDate, end_date = endDate });

                data = list;

                apiResult.Code = "0000";
                apiResult.Data = data;

             }
             catch (System.Exception ex)
             {
                apiResult.Code = "9999";
                apiResult.Msg = $"系統內部錯誤，請聯絡管理者。";
                // Only the route and ex.Message are logged, not the stack trace.
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            // The anonymous wrapper puts the result under an apiResult property in the JSON.
            return Json(new { apiResult });
            
        }

        [HttpPost]
        public async Task<ActionResult> EmergencyItemTable(string event_guid)
        {
            var data = new List<EmergencyRecordItem>();
            var apiResult = new ApiResult<List<EmergencyRecordItem>>();

             try
             {
                // Rows are sorted newest first by created_at.
                var list = await backendRepository.GetAllAsync<EmergencyRecordItem>($@"
                    select * from emergency_item where event_guid = @event_guid order by created_at desc
                    ", new { event_guid = event_guid });

                data = list;

                apiResult.Code = "0000";
                apiResult.Data = data;

             }
             catch (System.Exception ex)
             {
                apiResult.Code = "9999";
                apiResult.Msg = $"系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }

            return Json(new { apiResult });
            
        }
    }
}
