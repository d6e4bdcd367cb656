/*
 * Imports device lists from uploaded Excel workbooks, validates them, compares them with the
 * device table and updates devices from the result. ImportRawDataFile rebuilds device_import_temp
 * with one row per sheet or device, errors included, and RawDataList reads that table back. When
 * no row has an error, it expands serial ranges into rows of device_import_ckeck_temp for one
 * building. GetRawDataCheckFilter and DeviceCheckTableList read that table, and DeviceCheckReplace
 * pushes its category and disaster values into matching devices, so an import has to run before
 * any of them. ImportDevForCor is a separate step that rebuilds device_node and writes 3D
 * coordinates and forge ids onto devices.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Backend.Models;
using System.Data;
using Repository.BackendRepository.Interface;
using System.Net.Http;
using System.Net.Http.Headers;
using Repository.BaseRepository;

namespace Backend.Controllers
{
    /// <summary>
    /// Every action returns an ApiResult whose Code is "0000" on success and "9999" when an
    /// exception is caught and logged; the other codes mark specific validation outcomes described
    /// where they are set.
    /// </summary>
    public class DeviceImportController : MybaseController<DeviceImportController>
    {
        /// <summary>
        /// Used for all generic table reads, writes and raw SQL in this controller.
        /// </summary>
        private readonly IBackendRepository backendRepository;
        /// <summary>
        /// Used only by DeviceCheckReplace to apply the per-device replacement.
        /// </summary>
        private readonly IDeviceImportRepository deviceImportRepository;

        /// <summary>
        /// Both repositories are injected and kept for the lifetime of the controller.
        /// </summary>
        public DeviceImportController(IBackendRepository backendRepository, IDeviceImportRepository deviceImportRepository) : base()
        {
            this.backendRepository = backendRepository;
            this.deviceImportRepository = deviceImportRepository;
        }

        /// <summary>
        /// Serves the page that calls the POST actions below.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Returns the whole staging table written by the latest ImportRawDataFile. Sorting
        /// device_result DESC puts rows that carry an error message ahead of valid rows, because
        /// SQL Server sorts NULL last in descending order.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<DeviceImport>>> RawDataList()
        {
            ApiResult<List<DeviceImport>> obj = new ApiResult<List<DeviceImport>>();
            List<DeviceImport> rsModel = new List<DeviceImport>();
            try
            {
                var list = await backendRepository.GetAllAsync<DeviceImport>("device_import_temp", null, null, "device_result DESC,created_at DESC");
                rsModel = list;
                obj.Code = "0000";
                obj.Data = rsModel;
            }
            catch (Exception exception)
            {
                // On failure Data stays unset, so the caller gets only the error code.
                obj.Code = "9999";
                // Only the exception message is logged, together with the controller and action
                // names.
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + exception.Message);
            }
            return obj;
        }

        /// <summary>
        /// Validates every row first and writes all rows, including failing ones, to
        /// device_import_temp so they can be shown. Only when no row failed does it fill
        /// device_import_ckeck_temp. Early returns: 9998 for an unsupported file type, before any
        /// database work, and 9997 for content errors, after the staging table has been rebuilt.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> ImportRawDataFile(IFormFile[] import_files)
        {
            ApiResult<string> obj = new ApiResult<string>();
            try
            {
                #region FILE
                // Keyed by file name, so uploading two files with the same name makes
                // Dictionary.Add throw, which ends in the 9999 branch.
                Dictionary<string, IWorkbook> workbooks = new Dictionary<string, IWorkbook>();
                foreach (IFormFile _file in import_files)
                {
                    IWorkbook tempwork;
                    // Lowercasing lets ".XLS" and ".XLSX" pass as well; the extension alone picks
                    // the NPOI reader, HSSF for the old binary format and XSSF for the newer one.
                    string fileExt = Path.GetExtension(_file.FileName).ToLower();
                    if (fileExt == ".xls")
                    {
                        tempwork = new HSSFWorkbook(_file.OpenReadStream());
                        workbooks.Add(_file.FileName ?? "", tempwork);
                    }
                    else if (fileExt == ".xlsx")
                    {
                        tempwork = new XSSFWorkbook(_file.OpenReadStream());
                        workbooks.Add(_file.FileName ?? "", tempwork);
                    }
                    else
                    {
                        // Any other extension leaves tempwork null and triggers the 9998 return
                        // below, so one bad file rejects the whole upload.
                        tempwork = null;
                    }
                    if (tempwork == null)
                    {
                        obj.Code = "9998";
                        obj.Msg = _file.FileName + "該檔案失效，請重新操作。";
                        return obj;
                    }
                }
                #endregion

                // Each dictionary is one future row of device_import_temp, keyed by the parameter
                // names the bulk insert expects.
                List<Dictionary<string, object>> deviceImports = new List<Dictionary<string, object>>();

                // The valid values for the category and disaster columns come from the variable
                // table, filtered by system_type and excluding deleted entries.
                string sWhere = "deleted = 0 AND system_type = @system_type";
                var system_categories_layer3 = await backendRepository.GetAllAsync<Variable>("variable", sWhere, new
                {
                    system_type = "device_system_category_layer3"
                });
                var disasters = await backendRepository.GetAllAsync<Variable>("variable", sWhere, new
                {
                    system_type = "disaster"
                });

                // Shared across all workbooks and sheets: the first non-empty tag name fixes the
                // building, and every later device of another building is flagged. It is also the
                // building whose check rows are replaced at the end.
                string temp_building = "";
                foreach (var workbook in workbooks)
                {
                    // For example, a workbook with 5 sheets is read at sheet indexes 2 and 3; a
                    // workbook with 3 or fewer sheets contributes no rows at all.
                    var sheets = workbook.Value;
                    //因為設備讀取是從excel的第2個分頁開始至倒數第2個結束
                    //倒數第1個為目錄，最前方兩個為說明與圖說
                    for (int i = 2; i < (sheets.NumberOfSheets - 1); i++)
                    {
                        // -1 means the column was not found; these indexes are reset for every
                        // sheet, because column positions may differ between sheets.
                        int device_number_index = -1;
                        int device_system_category_layer3_index = -1;
                        int device_disaster_index = -1;

                        //設備's分頁sheet
                        var sheet = sheets.GetSheetAt(i);

                        //設備sheet的第一列
                        var firstRow = sheet.GetRow(sheet.FirstRowNum);

                        //驗證此分頁是否有必要欄位[device_number,device_system_category_layer3,device_disaster]
                        if (firstRow != null)
                        {
                            // Header text is lowercased, so "Tags Name" matches too. It is not
                            // trimmed, so extra spaces prevent a match, and a later duplicate
                            // header overwrites an earlier index.
                            for (int j = 0; j < firstRow.LastCellNum; j++)
                            {
                                var cell = firstRow.GetCell(j);
                                if (cell != null)
                                {
                                    string cellStr = cell.ToString().ToLower();
                                    if (!string.IsNullOrEmpty(cellStr) && cellStr == "tags name")
                                    {
                                        device_number_index = j;
                                    }
                                    if (!string.IsNullOrEmpty(cellStr) && cellStr == "系統類別")
                                    {
                                        device_system_category_layer3_index = j;
                                    }

                                    if (!string.IsNullOrEmpty(cellStr) && cellStr == "系統程式軟體")
                                    {
                                        // The disaster column is found in the sheet's row index 1,
                                        // the second header row, under a first-row cell labelled
                                        // 系統程式軟體; GetRow(1) is absolute and ignores FirstRowNum.
                                        var firstSecondRow = sheet.GetRow(1);
                                        for (int k = 0; firstSecondRow != null && k < firstSecondRow.LastCellNum; k++)
                                        {
                                            var firstSecondRowCell = firstSecondRow.GetCell(k);
                                            // Blank cells in the second row yield null here and
                                            // are skipped by the IsNullOrEmpty test.
                                            string firstSecondRowCellStr = firstSecondRowCell?.ToString().ToLower();
                                            if (!string.IsNullOrEmpty(firstSecondRowCellStr) && firstSecondRowCellStr == "緊急應變程序")
                                            {
                                                device_disaster_index = k;
                                            }
                                        }
                                    }


                                    // The early exit needs all three indexes above zero, so a
                                    // match in column 0 does not stop the scan, though the check
                                    // below still counts it as found.
                                    if ((device_number_index > 0 && device_system_category_layer3_index > 0 && device_disaster_index > 0))
                                    {
                                        break;
                                    }
                                }

                            }
                        }

                        // A sheet missing any required column produces one row holding only an
                        // error message. That row later makes the whole import return 9997.
                        if (device_number_index < 0 || device_system_category_layer3_index < 0 || device_disaster_index < 0)
                        {
                            List<string> errors = new List<string>();
                            // The message names the file and sheet, then lists the missing headers
                            // joined with 、.
                            string errorMsg = "查無[" + workbook.Key + "]在[" + sheets.GetSheetName(i) + "]分頁的";
                            if (device_number_index < 0)
                            {
                                errors.Add("[tags name]");
                            }
                            if (device_system_category_layer3_index < 0)
                            {
                                errors.Add("[系統類別]");
                            }
                            if (device_disaster_index < 0)
                            {
                                errors.Add("[緊急應變程序]");
                            }
                            var obj1 = new Dictionary<string, object>()
                            {
                                { "@device_number", null },
                                { "@device_system_category_layer3",null},
                                { "@device_disaster",null},
                                { "@device_result", errorMsg + string.Join("、",errors) },
                            };
                            deviceImports.Add(obj1);
                        }
                        else
                        {
                            // Data starts two rows below the first row, skipping both header rows.
                            // Missing rows, missing tag cells and blank tag names are skipped
                            // without any error.
                            for (int j = sheet.FirstRowNum + 2; j <= sheet.LastRowNum; j++)
                            {
                                List<string> errors = new List<string>();
                                var row = sheet.GetRow(j);
                                if (row != null)
                                {
                                    var obj1 = new Dictionary<string, object>();
                                    var DeviceTagsNameCell = row.GetCell(device_number_index);
                                    if (DeviceTagsNameCell != null)
                                    {
                                        string DeviceTagsName = DeviceTagsNameCell.ToString().Trim();
                                        string system_category = string.Empty;
                                        string disaster = string.Empty;
                                        if (!string.IsNullOrEmpty(DeviceTagsName))
                                        {
                                            #region  device tags_name
                                            // A valid tag has exactly five underscore-separated
                                            // parts, later stored as building, system, floor, name
                                            // and serial tags. For example "AA_BB_CC_DD_01~03"
                                            // passes and expands to three devices.
                                            var names = DeviceTagsName.Split('_');
                                            //棟別確認
                                            if (string.IsNullOrEmpty(temp_building))
                                            {
                                                // The first device of the whole upload sets the
                                                // building; it is never reset, even across
                                                // workbooks.
                                                temp_building = names[0];
                                            }
                                            else if (temp_building != names[0])
                                            {//資料棟別錯誤
                                                errors.Add("資料棟別錯誤");
                                            }

                                            //長度確認
                                            if (names.Length != 5)
                                            {
                                                // Any other part count is flagged here, but the row
                                                // is still fully checked so that every error is
                                                // reported together.
                                                errors.Add("資料格式錯誤");
                                            }
                                            // A full-width tilde is rejected, so only the ASCII
                                            // '~' can mark a serial range.
                                            if (names[names.Length - 1].Contains("～"))
                                            {
                                                errors.Add("設備流水號格式錯誤");
                                            }
                                            // More than one '~', as in "01~03~05", splits into
                                            // three parts and is flagged; a valid range therefore
                                            // has exactly two ends.
                                            if (names[names.Length - 1].Split('~').Length > 2)
                                            {
                                                errors.Add("設備流水號格式錯誤");
                                            }
                                            #endregion
                                            #region device_system_category_layer3 and device_disaster
                                            // An empty cell and a missing cell get the same
                                            // message; a non-empty value must equal a system_value
                                            // of a category entry.
                                            var system_categoryCell = row.GetCell(device_system_category_layer3_index);
                                            if (system_categoryCell == null)
                                            {//"該設備的[device_system_category_layer3]未填值";
                                                errors.Add("該設備的[系統類別]未填值");
                                            }
                                            else
                                            {
                                                system_category = system_categoryCell.ToString().Trim();
                                                if (!string.IsNullOrEmpty(system_category))
                                                {
                                                    //系統類別不存在
                                                    bool exist_system_category = system_categories_layer3.Exists(x => x.system_value == system_category);
                                                    if (!exist_system_category)
                                                    {
                                                        errors.Add("該設備的[系統類別]不存在");
                                                    }
                                                }
                                                else
                                                {//"該設備的[device_system_category_layer3]未填值";
                                                    errors.Add("該設備的[系統類別]未填值");
                                                }
                                            }


                                            // The disaster value is validated the same way, except
                                            // for the case below.
                                            var disaster_nameCell = row.GetCell(device_disaster_index);

                                            if (disaster_nameCell == null)
                                            {//"該設備的[device_disaster]未填值";
                                                errors.Add("該設備的[緊急應變程序]未填值");
                                            }
                                            else
                                            {
                                                disaster = disaster_nameCell.ToString().Trim();
                                                if (!string.IsNullOrEmpty(disaster))
                                                {
                                                    // "0" is accepted without a lookup; it matches the
                                                    // column default created in the staging table.
                                                    if (disaster != "0")
                                                    {
                                                        //緊急應變程序不存在
                                                        bool exist_disaster = disasters.Exists(x => x.system_value == disaster);
                                                        if (!exist_disaster)
                                                        {
                                                            errors.Add("該設備的[緊急應變程序]不存在");
                                                        }
                                                    }

                                                }
                                                else
                                                {//"該設備的[device_disaster]未填值";
                                                    errors.Add("該設備的[緊急應變程序]未填值");
                                                }
                                            }
                                            #endregion

                                            // Both branches store the same three values; only
                                            // device_result differs. A null result marks a valid
                                            // row, and the error check after the insert depends on
                                            // that.
                                            if (errors.Count > 0)
                                            {
                                                //此設備有問題，不應直接新增資料
                                                obj1.Add("@device_number", DeviceTagsName);
                                                obj1.Add("@device_system_category_layer3", system_category);
                                                obj1.Add("@device_disaster", disaster);
                                                // Errors are joined with ", " so one row shows every
                                                // problem found for that device.
                                                obj1.Add("@device_result", string.Join(", ", errors));
                                            }
                                            else
                                            {//可以新增
                                                obj1.Add("@device_number", DeviceTagsName);
                                                obj1.Add("@device_system_category_layer3", system_category);
                                                obj1.Add("@device_disaster", disaster);
                                                obj1.Add("@device_result", null);
                                            }
                                            deviceImports.Add(obj1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //清除重複
                deviceImports = deviceImports.Distinct().ToList();

                #region 建立device_import_temp table
                // The staging table is dropped and recreated on every import, so RawDataList shows
                // only the latest upload. created_at is not supplied by the rows and takes
                // getdate() from its default.
                string sqlTemp = @"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[device_import_temp]') AND type in (N'U'))
                            BEGIN
                                DROP TABLE [dbo].[device_import_temp];
                            END
                            CREATE TABLE [dbo].[device_import_temp](
	                            [id] [int] IDENTITY(1,1) NOT NULL,
	                            [device_number] [nvarchar](255) NULL,
	                            [device_system_category_layer3] [varchar](50) NULL,
	                            [device_disaster] [varchar](50) NULL,
	                            [device_result] [nvarchar](255) NULL,
	                            [created_at] [datetime] NULL,
                             CONSTRAINT [PK_device_import_temp] PRIMARY KEY CLUSTERED 
                            (
	                            [id] ASC
                            ))
                            ALTER TABLE [dbo].[device_import_temp] ADD  CONSTRAINT [DF_device_import_temp_device_disaster]  DEFAULT ((0)) FOR [device_disaster]
                            ALTER TABLE [dbo].[device_import_temp] ADD  CONSTRAINT [DF_device_import_temp_created_at]  DEFAULT (getdate()) FOR [created_at]
                            ";
                #endregion
                
                // The table must exist again before the bulk insert on the next line.
                await backendRepository.ExecuteSql(sqlTemp, null);
                // Failing rows are stored too, so the page can list them from RawDataList.
                await backendRepository.AddMutiByCustomTable(deviceImports, "device_import_temp");

                // Flattens every row's pairs and keeps the non-null device_result entries; a
                // single one stops the import here and leaves device_import_ckeck_temp unchanged.
                var hasError = deviceImports.SelectMany(x => x).Where(x => x.Key == "@device_result" && x.Value != null).ToList();
                if (hasError.Count > 0)
                {
                    obj.Code = "9997";
                    obj.Msg = "資料內容有誤，請重新匯入。";
                    return obj;
                }

                // Rows for device_import_ckeck_temp, one per single device, with ranges expanded.
                List<Dictionary<string, object>> deviceImportChecks = new List<Dictionary<string, object>>();
                foreach (var deviceItem in deviceImports)
                {
                    object value = null;
                    object system_category = null;
                    object disaster = null;
                    deviceItem.TryGetValue("@device_number", out value);
                    deviceItem.TryGetValue("@device_system_category_layer3", out system_category);
                    deviceItem.TryGetValue("@device_disaster", out disaster);

                    // Every row reaching here has a non-null device_number with exactly five
                    // parts, because any row that failed those checks caused the 9997 return
                    // above.
                    var values = value.ToString().Split('_');
                    //流水號區間
                    var serial_values = values[values.Length - 1].Contains('~') ? values[values.Length - 1].Split('~') : null;

                    if (serial_values != null && serial_values.Length>0)
                    {
                        // Non-numeric ends make Convert.ToInt32 throw, which ends in the 9999
                        // branch after the staging table was already rebuilt. If the first end is
                        // larger than the second, the loop adds no device.
                        var serial_min = Convert.ToInt32(serial_values[0].Trim());
                        var serial_max = Convert.ToInt32(serial_values[1].Trim());
                        for (int v = serial_min; v <= serial_max; v++)
                        {
                            Dictionary<string, object> deviceImportCheck = new Dictionary<string, object>();

                            // Joins the first four parts, for example "AA_BB_CC_DD", and the
                            // generated serial is appended below.
                            string device_str = String.Join('_', values, 0, 4);

                            deviceImportCheck.Add("@device_building_tag", values[0]);
                            deviceImportCheck.Add("@device_system_tag", values[1]);
                            deviceImportCheck.Add("@device_floor_tag", values[2]);
                            deviceImportCheck.Add("@device_name_tag", values[3]);
                            string serial = string.Empty;
                            // Serials below 10 are padded to two digits: "1~3" yields "01", "02"
                            // and "03", while 10 and higher are used as they are.
                            if (v < 10)
                            {
                                serial = v.ToString().PadLeft(2,'0');
                            }
                            else
                            {
                                serial = v.ToString();
                            }
                            deviceImportCheck.Add("@device_serial_tag", serial);
                            // The stored number is rebuilt from the padded serial, so
                            // "AA_BB_CC_DD_1~2" becomes "AA_BB_CC_DD_01" and "AA_BB_CC_DD_02".
                            deviceImportCheck.Add("@device_number", device_str + "_" + serial);
                            deviceImportCheck.Add("@device_system_category_layer3", system_category.ToString());
                            deviceImportCheck.Add("@device_disaster", disaster.ToString());
                            // New rows start as not yet replaced; DeviceCheckReplace sets this to
                            // 1.
                            deviceImportCheck.Add("@is_correct", 0);
                            deviceImportChecks.Add( deviceImportCheck);
                        }
                    }
                    else
                    {
                        // A single device keeps its tag exactly as written, and its fifth part
                        // becomes the serial tag.
                        Dictionary<string, object> deviceImportCheck = new Dictionary<string, object>();

                        deviceImportCheck.Add("@device_building_tag", values[0]);
                        deviceImportCheck.Add("@device_system_tag", values[1]);
                        deviceImportCheck.Add("@device_floor_tag", values[2]);
                        deviceImportCheck.Add("@device_name_tag", values[3]);
                        deviceImportCheck.Add("@device_serial_tag", values[4]);
                        deviceImportCheck.Add("@device_number", value);
                        deviceImportCheck.Add("@device_system_category_layer3", system_category.ToString());
                        deviceImportCheck.Add("@device_disaster", disaster.ToString());
                        deviceImportCheck.Add("@is_correct", 0);
                        deviceImportChecks.Add(deviceImportCheck);
                    }
                }

                #region 比對需先還原所有 device_import_ckeck_temp 有過的棟別 is_correct = 0
                // Quotes are doubled because the building is concatenated into SQL text. If the
                // upload had no device rows, temp_building is still empty and the condition
                // matches an empty building tag.
                string forCheckWhere = $"device_building_tag = '{temp_building.Replace("'", "''")}'";
                // Runs before the insert below and is limited to the imported building, so rows of
                // other buildings in device_import_ckeck_temp are not matched by this condition.
                await backendRepository.PurgeOneByGuidWithCustomDBNameAndTable("device_import_ckeck_temp", forCheckWhere);
                #endregion

                // Only reached when every row passed validation.
                await backendRepository.AddMutiByCustomTable(deviceImportChecks, "device_import_ckeck_temp");
                obj.Code = "0000";
                obj.Msg = "匯入成功";
            }
            catch (Exception exception)
            {
                obj.Code = "9999";
                obj.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + exception.Message);
            }
            return obj;
        }

        /// <summary>
        /// Builds a three-level tree of building, system tag and third-layer categories from the
        /// distinct combinations in device_import_ckeck_temp. LINQ GroupBy keeps the order in which
        /// keys first appear, but the SQL has no ORDER BY, so that order is whatever the database
        /// returns.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<List<DeviceCheckFilter>>> GetRawDataCheckFilter()
        {
            ApiResult<List<DeviceCheckFilter>> obj = new ApiResult<List<DeviceCheckFilter>>();
            try
            {
                string sql = @"
                                SELECT 
	                                ct.device_building_tag,
	                                ct.device_system_tag,
	                                ct.device_system_category_layer3
	                                FROM device_import_ckeck_temp ct
                                GROUP BY ct.device_building_tag, ct.device_system_tag, ct.device_system_category_layer3
                                ";
                var rawDatas = await backendRepository.GetAllAsync<DeviceCheckFilterRawData>(sql, null);

                var deviceCheckFilters = new List<DeviceCheckFilter>();
                var building_tags = rawDatas.GroupBy(x => x.Device_building_tag).ToList();
                foreach (var building_tag in building_tags)
                {
                    DeviceCheckFilter deviceCheckFilter = new DeviceCheckFilter();
                    deviceCheckFilter.Building_tag = building_tag.Key;
                    /*棟別數量*/
                    var sql_temp= "SELECT COUNT(*) FROM device_import_ckeck_temp WHERE device_building_tag = @Device_building_tag";
                    // One extra COUNT query runs per building; it counts every check row of that
                    // building, not just the distinct groups.
                    deviceCheckFilter.Building_amount = await backendRepository.GetOneAsync<int>(sql_temp,new
                    {
                        Device_building_tag = building_tag.Key
                    });
                    //棟別標籤
                    deviceCheckFilter.System_tags = new List<DeviceCheckSystemTag>();
                    // System tags are grouped within the current building only.
                    var system_tags = building_tag.GroupBy(x => x.Device_system_tag).ToList();
                    foreach (var system_tag in system_tags)
                    {
                        DeviceCheckSystemTag deviceCheckSystemTag = new DeviceCheckSystemTag();
                        deviceCheckSystemTag.System_tag = system_tag.Key;

                        //系統(子節點)
                        deviceCheckSystemTag.System_categories = new List<string>();
                        // Only the category keys are kept, so each category appears once under its
                        // system tag.
                        var system_categories = system_tag.GroupBy(x => x.Device_system_category_layer3).ToList();
                        foreach (var system_category in system_categories)
                        {
                            deviceCheckSystemTag.System_categories.Add(system_category.Key);
                        }
                        deviceCheckFilter.System_tags.Add(deviceCheckSystemTag);
                    }
                    deviceCheckFilters.Add(deviceCheckFilter);
                }
                obj.Code = "0000";
                obj.Data = deviceCheckFilters;
            }
            catch (Exception exception)
            {
                obj.Code = "9999";
                obj.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + exception.Message);
            }
            return obj;
        }
        /// <summary>
        /// Full-joins the import rows (ct) with the device table (d) on device_number for one
        /// building. With Abnormal set to "all" the optional system and category filters apply and
        /// every row is returned. Any other Abnormal value ignores those filters and keeps only
        /// devices that have no import row. DeviceCheckAmount is always that abnormal count for the
        /// whole building.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<DeviceCheck>> DeviceCheckTableList(PostDeviceCheckFilter post)
        {
            ApiResult<DeviceCheck> obj = new ApiResult<DeviceCheck>();
            try
            {
                string join_where = "";
                // {0} is later replaced by the alias ct or d, so the same condition filters both
                // sides of the join.
                string where = " WHERE {0}.device_building_tag = @Device_building_tag";
                // The value "all" for System_tag or System_category means that filter is not
                // applied.
                if (post.Abnormal=="all")
                {
                    if (post.System_tag != "all")
                    {
                        where += " AND {0}.device_system_tag = @Device_system_tag";
                    }
                    if (post.System_category != "all")
                    {
                        where += " AND {0}.device_system_category_layer3 = @Device_system_category_layer3";
                    }
                }
                else
                {
                    // Keeps rows where a device exists but no import row has the same number,
                    // meaning the device is missing from the import.
                    join_where += @"WHERE ct.device_number IS NULL AND d.device_number IS NOT NULL
                                   -- OR ct.device_system_category_layer3 != d.device_system_category_layer3
                                   -- OR ct.disaster_system_value != d.device_disaster";
                }

                // {0} and {1} filter the import side and the device side, and {2} filters the
                // joined result. Each compare_* column is 0 when the values are equal and 1
                // otherwise, including when either side is NULL, because a comparison with NULL is
                // not true. Disaster values and keys of a device are aggregated into
                // comma-separated strings.
                string sql_temp = @"
                                SELECT 
	                                ct.device_number AS check_temp_device_number,
	                                ct.device_system_category_layer3 AS check_temp_device_system_category_layer3,
	                                ct.system_category_system_key AS check_temp_device_system_category_layer3_key,
	                                ct.disaster_system_value AS check_temp_disaster,
	                                ct.disaster_system_key AS check_temp_disaster_key,
	                                d.device_number,
	                                d.device_system_category_layer3 AS device_system_category_layer3,
	                                d.system_key AS device_system_category_layer3_key,
	                                d.device_disaster,
	                                d.device_disaster_type_text,
	                                d.device_coordinate,
                                    CASE 
		                                WHEN ct.device_number = d.device_number 
		                                THEN 0
		                                ELSE 1
	                                END AS compare_device_number,
	                                CASE 
		                                WHEN ct.device_system_category_layer3 = d.device_system_category_layer3 
		                                THEN 0
		                                ELSE 1
	                                END AS compare_system_category_layer3,
	                                CASE 
		                                WHEN ct.disaster_system_value = d.device_disaster 
		                                THEN 0
		                                ELSE 1
	                                END AS compare_device_disaster
	                            FROM (
	                                SELECT 
		                                ct.* ,
		                                v.system_type AS system_category_system_type,
		                                v.system_key AS system_category_system_key,
		                                v.system_value AS system_category_system_value,
		                                v2.system_type AS disaster_system_type,
		                                v2.system_key AS disaster_system_key,
		                                v2.system_value AS disaster_system_value
		                                FROM device_import_ckeck_temp ct
		                                LEFT JOIN variable v ON v.system_type = 'device_system_category_layer3' AND ct.device_system_category_layer3 = v.system_value
		                                LEFT JOIN variable v2 ON v2.system_type = 'disaster' AND v2.system_value = ct.device_disaster
		                                {0}
                                ) ct
                                FULL JOIN (
	                                SELECT 
		                                d.* ,
		                                v.system_type,
		                                v.system_key,
		                                v.system_value,
		                                (SELECT
                                            STRING_AGG( ISNULL(system_value, ' '), ',')
                                            FROM device_disaster dd 
                                            JOIN variable v ON v.deleted = 0 AND v.system_type = 'disaster' AND v.system_value = dd.device_system_value
                                            WHERE dd.device_guid = d.device_guid
                                        ) AS device_disaster,
		                                (SELECT
                                            STRING_AGG( ISNULL(system_key, ' '), ',')
                                            FROM device_disaster dd 
                                            JOIN variable v ON v.deleted = 0 AND v.system_type = 'disaster' AND v.system_value = dd.device_system_value
                                            WHERE dd.device_guid = d.device_guid
                                        ) AS device_disaster_type_text
	                                FROM device d 
	                                LEFT JOIN variable v ON v.system_type = 'device_system_category_layer3' AND d.device_system_category_layer3 = v.system_value
	                                {1}
                                    AND d.deleted = 0
	
                                )d ON ct.device_number = d.device_number
                                {2}
                                ORDER BY d.device_number　DESC
                                ";
                // For example, tempWhere becomes " WHERE ct.device_building_tag =
                // @Device_building_tag", with the optional AND clauses appended in "all" mode.
                string tempWhere = string.Format(where, "ct");
                string dWhere = string.Format(where, "d");
                // The template has no braces other than its three placeholders, so string.Format
                // leaves the rest of the SQL unchanged.
                string sql = string.Format(sql_temp, tempWhere, dWhere, join_where);
                // The same object is passed to both queries; it also carries the filter values
                // when the WHERE text does not use them.
                var param = new
                {
                    Device_building_tag = post.Building_tag,
                    Device_system_tag = post.System_tag,
                    Device_system_category_layer3 = post.System_category
                };
                var deviceCheckTableList = await backendRepository.GetAllAsync<DeviceCheckTable>(sql, param);

                //找有幾個棟別的異常數量
                where = " WHERE {0}.device_building_tag = @Device_building_tag";
                join_where = @"WHERE  ct.device_number IS NULL AND d.device_number IS NOT NULL
                                   -- OR ct.device_system_category_layer3 != d.device_system_category_layer3
                                   -- OR ct.disaster_system_value != d.device_disaster";
                // " AND d.deleted = 0" is appended here while the template appends the same
                // condition again, so the deleted filter appears twice in this query.
                string sql_build = string.Format(sql_temp, string.Format(where, "ct"), string.Format(where, "d") + " AND d.deleted = 0", join_where);
                var rsBuild = await backendRepository.GetAllAsync<DeviceCheckTable>(sql_build, param);
                // The number of returned rows is the number of the building's devices that have no
                // matching import row.
                var buildCount = rsBuild.Count();

                var data = new DeviceCheck();
                data.DeviceCheckAmount = buildCount;
                data.DeviceCheckTableList = deviceCheckTableList;

                obj.Code = "0000";
                obj.Data = data;
            }
            catch (Exception exception)
            {
                obj.Code = "9999";
                obj.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + exception.Message);
            }
            return obj;
        }

        /// <summary>
        /// 轉換系統版資料
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> DeviceCheckReplace(PostDeviceCheckFilter post)
        {
            // Marks all check rows of the building as replaced first, then loads those whose
            // number matches a non-deleted device of that building, together with its device_guid.
            // Each one is passed to ReplaceOneDeviceInfo. Because the flag is set first, an
            // exception in the loop leaves rows marked 1 even for devices that were not yet
            // updated.
            ApiResult<string> obj = new ApiResult<string>();
            try
            {
                //is corrects (0: 未替換 、1: 已替換)
                string sql = "UPDATE device_import_ckeck_temp SET is_correct = 1 WHERE device_building_tag = @Device_building_tag";
                var param = new
                {
                    Device_building_tag = post.Building_tag
                };
                await backendRepository.ExecuteSql(sql, param);

                //棟別相關
                string sql_get_device_import = @"
                                SELECT
                                    ct.*,
                                    d.device_guid
                                FROM (
                                    SELECT 
                                        * 
                                    FROM device_import_ckeck_temp ct
                                    WHERE ct.device_number IN (
                                                SELECT d.device_number
                                                FROM device d
                                                WHERE d.deleted = 0
                                                AND d.device_building_tag = @Device_building_tag
                                    )
                                ) ct
                                LEFT JOIN device d ON d.deleted = 0 AND ct.device_number = d.device_number";
                // Import rows with no device of that building are not returned, so they change
                // nothing.
                var device_import_ckeck_temps = await backendRepository.GetAllAsync<Device_import_ckeck_temp_replace>(sql_get_device_import, param);

                foreach (var item in device_import_ckeck_temps)
                {

                    // The only device column passed for update is the imported third-layer
                    // category.
                    Dictionary<string, object> update_device = new Dictionary<string, object>(
                       new KeyValuePair<string, object>[]
                        {
                            new KeyValuePair<string, object>("@device_system_category_layer3",item.Device_system_category_layer3)
                        });
                    // A single disaster entry is built per device, since each import row holds one
                    // disaster value.
                    List<Dictionary<string, object>> add_device_disaster = new List<Dictionary<string, object>>(
                        new Dictionary<string, object>[]
                        {
                            new Dictionary<string, object>(    
                            new KeyValuePair<string, object>[]
                                {
                                    new KeyValuePair<string,object>("@device_guid", item.Device_guid),
                                    new KeyValuePair<string,object>("@device_system_value", item.Device_disaster),

                                }
                            )   
                        }
                    );
                    // Devices are processed one at a time, in the order the query returns them.
                    await deviceImportRepository.ReplaceOneDeviceInfo(item.Device_guid, update_device, add_device_disaster);
                }

                obj.Code = "0000";
                obj.Msg = "取代成功";

            }
            catch (Exception exception)
            {
                obj.Code = "9999";
                obj.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + exception.Message);
            }
            return obj;
        }

        /// <summary>
        /// A null body returns 0001. An empty list returns success without touching any table.
        /// Otherwise device_node is emptied for all devices before being rebuilt. Numbers
        /// containing "_LT_L1" become node rows of their device, and all other numbers update the
        /// device's own coordinate and forge id.
        /// </summary>
        [HttpPost]
        public async Task<ApiResult<string>> ImportDevForCor([FromBody] List<ImportDevForCoo> post)
        {
            ApiResult<string> obj = new ApiResult<string>();
            // Declared outside the loop so that node priority can continue across consecutive
            // items of the same device.
            string device_guid_record = "";
            try
            {
                if (post != null)
                {
                    if (post.Count > 0)
                    {
                        // Truncation happens before any item is processed, so an exception partway
                        // through leaves device_node holding only the nodes written so far.
                        await backendRepository.TruncateTable("device_node");
                        int node_priority = 1;
                        foreach (var item in post)
                        {
                            //尋找 dbid device node
                            if (item.device_number.IndexOf("_LT_L1") > -1)
                            {
                                string device_where = " deleted = 0 and device_number = @device_number";
                                // Items whose number matches no non-deleted device are skipped
                                // without an error.
                                var device_guid =await backendRepository.GetOneColAsync("device", device_where, "device_guid", new { device_number = item.device_number });
                                if (device_guid == null)
                                {
                                    continue;
                                }
                                // The priority restarts at 1 whenever the device changes from the
                                // previous node item: devices D1, D1, D2, D1 get 1, 2, 1, 1.
                                if (device_guid.ToString() != device_guid_record)
                                {
                                    device_guid_record = device_guid.ToString();
                                    node_priority = 1;
                                }
                                Dictionary<string, object> objsave = new Dictionary<string, object>();
                                // A new guid is generated for every node, so re-running the import
                                // creates fresh node ids.
                                objsave.Add("@device_node_guid", Guid.NewGuid());
                                objsave.Add("@deleted", 0);
                                objsave.Add("@device_guid", device_guid);
                                objsave.Add("@device_node_coordinate_3d", item.device_coordinate_3d);
                                objsave.Add("@forge_dbid", item.forge_dbid);
                                objsave.Add("@priority", node_priority);
                                // The creator comes from the logged-in user information available
                                // to the controller.
                                objsave.Add("@created_by", myUserInfo.Userinfo_guid);
                                // DateTime.Now uses the server's local time.
                                objsave.Add("@created_at", DateTime.Now);
                                node_priority += 1;
                                await backendRepository.AddOneByCustomTableReturnId(objsave, "device_node");
                            }
                            else
                            {
                                Dictionary<string, object> objsave = new Dictionary<string, object>();
                                objsave.Add("@device_coordinate_3d", item.device_coordinate_3d);
                                objsave.Add("@forge_dbid", item.forge_dbid);
                                // The number is concatenated into the condition with quotes
                                // doubled. No matching row means no update and no error.
                                await backendRepository.UpdateOneByCustomTable(objsave, "device", " device_number = '" + item.device_number.Replace("'", "''") + "'");
                            }
                        }
                    }

                    // Reached for any non-null body, including an empty list.
                    obj.Code = "0000";
                    obj.Msg = "編輯成功";
                } else {
                    obj.Code = "0001";
                    obj.Msg = "無資料輸入";
                }
            }
            catch (Exception exception)
            {
                obj.Code = "9999";
                obj.Msg = "系統內部錯誤，請聯絡管理者。";
                Logger.LogError("【" + controllerName + "/" + actionName + "】" + exception.Message);
            }
            return obj;
        }

    }
}
