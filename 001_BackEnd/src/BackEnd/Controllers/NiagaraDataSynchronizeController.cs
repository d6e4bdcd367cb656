/*
 * Pulls control-point data from a Niagara station over oBIX and folds it into the database.
 * RawDataList sends a BQL query for slot /TPE/B1 through webRequestService to the ObixQuery
 * endpoint under the configured ApiBase and returns the parsed Device_value list. CompareData
 * takes a Device_value list posted as JSON and runs the repository's synchronization steps in a
 * fixed order. Both wrap their result in ApiResult, with Code "0000" on success or "9999" after
 * logging the exception. The base controller's login check still applies, but it writes no
 * operation log for this controller.
 */
using Backend.Models;
using Backend.Services.Implement;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Repository.BackendRepository.Interface;
using Repository.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Backend.Controllers
{
    public class NiagaraDataSynchronizeController : MybaseController<NiagaraDataSynchronizeController>
    {
        private readonly IBackendRepository backendRepository;
        private readonly INiagaraDataSynchronizeRepository niagaraDataSynchronizeRepository;
        /// <summary>
        /// Captures the bound oBIX settings (credentials and ApiBase) once at construction.
        /// </summary>
        private readonly ObixApiConfig obixApiConfig;
        public NiagaraDataSynchronizeController(IBackendRepository backendRepository,
            INiagaraDataSynchronizeRepository niagaraDataSynchronizeRepository,
            IOptions<ObixApiConfig> obixApiConfig)
        {
            this.backendRepository = backendRepository;
            this.niagaraDataSynchronizeRepository = niagaraDataSynchronizeRepository;
            this.obixApiConfig = obixApiConfig.Value;
        }

        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 取得niagara Data
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Task<ApiResult<List<Device_value>>> RawDataList()
        {
            ApiResult<List<Device_value>> apiResult = new ApiResult<List<Device_value>>();
            try
            {
                //設定bql條件
                string slot = "slot:/TPE/B1|";
                string obix = "";
                // With obix empty the request body becomes "slot:/TPE/B1|bql:select  * from
                // control:ControlPoint ", i.e. every ControlPoint under that slot.
                string bql = $"bql:select {obix} * from control:ControlPoint ";

                //透過bql取得data
                webRequestService webRequestService = new webRequestService(obixApiConfig.UserName, obixApiConfig.Password);
                string outputString = $"{slot}{bql}";
                List<Device_value> ds = webRequestService.obixQuery(obixApiConfig.ApiBase + "obix/config/Program/ObixQuery/query/", outputString);

                apiResult.Code = "0000";
                apiResult.Data = ds;
            }
            catch (Exception ex)
            {
                apiResult.Code = "9999";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            // Nothing here is awaited, so the finished result is wrapped with Task.FromResult.
            return Task.FromResult(apiResult);
        }

        /// <summary>
        /// 把資料比對 - 新增到DB中
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<bool>> CompareData([FromBody] List<Device_value> ds)
        {
            bool isSuccess = false;
            ApiResult<bool> apiResult = new ApiResult<bool>();
            // The steps run in sequence: tags, then items, then the device table comparison, then
            // the device-item comparison, then building menus and finally third-level floor menus;
            // the comparisons and menus rely on the rows the earlier steps insert.
            try
            {
                //取得building的值
                var building = ds.FirstOrDefault().building;

                ////先把niagara的tag做比較
                await niagaraDataSynchronizeRepository.InsertNiagaraTagList(ds, building);

                //////先把niagara item新增進DB
                await niagaraDataSynchronizeRepository.InsertItemFromNiagara(ds, building);

                /////比較Device - Device表
                await niagaraDataSynchronizeRepository.DeviceComparison();

                //比較Device、Item - Device_item表
                await niagaraDataSynchronizeRepository.DeviceItemComparison();

                /////選單的新增。這樣就可以立刻看見menu資訊
                await niagaraDataSynchronizeRepository.InsertBuildingMenu();

                //////第三層選單新增
                await niagaraDataSynchronizeRepository.InsertSubSystemFloor();

                // Data becomes true only after all six steps finish without throwing.
                isSuccess = true;
                apiResult.Code = "0000";
                apiResult.Data = isSuccess;
            }
            catch (Exception ex)
            {
                // On failure Data keeps its default of false.
                apiResult.Code = "9999";
                Logger.LogError($"【{controllerName}/{actionName}】" + ex.Message);
            }
            return apiResult;
        }
    }
}
