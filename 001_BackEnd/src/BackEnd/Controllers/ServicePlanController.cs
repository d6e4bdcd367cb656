/*
 * Manages scheduled background-service plans stored in background_service_plan, each tied to a
 * building, a target table and a repeat interval. SavePlan inserts a plan when its Id is 0 and
 * otherwise updates the row with that id, storing an end time equal to DateTime's minimum value as
 * null. GetPlanTable joins in the building name and turns the numeric interval fields into display
 * text for the list. GetonePlan returns one raw row, and DeletePlan removes one by id. The data
 * actions return ApiResult with 0000 on success and 9999 after a logged exception.
 */
using Backend.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Repository.BackendRepository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace Backend.Controllers
{
    /// <summary>
    /// 排程設定Ctrl
    /// </summary>
    public class ServicePlanController : MybaseController<ServicePlanController>
    {
        /// <summary>
        /// Injected repository used for every plan read and write.
        /// </summary>
        private readonly IBackendRepository backendRepository;
        public ServicePlanController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }
        public IActionResult Index()
        {
            return View();
        }
       /// <summary>
       /// 新增修改服務排成
       /// </summary>
       /// <param name="plan">Model帶的數值</param>
       /// <returns></returns>
        public async Task<ApiResult<string>> SavePlan(BackgroundServicePlan plan)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // Id 0 marks a new plan; any other value updates the row with that id.
                if (plan.Id == 0)
                {
                    // Both branches build the same seven columns, so a column added to one
                    // dictionary must also be added to the other.
                    System.Collections.Generic.Dictionary<string, object> paramContent = new System.Collections.Generic.Dictionary<string, object>()
                        {
                            {"@status", plan.status},
                            {"@plan_name",plan.Plan_name},
                            {"@building_guid",plan.building_guid},
                            {"@target_table",plan.Target_table},
                            {"@execution_time",plan.Execution_time},
                            {"@execution_type",plan.Execution_type},
                            {"@start_time",plan.Start_time}
                        };
                    // The text "0001-01-01 00:00:00" is DateTime's minimum value. It is stored as
                    // a null end time, meaning the plan has no end.
                    if (plan.End_time == "0001-01-01 00:00:00")
                    {
                        paramContent.Add("@end_time", null);
                    }
                    else
                    {
                        paramContent.Add("@end_time", plan.End_time);
                    }                   
                    await backendRepository.AddOneByCustomTable(paramContent, "background_service_plan");
                    apiResult.Code = "0000";
                    apiResult.Msg = "新增成功";
                }
                else
                {
                    System.Collections.Generic.Dictionary<string, object> paramContent = new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {"@status", plan.status},
                        {"@plan_name",plan.Plan_name},
                        {"@building_guid",plan.building_guid},
                        {"@target_table",plan.Target_table},
                        {"@execution_time",plan.Execution_time},
                        {"@execution_type",plan.Execution_type},
                        {"@start_time",plan.Start_time},
                    };
                    if (plan.End_time == "0001-01-01 00:00:00")
                    {
                        paramContent.Add("@end_time", null);
                    }
                    else
                    {
                        paramContent.Add("@end_time", plan.End_time);
                    }
                    // Filters on plan.Id. The id column itself is not in the dictionary, so it is
                    // never changed.
                    await backendRepository.UpdateOneByCustomTable(paramContent,
                        "background_service_plan", "id='" + plan.Id + "'");
                    apiResult.Code = "0000";
                    apiResult.Msg = "修改成功";
                }
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The submitted plan is serialized into the log so the input of a failed save can
                // be inspected.
                string jsonString = JsonSerializer.Serialize(plan);
                Logger.LogError($"【{controllerName}/{actionName}】" + jsonString);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }

            return apiResult;
        }
        /// <summary>
        /// 取得服務列表
        /// </summary>
        /// <returns></returns>
        public async Task<ApiResult<List<PlanTable>>> GetPlanTable()
        {
            var apiResult = new ApiResult<List<PlanTable>>();

            try
            {
                // The left join keeps plans whose building_guid matches no building, with a null
                // building name. Only rows with deleted = 0 are listed, newest id first.
                var data = await backendRepository.GetAllAsync<PlanTable>(@$"select bsp.*,b.full_name building from background_service_plan bsp left join building b on bsp.building_guid = b.building_guid where bsp.deleted = 0 order by bsp.id desc", null);
                foreach (var item in data)
                {
                    string type;
                    // Execution_type 0 to 4 maps to minute, hour, day, week and month. Any other
                    // value gives an empty unit.
                    switch (item.Execution_type)
                    {
                        case 0:
                            type = "分";
                            break;
                        case 1:
                            type = "小時";
                            break;
                        case 2:
                            type = "天";
                            break;
                        case 3:
                            type = "週";
                            break;
                        case 4:
                            type = "月";
                            break;
                        default:
                            type = "";
                            break;
                    }
                    // For example, Execution_time 15 with Execution_type 1 gives "每15小時".
                    item.execution = $"每{item.Execution_time}{type}";
                    // HTML line breaks stack the start time, a dash and the end time. A
                    // minimum-value end time is left off, so the text ends after the dash.
                    item.time = item.Start_time + "<br>" +"-" +"<br>";
                    if (item.End_time != "0001-01-01 00:00:00")
                    {
                        item.time += item.End_time;
                    }
                }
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
        /// 取得服務詳細資料
        /// </summary>
        /// <param name="id">服務Id</param>
        /// <returns></returns>
        public async Task<ApiResult<BackgroundServicePlan>> GetonePlan(int id)
        {
            var apiResult = new ApiResult<BackgroundServicePlan>();
            try
            {
                // Code is set to 0000 whatever the lookup returns; unlike GetLocation, no null
                // check is made here.
                var data = await backendRepository.GetOneAsync<BackgroundServicePlan>("background_service_plan", $" id = {id}");
                apiResult.Data = data;
                apiResult.Code = "0000";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The requested id is logged before the exception message.
                Logger.LogError($"【{controllerName}/{actionName}】" + id);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
        /// <summary>
        /// 刪除服務
        /// </summary>
        /// <param name="id">服務Id</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> DeletePlan(int id)
        {
            var apiResult = new ApiResult<string>();

            try
            {
                // The id is passed as a string key for the "id" column. GetPlanTable lists only
                // rows with deleted = 0.
                await backendRepository.DeleteOne(id.ToString(), "background_service_plan", "id");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】id=" + id);
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
    }
}
