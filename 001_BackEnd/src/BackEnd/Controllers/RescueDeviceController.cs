/*
 * Serves the pages and JSON endpoints for rescue devices (fire extinguishers and AEDs). Devices
 * are stored in the rescue_device table by building and kind. Floor lists come from the floor
 * table and feed both the device query and the import, where floor names in a sheet are mapped to
 * floor guids. An import replaces all devices of one building and kind: rows are read from the
 * first sheet and inserted, and then every device of that building and kind that existed before
 * the import is purged. The export writes the same three columns in the same positions the import
 * reads, so an exported workbook can be imported back. The data endpoints other than the export
 * report through ApiResult codes: 0000 for success, 9998 for rejected input or a missing row, and
 * 9999 after a logged exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Backend.Models;
using Newtonsoft.Json;
using Repository.BackendRepository.Interface;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using System.IO;
using NPOI.HPSF;

namespace Backend.Controllers
{
    /// <summary>
    /// 救災設備Controller,包含品牌及型號及各棟類型
    /// </summary>
    public class RescueDeviceController : MybaseController<RescueDeviceController>
    {
        /// <summary>
        /// Injected repository through which every read and write in this controller goes.
        /// </summary>
        private readonly IBackendRepository backendRepository;

        public RescueDeviceController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }
        /// <summary>
        /// Returns the view only; it takes no parameters and loads no data itself.
        /// </summary>
        public IActionResult FireExtinguisher()
        {
            return View();
        }
        /// <summary>
        /// Returns the view only, like FireExtinguisher.
        /// </summary>
        public IActionResult AED()
        {
            return View();
        }
        /// <summary>
        /// 根據大樓取得樓層,回傳樓層清單
        /// </summary>
        /// <param name="Building"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<List<KeyValue>>> GetFloorByBuild(string Building)
        {
            var apiResult = new ApiResult<List<KeyValue>>();
            var floorList = new List<KeyValue>();
            try
            {
                // Only floors that are not deleted and have status 0 are listed, in priority
                // order. Value is the floor guid and Name the full name, the same shape
                // ImportRescueDevice matches sheet floor names against.
                var sql = @"select floor_guid as Value, full_name as Name " +
                            "from floor a " +
                            "where a.deleted = 0 " +
                            "and a.building_guid = @Building " +
                            "and a.status = 0 " +
                            "order by a.priority";
                var response = await backendRepository.GetAllAsync<KeyValue>(sql, new { Building = Building });
                floorList = response;
                apiResult.Code = "0000";
                apiResult.Data = floorList;
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // On failure Data stays unset and only the code and message reach the client.
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
                return apiResult;
            }
            return apiResult;
        }

        /// <summary>
        /// 取得救災設備清單 
        /// </summary>
        /// <param name="post">大樓參數,救災設備種類(AED,滅火器),樓層群</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> RescueDeviceTable(RescueDeviceTableUse post)
        {
            var topologyData = new List<RescueDeviceTable>();
            var apiResult = new ApiResult<List<RescueDeviceTable>>();
            try
            {
                // Selects rows of one building and kind whose floor_guid is in post.floors,
                // ordered by floor_name.
                var topologyResponse = await backendRepository.GetAllAsync<RescueDeviceTable>("rescue_device", "building_guid = @build and floor_guid in @floors and rescue_device_kind = @kind", new { floors = post.floors, build = post.build, kind = post.kind }, "floor_name");
                topologyData = topologyResponse;
                apiResult.Code = "0000";
                apiResult.Data = topologyData;

            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            // Unlike the other actions, the ApiResult is wrapped as { result: ... }, so the client
            // reads result.Code and result.Data.
            return Json(new { result = apiResult });
        }
        /// <summary>
        /// 單一匯入救災設備
        /// </summary>
        /// <param name="import">設備參數及檔案</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> ImportRescueDevice(ImportRescueDevice import)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // The extension is lower-cased, so ".XLS" and ".xls" both pick the HSSF reader.
                // ".xlsx" picks XSSF, and any other extension leaves workbook null and returns
                // 9998.
                string Extension = Path.GetExtension(import.import_file.FileName).ToLower();
                var workbook = Extension == ".xls" ? (IWorkbook)new HSSFWorkbook(import.import_file.OpenReadStream()) : Extension == ".xlsx" ? new XSSFWorkbook(import.import_file.OpenReadStream()) : null;
                if (workbook == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = $"{import.import_file.FileName}該檔案失效，請重新操作。";
                    return apiResult;
                }
                var sqlfloor = @"select floor_guid as Value, full_name as Name " +
                            "from floor a " +
                            "where a.deleted = 0 " +
                            "and a.building_guid = @building " +
                            "and a.status = 0 " +
                            "order by a.priority";
                // The building's floors are loaded once and then used for every row to turn floor
                // names into floor guids.
                var floorlist = await backendRepository.GetAllAsync<KeyValue>(sqlfloor, new { building = import.building });
                var deviceImports = new List<Dictionary<string, object>>();
                // Only the first sheet is read, and its first physical row must be the header.
                var sheet = workbook.GetSheetAt(0);
                var row = sheet.GetRow(sheet.FirstRowNum);
                var cell = row.GetCell(1);
                // The header must have floor in column 0, device number in column 1 and location
                // in column 2. A blank header cell is accepted, but any other text rejects the
                // file with 9998. A header cell that does not exist makes ToString throw, which
                // ends in the 9999 path.
                if (!string.IsNullOrEmpty(cell.ToString()) && cell.ToString() != "設備編號")
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = $"{import.import_file.FileName}該檔案格式錯誤，請重新操作。";
                    return apiResult;
                }
                cell = row.GetCell(0);
                if (!string.IsNullOrEmpty(cell.ToString()) && cell.ToString() != "樓層")
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = $"{import.import_file.FileName}該檔案格式錯誤，請重新操作。";
                    return apiResult;
                }
                cell = row.GetCell(2);
                if (!string.IsNullOrEmpty(cell.ToString()) && cell.ToString() != "位置")
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = $"{import.import_file.FileName}該檔案格式錯誤，請重新操作。";
                    return apiResult;
                }
                // LastRowNum is inclusive. For example, a header at row 0 and LastRowNum 5 means
                // rows 1 to 5 are read. Rows that do not exist are skipped.
                for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                {
                    if (sheet.GetRow(i) == null)
                    {
                        continue;
                    }
                    string floorname = sheet.GetRow(i).GetCell(0)?.ToString() ?? "";
                    // Exact string match against the floor full_name; the first matching floor's
                    // guid is taken.
                    var floor = floorlist.Where(k => k.Name.ToString() == floorname).Select(d => d.Value).FirstOrDefault();
                    // One unknown floor name aborts the whole import with 9998. Nothing has been
                    // written yet, because rows are only collected in memory until the loop ends.
                    if (floor == null)
                    {
                        apiResult.Code = "9998";
                        apiResult.Msg = $"{import.import_file.FileName}該檔案樓層名稱錯誤，請確認後重新操作。";
                        return apiResult;
                    }
                    var dic = new Dictionary<string, object>();
                    // Each row gets a fresh guid. Missing device number or location cells become
                    // empty strings.
                    dic.Add("@rescue_device_guid", Guid.NewGuid().ToString());
                    dic.Add("@rescue_device_id", sheet.GetRow(i).GetCell(1)?.ToString() ?? "");
                    dic.Add("@floor_guid", floor);
                    dic.Add("@floor_name", floorname);
                    dic.Add("@location", sheet.GetRow(i).GetCell(2)?.ToString() ?? "");
                    dic.Add("@rescue_device_kind", import.kind);
                    dic.Add("@building_guid", import.building);
                    // The creator comes from the logged-in user info provided by the base
                    // controller.
                    dic.Add("@created_by", myUserInfo.Userinfo_guid);
                    dic.Add("@created_at", DateTime.Now);
                    deviceImports.Add(dic);
                }

                //執行
                var sqldevice = @"select rescue_device_guid as Value, rescue_device_id as Name " +
                            "from rescue_device " +
                            "where building_guid = @building " +
                            "and rescue_device_kind = @kind";
                // The old-device list is read before the insert, so it holds only rows that
                // already existed, and the purge loop below cannot remove the rows just added.
                var oldDevices = await backendRepository.GetAllAsync<KeyValue>(sqldevice, new { building = import.building, kind = import.kind });
                // The bulk insert and the purges are separate calls. The new rows are inserted
                // first, so a failed insert leaves the old rows in place; a failure after some
                // purges goes to the 9999 path with only part of the old rows removed.
                await backendRepository.AddMutiByCustomTable(deviceImports, "rescue_device");
                // Old devices are purged one at a time by guid.
                foreach (var oldDevice in oldDevices)
                {
                    await backendRepository.PurgeOneAsync(oldDevice.Value.ToString(), "rescue_device", "rescue_device_guid");
                }
                apiResult.Code = "0000";
                apiResult.Msg = $"匯入成功";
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
        /// 刪除設備
        /// </summary>
        /// <param name="guid">設備guid</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> DeletedIt(string guid)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // Reports success whenever the purge call returns without throwing.
                await backendRepository.PurgeOneAsync(guid, "rescue_device", "rescue_device_guid");
                apiResult.Code = "0000";
                apiResult.Msg = "刪除成功";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
        /// <summary>
        /// 取得設備位置
        /// </summary>
        /// <param name="guid">設備guid</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<RescueDevice>> GetLocation(string guid)
        {
            ApiResult<RescueDevice> apiResult = new ApiResult<RescueDevice>();
            try
            {
                RescueDevice data = await backendRepository.GetOneAsync<RescueDevice>("rescue_device", "rescue_device_guid = @guid", new { guid = guid }, "");
                // No matching row gives 9998 and leaves Data unset.
                if (data == null)
                {
                    apiResult.Code = "9998";
                    apiResult.Msg = $"資料不存在，請重新操作";
                    return apiResult;
                }
                apiResult.Code = "0000";
                apiResult.Data = data;
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
        /// <summary>
        /// 儲存設備位置
        /// </summary>
        /// <param name="save">設備guid及位置</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ApiResult<string>> SaveFireExtinguisher(SaveFireExtinguisher save)
        {
            ApiResult<string> apiResult = new ApiResult<string>();
            try
            {
                // Only the location column is written by this save.
                var dic = new Dictionary<string, object>() { { "@location", save.location } };
                var sqlguid = @"select rescue_device_guid as Value, rescue_device_id as Name " +
                            "from rescue_device " +
                            "where rescue_device_guid = @guid";
                // The guid is looked up first, and the update below filters on the guid read back
                // from the table.
                var devices = await backendRepository.GetAllAsync<KeyValue>(sqlguid, new { guid = save.guid });
                var device = devices.FirstOrDefault();
                // An unknown guid skips the update but still returns 0000.
                if (device != null)
                {
                    await backendRepository.UpdateOneByCustomTable(dic, "rescue_device", $"rescue_device_guid = '{device.Value}'");
                }
                apiResult.Code = "0000";
                apiResult.Msg = "儲存成功";
            }
            catch (Exception e)
            {
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
            }
            return apiResult;
        }
        /// <summary>
        /// 匯出
        /// </summary>
        /// <param name="post">救災設備種類,建築物guid</param>
        /// <returns></returns>
        public FileResult ExportExcel(string post)
        {
            // post is a JSON string carrying kind, build (building guid) and buildname, which is
            // used in the file name.
            var para = JsonConvert.DeserializeObject<Excel>(post);
            var book = new XSSFWorkbook();
            // Data cells use this 12-point font through style1, which is centred with no borders.
            // The header style adds thin borders on all four sides.
            var font = book.CreateFont();
            font.FontName = "新細明體";
            font.FontHeightInPoints = 12;
            var style1 = book.CreateCellStyle();
            style1.SetFont(font);
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;
            //壞境字型
            var fontE = book.CreateFont();
            fontE.FontName = "Times New Roman";
            fontE.FontHeightInPoints = 12;
            //標題字型
            var fonttitle = book.CreateFont();
            fonttitle.FontName = "新細明體";
            fonttitle.FontHeightInPoints = 18;
            fonttitle.IsBold = true;
            //標題
            var title = book.CreateCellStyle();
            title.SetFont(fonttitle);
            title.Alignment = HorizontalAlignment.Center;
            title.VerticalAlignment = VerticalAlignment.Center;
            //一般文字
            var style2 = book.CreateCellStyle();
            style2.SetFont(font);
            style2.Alignment = HorizontalAlignment.Left;
            style2.VerticalAlignment = VerticalAlignment.Center;
            //表頭accent3
            var header = book.CreateCellStyle();
            header.SetFont(font);
            header.Alignment = HorizontalAlignment.Center;
            header.VerticalAlignment = VerticalAlignment.Center;
            header.BorderTop = BorderStyle.Thin;
            header.BorderBottom = BorderStyle.Thin;
            header.BorderRight = BorderStyle.Thin;
            header.BorderLeft = BorderStyle.Thin;
            //內文
            var style3 = book.CreateCellStyle();
            style3.SetFont(fontE);
            style3.Alignment = HorizontalAlignment.Left;
            style3.VerticalAlignment = VerticalAlignment.Center;
            style3.BorderTop = BorderStyle.Thin;
            style3.BorderBottom = BorderStyle.Thin;
            style3.BorderRight = BorderStyle.Thin;
            style3.BorderLeft = BorderStyle.Thin;
            style3.WrapText = true; //自動換行
            var sheetname = "";
            // Kind 0 gets the first sheet name and any other kind gets "AED". The sheet name is
            // also used in the downloaded file name.
            if (para.kind == 0)
            {
                sheetname = "滅火器";
            }
            else
            {
                sheetname = "AED";
            }
            var sheet = book.CreateSheet(sheetname);
            // Rows are filtered by building and kind and ordered by floor_name. The loop below
            // reads the task's Result, which waits for the query to finish.
            var data = backendRepository.GetAllAsync<RescueDevice>("rescue_device", $"building_guid = @build and rescue_device_kind = {para.kind}", new { build = para.build }, "floor_name");
            int rowIndex = 0;
            var row = sheet.CreateRow(rowIndex);
            var cell2 = row.CreateCell(1);
            // Column width is in 1/256ths of a character, so 20 * 384 = 7680 gives about 30
            // characters for each of the three columns.
            sheet.SetColumnWidth(0, 20 * 384);
            sheet.SetColumnWidth(1, 20 * 384);
            sheet.SetColumnWidth(2, 20 * 384);
            // The header texts and positions match what ImportRescueDevice checks: column 0 floor,
            // column 1 device number, column 2 location.
            cell2.SetCellValue("設備編號");
            cell2.CellStyle = header;
            cell2 = row.CreateCell(0);
            cell2.SetCellValue("樓層");
            cell2.CellStyle = header;
            cell2 = row.CreateCell(2);
            cell2.SetCellValue("位置");
            cell2.CellStyle = header;
            // Data rows start at row index 1, under the header. Each of the three cells gets the
            // centred style1.
            foreach (var k in data.Result)
            {
                rowIndex++;
                row = sheet.CreateRow(rowIndex);
                for (int col = 0; col < 3; col++)
                {
                    cell2 = row.CreateCell(col);
                    if (col == 1)
                    {
                        cell2.SetCellValue(k.rescue_device_id);
                    }
                    if (col == 0)
                    {
                        cell2.SetCellValue(k.floor_name);
                    }
                    if (col == 2)
                    {
                        cell2.SetCellValue(k.location);
                    }
                    cell2.CellStyle = style1;
                }
            }
            // AllowClose is set to false before Write, and the stream is rewound to position 0 so
            // the returned file is sent from its start.
            var ms = new NpoiMemoryStream { AllowClose = false };
            book.Write(ms);
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            // The download is named after the building name and sheet name, for example
            // "buildname-AED.xlsx".
            return File(ms, "application/vnd.ms-excel", para.buildname + "-" + sheetname + ".xlsx");

        }
    }
}
