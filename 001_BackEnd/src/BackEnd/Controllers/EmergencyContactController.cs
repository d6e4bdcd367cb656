/*
 * Serves the emergency contact list for a chosen set of groups as JSON, as a PDF download and as
 * an Excel download. All three actions run the same query: undeleted emergency_member rows whose
 * grouping is in the given id list, left-joined to the variable table once by grouping id for the
 * group name and once by department value, among undeleted department entries, for the department
 * name. The JSON action reports failure in its ApiResult; the two exports take a JSON string
 * holding the disaster name and group id list, rethrow after logging, and name the file after the
 * disaster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Backend.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Repository.BackendRepository.Interface;
using static Backend.Models.EmergencyContactTable;
using static Backend.Models.Emergency_member;

namespace Backend.Controllers
{
    public class EmergencyContactController : MybaseController<EmergencyContactController>
    {
        private readonly IBackendRepository backendRepository;
        /// <summary>
        /// Read only by ExportPDF, for the PdfFontPath setting that points at the font file.
        /// </summary>
        private readonly IConfiguration configuration;

        public EmergencyContactController(IBackendRepository backendRepository, IConfiguration configuration)
        {
            this.backendRepository = backendRepository;
            this.configuration = configuration;
        }

        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Returns the contacts of the posted group ids for the on-page table, reporting failure
        /// through the ApiResult rather than as an error response.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> EmergencyContactTable(List<int> selectgroupidlist)
        {
            var data = new List<EmergencyContactTable>();
            var apiResult = new ApiResult<List<EmergencyContactTable>>();
            try
            {
                // The two aliases come first and are followed by every column of all three joined
                // tables; because the joins are left joins, a member whose grouping or department
                // has no matching variable row is still listed, with groupingName or
                // departmentName null. Example: posting groups 3 and 7 gives every undeleted
                // member of either group.
                data = await backendRepository.GetAllAsync<EmergencyContactTable>(
                                  $@"
                    select  v.system_key groupingName,va.system_key departmentName,* from emergency_member em left join variable v on em.grouping = v.id
                    left join (select * from variable vs where vs.system_type = 'department' and vs.deleted = 0) va on va.system_value = em.department
                    where em.grouping in @groupinglist and em.deleted = 0"      //@編組清單
                    ,new { groupinglist = selectgroupidlist }                                                                                                   //撈入List
                );
                // "0000" is the success code; on failure the catch sets "9999" and Data stays
                // unset.
                apiResult.Code = "0000";
                apiResult.Data = data;

            }
            catch (Exception e)
            {
                //錯誤處理
                apiResult.Code = "9999";
                apiResult.Msg = "系統內部錯誤，請聯絡管理者。";
                // The first entry records only which action failed, the second adds the exception
                // message.
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);

            }
            // The ApiResult is wrapped under a top-level data property rather than returned
            // directly.
            var result = Json(new { data = apiResult });

            return result;
        }

        /// <summary>
        /// Builds the contact list as a one-table PDF in memory and returns it as a download. post
        /// is deserialized before the try block, so malformed JSON fails here without the log
        /// entries below.
        /// </summary>
        public FileResult ExportPDF(string post)
        {
            export myData = JsonConvert.DeserializeObject<export>(post);
            var memoStream = new System.IO.MemoryStream();
            try
            {
                // The query task is not awaited here; reading data.Result in the loop below blocks
                // until it finishes, and a query failure surfaces there, wrapped in an
                // AggregateException, inside this try.
                var data = backendRepository.GetAllAsync<EmergencyContactTable>(
                                 $@"
                    select  v.system_key groupingName,va.system_key departmentName,* from emergency_member em left join variable v on em.grouping = v.id
                    left join (select * from variable vs where vs.system_type = 'department' and vs.deleted = 0) va on va.system_value = em.department
                    where em.grouping in @groupinglist and em.deleted = 0"      //@編組清單
                    , new { groupinglist = myData.groupidlist }                                                                                                   //撈入List
                );


                using (Document document = new Document())
                using (PdfWriter writer = PdfWriter.GetInstance(document, memoStream))
                {
                    // Without this, closing the document would also close memoStream, which still
                    // has to be rewound and returned after the using blocks.
                    writer.CloseStream = false;

                    //中文化字體
                    string fontPath = configuration.GetValue("PdfFontPath", @"C:\Windows\Fonts\kaiu.ttf");
                    // IDENTITY_H with an embedded font is needed for the Chinese labels and names
                    // to render. The font comes from the PdfFontPath setting (a .ttc needs ",0").
                    BaseFont bfChinese = BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
                    // One 14-point font is used for every cell, title, headers and data alike.
                    iTextSharp.text.Font ChFont = new iTextSharp.text.Font(bfChinese, 14);

                    //開啟pdf檔 
                    document.Open();

                    //创建table列名
                    PdfPTable table = new PdfPTable(new float[] { 1F, 1F, 1F, 1F, 1F, 1F });

                    // With the width locked at 480 points and six equal relative widths, each
                    // column is 80 points wide.
                    table.TotalWidth = 480; //table总宽度
                    table.LockedWidth = true; //是否鎖定宽度                            
                    //加入table內容
                    PdfPCell title = new PdfPCell(new Phrase($"{myData.disaster}-聯絡清單", ChFont));
                    // Spanning all six columns makes the title fill the first row alone; the table
                    // then fills cells left to right, six per row, so the next six calls form the
                    // header row.
                    title.Colspan = 6;
                    table.AddCell(title);
                    table.AddCell(new Phrase("組別", ChFont));
                    table.AddCell(new Phrase("姓名", ChFont));
                    table.AddCell(new Phrase("部門", ChFont));
                    table.AddCell(new Phrase("電話", ChFont));
                    table.AddCell(new Phrase("LINE ID", ChFont));
                    table.AddCell(new Phrase("電子信箱", ChFont));
                    //迴圈新增資料列
                    foreach (var item in data.Result)
                    {
                        // Six cells per member keep each member on one row; adding or dropping a
                        // column here means changing the header cells and the width array to
                        // match.
                        table.AddCell(new Phrase(item.groupingName, ChFont));
                        table.AddCell(new Phrase(item.full_name, ChFont));
                        table.AddCell(new Phrase(item.departmentName, ChFont));
                        table.AddCell(new Phrase(item.phone, ChFont));
                        table.AddCell(new Phrase(item.lineid, ChFont));
                        table.AddCell(new Phrase(item.email, ChFont));
                    }



                    document.Add(table);
                    // Closing writes the finished PDF into memoStream before it is read.
                    document.Close();
                }
                var stream = memoStream.ToArray();
                // Rewinding lets File() send the stream from its first byte.
                memoStream.Position = 0;
            }
            catch (Exception e)
            {
                //錯誤處理
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
                // The exception is rethrown, so the client gets an error response instead of a
                // file or an ApiResult.
                throw;
            }

            // Reached only when the PDF was built in full, so memoStream holds the complete,
            // rewound document.
            return File(memoStream, "application/pdf", $"{myData.disaster}-聯絡清單.pdf");
        }
        /// <summary>
        /// Builds the same contact list as an .xlsx workbook with a header row and one row per
        /// member, then returns it as a download.
        /// </summary>
        public FileResult ExportExcel(string post)
        {
            export myData = JsonConvert.DeserializeObject<export>(post);
            var workbook = new XSSFWorkbook();
            // File() reads this stream after workbook.Write, so it has to stay open past that
            // call.
            var memoryStream = new NpoiMemoryStream { AllowClose = false };

            // This 12-point font is shared by the centred data style and the bordered header
            // style.
            var fontn = workbook.CreateFont();
            fontn.FontName = "新細明體";
            fontn.FontHeightInPoints = 12;//设置字体高度

            // Used for every data cell: centred both ways, no borders.
            var cellstylen = workbook.CreateCellStyle();
            cellstylen.SetFont(fontn);
            cellstylen.Alignment = HorizontalAlignment.Center;//水平对齐
            cellstylen.VerticalAlignment = VerticalAlignment.Center;//垂直对齐

            //新建一個字型樣式
            var font = workbook.CreateFont();
            font.FontName = "Times New Roman";
            font.FontHeightInPoints = 12;//设置字体高度

            var fontt = workbook.CreateFont();
            fontt.FontName = "新細明體";
            fontt.FontHeightInPoints = 18;//设置字体高度
            fontt.IsBold = true;
            //新建一個格式樣式
            //将字形样式放入单元格格式
            var cellstylet = workbook.CreateCellStyle();
            cellstylet.SetFont(fontt);
            cellstylet.Alignment = HorizontalAlignment.Center;//水平对齐
            cellstylet.VerticalAlignment = VerticalAlignment.Center;//垂直对齐
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.SetFont(fontn);
            cellStyle.Alignment = HorizontalAlignment.Left;//水平对齐
            cellStyle.VerticalAlignment = VerticalAlignment.Center;//垂直对齐
            //标题的样式
            var cellStyle2 = workbook.CreateCellStyle();
            cellStyle2.SetFont(fontn);
            cellStyle2.Alignment = HorizontalAlignment.Center;//水平对齐
            cellStyle2.VerticalAlignment = VerticalAlignment.Center;//垂直对齐
                                                                    //為cell加入外框
            cellStyle2.BorderTop = BorderStyle.Thin;
            cellStyle2.BorderBottom = BorderStyle.Thin;
            cellStyle2.BorderRight = BorderStyle.Thin;
            cellStyle2.BorderLeft = BorderStyle.Thin;
            //为列单元格添加样式
            var cellStyleList = workbook.CreateCellStyle();
            cellStyleList.SetFont(font);
            cellStyleList.Alignment = HorizontalAlignment.Left;
            cellStyleList.VerticalAlignment = VerticalAlignment.Center;
            //為cell加入外框
            cellStyleList.BorderTop = BorderStyle.Thin;
            cellStyleList.BorderBottom = BorderStyle.Thin;
            cellStyleList.BorderRight = BorderStyle.Thin;
            cellStyleList.BorderLeft = BorderStyle.Thin;
            cellStyleList.WrapText = true;
            try
            {
                // .Result blocks until the query finishes; a query failure surfaces here as an
                // AggregateException and goes to the catch below.
                var id = backendRepository.GetAllAsync<EmergencyContactTable>(
                                $@"
                    select  v.system_key groupingName,va.system_key departmentName,* from emergency_member em left join variable v on em.grouping = v.id
                    left join (select * from variable vs where vs.system_type = 'department' and vs.deleted = 0) va on va.system_value = em.department
                    where em.grouping in @groupinglist and em.deleted = 0"      //@編組清單
                     , new { groupinglist = myData.groupidlist }                                                                                                   //撈入List
               ).Result;

                var sheet = workbook.CreateSheet($"{myData.disaster}-聯絡清單");
                // Row 0 is the header; the loop increments rownum before creating each row, so
                // with three members they land on rows 1 to 3.
                var rownum = 0;
                IRow row = sheet.CreateRow(rownum);
                // Widths are in 1/256ths of a character, so 15 * 256 = 3840 makes each of the six
                // columns 15 characters wide.
                sheet.SetColumnWidth(0, 15 * 256);
                sheet.SetColumnWidth(1, 15 * 256);
                sheet.SetColumnWidth(2, 15 * 256);
                sheet.SetColumnWidth(3, 15 * 256);
                sheet.SetColumnWidth(4, 15 * 256);
                sheet.SetColumnWidth(5, 15 * 256);

                ICell cell = row.CreateCell(0);
                cell.SetCellValue("組別");
                cell.CellStyle = cellStyle2;
                cell = row.CreateCell(1);
                cell.SetCellValue("姓名");
                cell.CellStyle = cellStyle2;
                cell = row.CreateCell(2);
                cell.SetCellValue("部門");
                cell.CellStyle = cellStyle2;
                cell = row.CreateCell(3);
                cell.SetCellValue("電話");
                cell.CellStyle = cellStyle2;
                cell = row.CreateCell(4);
                cell.SetCellValue("LINE ID");
                cell.CellStyle = cellStyle2;
                cell = row.CreateCell(5);
                cell.SetCellValue("電子信箱");
                cell.CellStyle = cellStyle2;

                // id holds the member rows from the query; the cell order here matches the header
                // cells above.
                foreach (var cw in id)
                {
                    rownum++;
                    row = sheet.CreateRow(rownum);

                    cell = row.CreateCell(0);
                    cell.SetCellValue(cw.groupingName);
                    cell.CellStyle = cellstylen;
                    cell = row.CreateCell(1);
                    cell.SetCellValue(cw.full_name);
                    cell.CellStyle = cellstylen;
                    cell = row.CreateCell(2);
                    cell.SetCellValue(cw.departmentName);
                    cell.CellStyle = cellstylen;
                    cell = row.CreateCell(3);
                    cell.SetCellValue(cw.phone);
                    cell.CellStyle = cellstylen;
                    cell = row.CreateCell(4);
                    cell.SetCellValue(cw.lineid);
                    cell.CellStyle = cellstylen;
                    cell = row.CreateCell(5);
                    cell.SetCellValue(cw.email);
                    cell.CellStyle = cellstylen;
                }

                workbook.Write(memoryStream);

                memoryStream.Flush();
                // Writing leaves the position at the end; seeking back to 0 lets File() send the
                // whole workbook.
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            catch (Exception e)
            {
                Logger.LogError($"【{controllerName}/{actionName}】");
                Logger.LogError($"【{controllerName}/{actionName}】" + e.Message);
                // As in ExportPDF, the client receives an error rather than a file.
                throw;
            }
            // The download name is the sheet name plus .xlsx.
            return File(memoryStream, "application/vnd.ms-excel", $"{myData.disaster}-聯絡清單.xlsx");
        }
    }
}
