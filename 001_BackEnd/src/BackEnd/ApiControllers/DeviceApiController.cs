/*
 * Renames a device or a device master, found by its number, through one POST endpoint. The base
 * controller's pre-action hook has already set jwtlife, myUser and the route names that this code
 * reads. ChooseTable picks either the device table or the device_master table. The row is looked
 * up, then its name and updated_at are rewritten through the repository. Device renames also get
 * an operation_log entry for the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Backend.Jwt;
using Backend.Models;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using NPOI.OpenXmlFormats.Dml;
using Repository.BackendRepository.Interface;
using Microsoft.Extensions.Logging;

namespace Backend.ApiControllers
{
    public class DeviceApiController : MyBaseApiController<DeviceApiController>
    {
        private readonly IBackendRepository backendRepository;

        public DeviceApiController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }

        [HttpPost]
        [Route("api/Device/SaveChangeName")]
        public async Task<ActionResult<ApiResult<string>>> SaveChangeName(ChangeName change)
        {
            var apiResult = new ApiResult<string>();
            // jwtlife is false only when the base hook found no exp claim. That case alone answers
            // with HTTP 400 and code 5000.
            if (jwtlife == false)
            {
                apiResult.Code = "5000";
                return BadRequest(apiResult);
            }
            try
            {
                // Quotes are doubled because this value is spliced into a quoted literal in the
                // update conditions below, while the lookups bind the raw TagName as a parameter.
                var tagName = change.TagName?.Replace("'", "''");
                // A value of 0 targets the device table; any other value, such as 1, targets
                // device_master.
                if (change.ChooseTable == 0)
                {
                    var GetOne = await backendRepository.GetOneAsync<Device>("device", " device_number = @TagName", new { TagName = change.TagName });
                    // A missing row gives code 0001 under HTTP 200, so callers must read Code
                    // rather than the status.
                    if (GetOne == null)
                    {
                        apiResult.Data = "查無資料";
                        apiResult.Code = "0001";
                        return Ok(apiResult);
                    }
                    var updateone = new Dictionary<string, object>();
                    updateone = new Dictionary<string, object>
                    {
                    {"@full_name", change.ChangeN},
                    {"@updated_at",DateTime.Now},
                    };
                    await this.backendRepository.UpdateOneByCustomTable(updateone, "device", " device_number = '" + tagName + "'");

                    // Built after the lookup because it copies that row's building, system, floor
                    // and device guids; operation_type is fixed at 1 and the whole request is
                    // stored as JSON.
                    var log = new Dictionary<string, object>
                      {
                          { "@user_guid", myUser.userinfo_guid },
                          { "@operation_type", 1 },
                          { "@building_guid", GetOne.Building_guid },
                          { "@main_system_guid", GetOne.Main_system_guid },
                          { "@sub_system_guid", GetOne.Sub_system_guid },
                          { "@floor_guid", GetOne.Floor_guid },
                          { "@device_guid", GetOne.Device_guid },
                          { "@action_name", "修改名稱" },
                          { "@parameter", Newtonsoft.Json.JsonConvert.SerializeObject(change) } // 将参数转换为 JSON 字符串
                      };

                    await this.backendRepository.AddOneByCustomTable(log, "operation_log");
                    apiResult.Data = "更改成功";
                    apiResult.Code = "0000";
                    return Ok(apiResult);
                }
                else
                {
                    // Only existence matters here; this branch writes no operation_log entry.
                    var GetOne = await backendRepository.GetOneAsync<string>("device_master", " device_master_number = @TagName", new { TagName = change.TagName });
                    if (GetOne == null)
                    {
                        apiResult.Data = "查無資料";
                        apiResult.Code = "0001";
                        return Ok(apiResult);
                    }
                    var updateone = new Dictionary<string, object>();
                    updateone = new Dictionary<string, object>
                    {
                    {"@device_master_full_name", change.ChangeN},
                    {"@updated_at",DateTime.Now},
                    };
                    await this.backendRepository.UpdateOneByCustomTable(updateone, "device_master", " device_master_number = '" + tagName + "'");
                    apiResult.Data = "更改成功";
                    apiResult.Code = "0000";

                }

            }
            catch (Exception ex)
            {
                // Any failure, even one after the update has run, returns 9999 under HTTP 200 and
                // logs only the exception message.
                apiResult.Code = "9999";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + ex.Message);
                return Ok(apiResult);
            }
            // Reached by the device_master branch, which sets its result without returning.
            return Ok(apiResult);
        }
    }
}
