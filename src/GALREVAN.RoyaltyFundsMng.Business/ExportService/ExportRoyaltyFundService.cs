/*
 * Builds Excel exports of royalty fund data from templates in the web root's ExcelTemplate folder.
 * Each public export copies its template to a scratch file with a unique name. It then loads every
 * record by paging through the royalty fund service and fills worksheet 0 through a matching Build
 * method. The workbook comes back as a MemoryStream, and the scratch file is deleted in finally.
 * The two statistics sheets add one column per "type-scoring" category, and ColumnName turns the
 * running character counter into a column name. The fetch helpers overwrite paging fields on the
 * caller's query model, so it comes back changed.
 */
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using GALREVAN.BaseService.Entities;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.NewsMng.Business.Helpers;
using GALREVAN.Portal.Common;
using GALREVAN.RoyaltyFundsMng.Business.Constants;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ExportService
{
    public class ExportRoyaltyFundService : IExportRoyaltyFundService
    {
        private readonly IRoyaltyFundService _royaltyFundService;
        private readonly IWebHostEnvironment _environment;
        private readonly IBaseCategoryService _baseCategoryService;

        public ExportRoyaltyFundService(IRoyaltyFundService royaltyFundService
            , IWebHostEnvironment environment
            , IBaseCategoryService baseCategoryService)
        {
            _royaltyFundService = royaltyFundService;
            _environment = environment;
            _baseCategoryService = baseCategoryService;
        }

        /// <summary>
        /// Produces the plain list export: records are fetched before the template is copied, so a
        /// failing fetch leaves no scratch file behind.
        /// </summary>
        public async Task<MemoryStream> ExportRoyaltyFunds(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            string rootPath = _environment.WebRootPath;
            string excelTemplatePath = "ExcelTemplate";
            var templateFile = Path.Combine(rootPath, excelTemplatePath, "ExportRoyaltyFunds.xlsx");
            // The Guid makes the scratch name unique per call, so concurrent exports never open or
            // delete each other's copy.
            var vituralFile = Path.Combine(rootPath, excelTemplatePath, $"Virtual_{Guid.NewGuid()}_ExportRoyaltyFunds.xlsx");


            ExcelFileHandler? handler = null;
            try
            {
                List<RoyaltyFundResponseModel> royaltyFunds = new List<RoyaltyFundResponseModel>();

                royaltyFunds = await GetAllRoyaltyFunds(applicationId, queryModel);
               

                // Copy without overwrite throws if the target exists, which the Guid in the name
                // makes unlikely.
                File.Copy(templateFile, vituralFile);
                handler = new ExcelFileHandler(vituralFile, mode: FileMode.Open);
                handler.DefaultConfigureExcel();

                handler.GetWorksheet(0);


                BuildWorksheetList(handler, royaltyFunds);

                var stream = handler.SaveMemoryStream();

                // The stream is already built; Task.FromResult only wraps it to fit the async
                // signature.
                return await Task.FromResult(stream);
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // one, so its stack trace is still reachable.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before the delete so the workbook is released first;
                // File.Delete does not throw when the file was never created.
                handler?.Dispose();
                File.Delete(vituralFile);
            }
        }

        /// <summary>
        /// Same flow as ExportRoyaltyFunds, but it loads the detailed statistics records and fills
        /// the sheet through BuildWorksheetStatistics.
        /// </summary>
        public async Task<MemoryStream> ExportRoyaltyFundStatistics(Guid applicationId, RoyaltyFundQueryModel royaltyFundQueryModel)
        {
            string rootPath = _environment.WebRootPath;
            string excelTemplatePath = "ExcelTemplate";
            var templateFile = Path.Combine(rootPath, excelTemplatePath, "ExportRoyaltyFundsStatistics.xlsx");
            var vituralFile = Path.Combine(rootPath, excelTemplatePath, $"Virtual_{Guid.NewGuid()}_ExportRoyaltyFundsStatistics.xlsx");

            if (Directory.Exists(vituralFile))
            {
                Directory.Delete(vituralFile, true);
            }
            ExcelFileHandler? handler = null;
            try
            {
                List<RoyaltyFundDetailStaticResponeModel> royaltyFunds = new List<RoyaltyFundDetailStaticResponeModel>();

                royaltyFunds = await GetAllRoyaltyFundsStatistics(applicationId, royaltyFundQueryModel);
                
                // Unlike the list export, this copy overwrites an existing target and the handler
                // opens with OpenOrCreate.
                File.Copy(templateFile, vituralFile, true);
                handler = new ExcelFileHandler(vituralFile, mode: FileMode.OpenOrCreate);
                handler.DefaultConfigureExcel();

                handler.GetWorksheet(0);

                await BuildWorksheetStatistics(applicationId, handler, royaltyFunds);

                var stream = handler.SaveMemoryStream();

                return await Task.FromResult(stream);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(vituralFile);
            }
        }


        /// <summary>
        /// Date variant of the statistics export: same data source, its own template, filled by
        /// BuildWorksheetStatisticsDate.
        /// </summary>
        public async Task<MemoryStream> ExportRoyaltyFundStatisticsDate(Guid applicationId, RoyaltyFundQueryModel royaltyFundQueryModel)
        {
            string rootPath = _environment.WebRootPath;
            string excelTemplatePath = "ExcelTemplate";
            var templateFile = Path.Combine(rootPath, excelTemplatePath, "ExportRoyaltyFundsStatisticsDate.xlsx");
            var vituralFile = Path.Combine(rootPath, excelTemplatePath, $"Virtual_{Guid.NewGuid()}_ExportRoyaltyFundsStatisticsDate.xlsx");


            ExcelFileHandler? handler = null;
            try
            {
                List<RoyaltyFundDetailStaticResponeModel> royaltyFunds = new List<RoyaltyFundDetailStaticResponeModel>();

                royaltyFunds = await GetAllRoyaltyFundsStatistics(applicationId, royaltyFundQueryModel);

                File.Copy(templateFile, vituralFile);
                handler = new ExcelFileHandler(vituralFile, mode: FileMode.Open);
                handler.DefaultConfigureExcel();

                handler.GetWorksheet(0);

                await BuildWorksheetStatisticsDate(applicationId, handler, royaltyFunds);

                var stream = handler.SaveMemoryStream();

                return await Task.FromResult(stream);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(vituralFile);
            }
        }

        /// <summary>
        /// Fills columns A to F from row 2 down: a sequence number starting at 1, title, main
        /// category, total coefficient, total amount and publish date. Missing numbers become 0 and
        /// a missing date becomes empty text.
        /// </summary>
        private void BuildWorksheetList(ExcelFileHandler handler, List<RoyaltyFundResponseModel> royaltyFunds)
        {
            var worksheet = handler.GetWorksheet(0);

            var styleCenter = handler.CreateStyleTableRowCenter();
            var styleRight = handler.CreateStyleTableRowRight();
            var styleLeft = handler.CreateStyleTableRowLeft();

            var styleHeader = handler.StyleHeader();

            var indexRowHeader = 1;
            // Row 1 holds the template's headers and is given the header style.
            worksheet.SetDefaultRowStyle(indexRowHeader, styleHeader);

            var indexRow = 2;

            // If the list is null, Count is null, the comparison is false and no rows are written;
            // otherwise record i goes to row i + 2, so the first record gets number 1 on row 2.
            for (int i = 0; i < royaltyFunds?.Count; i++)
            {
                worksheet.Range[$"A{indexRow}"].Number = i + 1;
                worksheet.Range[$"A{indexRow}"].CellStyle = styleCenter;

                worksheet.Range[$"B{indexRow}"].Text = royaltyFunds[i].ArticleTitle;
                worksheet.Range[$"B{indexRow}"].CellStyle = styleLeft;

                worksheet.Range[$"C{indexRow}"].Text = royaltyFunds[i].ArticleMainCategoryName;
                worksheet.Range[$"C{indexRow}"].CellStyle = styleLeft;

                worksheet.Range[$"D{indexRow}"].Number = royaltyFunds[i].TotalRoyaltyCoefficient ?? 0;               
                worksheet.Range[$"D{indexRow}"].CellStyle = styleCenter;

                worksheet.Range[$"E{indexRow}"].Number = royaltyFunds[i].TotalAmount ?? 0;
                worksheet.Range[$"E{indexRow}"].CellStyle = styleRight;

                worksheet.Range[$"F{indexRow}"].Text = royaltyFunds[i].ArticlePublishStartDate?.ToString("dd/MM/yyyy") ?? string.Empty;
                worksheet.Range[$"F{indexRow}"].CellStyle = styleCenter;
                indexRow++;
            }           
        }

        /// <summary>
        /// Writes the G and H headers in code, adds one header per scoring category from column I,
        /// then writes one row per record from row 2.
        /// </summary>
        private async Task BuildWorksheetStatistics(Guid applicationId, ExcelFileHandler handler,
            List<RoyaltyFundDetailStaticResponeModel> royaltyFunds)
        {
            var worksheet = handler.GetWorksheet(0);

            var styleCenter = handler.CreateStyleTableRowCenter();
            var styleRight = handler.CreateStyleTableRowRight();
            var styleLeft = handler.CreateStyleTableRowLeft();

            var styleHeader = handler.StyleHeader();

            var indexRowHeader = 1;

            worksheet.Range["G1"].Text = "Tổng hệ số";
            worksheet.Range["G1"].CellStyle = styleHeader;


            worksheet.Range["H1"].Text = "Thành tiền";
            worksheet.Range["H1"].CellStyle = styleHeader;

           

            // The categories' order here sets the order of the type columns in the header row.
            var typeScoring= await _baseCategoryService.ListAllAsync(applicationId, "type-scoring");

            // The column is tracked as a character code so it can be incremented.
            int startChar = 'I';
            foreach (var item in typeScoring)
            {
                // Past Z, ColumnName continues with two letters: with a start of 'I', the 19th
                // category gets code 91, which gives "AA".
                var col = ColumnName(startChar);
                worksheet.Range[$"{col}{indexRowHeader}"].Text = item.DisplayName;
                worksheet.Range[$"{col}{indexRowHeader}"].CellStyle = styleCenter;
                worksheet.Range[$"{col}{indexRowHeader}"].CellStyle.Color = Color.Yellow;
                worksheet.Range[$"{col}{indexRowHeader}"].CellStyle.Font.Bold = true;
                startChar++;
            }

            var indexRow = 2;

            for (int i = 0; i < royaltyFunds?.Count; i++)
            {
                worksheet.Range[$"A{indexRow}"].Text = royaltyFunds[i].ArticleTitle.StripHtml();
                worksheet.Range[$"A{indexRow}"].CellStyle = styleLeft;


                worksheet.Range[$"B{indexRow}"].Text = royaltyFunds[i].MainCategoryName;
                worksheet.Range[$"B{indexRow}"].CellStyle = styleLeft;

                worksheet.Range[$"C{indexRow}"].Text = string.IsNullOrWhiteSpace(royaltyFunds[i].Author) ? "" : royaltyFunds[i].Author ;
                worksheet.Range[$"C{indexRow}"].CellStyle = styleLeft;

                worksheet.Range[$"D{indexRow}"].Text = royaltyFunds[i].StorylineTypeName;
                worksheet.Range[$"D{indexRow}"].CellStyle = styleLeft;

                // Converts to UTC and adds a fixed 7 hours, so 17:30 UTC shows as 00:30 on the
                // next day; a null date leaves the cell empty.
                var publishStartDate = royaltyFunds[i].PublishStartDate?.ToUniversalTime().AddHours(7);
                string date = publishStartDate?.ToString("HH:mm dd/MM/yyyy") ?? "";

                worksheet.Range[$"E{indexRow}"].Text = date;
                worksheet.Range[$"E{indexRow}"].CellStyle = styleCenter;

                // View count is written as text, not as a number cell.
                worksheet.Range[$"F{indexRow}"].Text = royaltyFunds[i]?.ViewCount.ToString() ?? "0";
                worksheet.Range[$"F{indexRow}"].CellStyle = styleCenter;

                worksheet.Range[$"G{indexRow}"].Number = royaltyFunds[i]?.TotalCoefficient ?? 0;
                worksheet.Range[$"G{indexRow}"].CellStyle = styleCenter;

                worksheet.Range[$"H{indexRow}"].Number = royaltyFunds[i]?.TotalAmount ?? 0;
                worksheet.Range[$"H{indexRow}"].CellStyle = styleRight;


                int typeChar = 'I';
                foreach (var item in royaltyFunds[i].RoyaltyTypeStatics)
                {
                    var col = ColumnName(typeChar);
                    worksheet.Range[$"{col}{indexRow}"].Text = item.CoefficientValue?.ToString() ?? "0";
                    worksheet.Range[$"{col}{indexRow}"].CellStyle = styleCenter;
                    typeChar++;
                }
               

                indexRow++;
            }
        }


       /// <summary>
       /// Narrower layout of the statistics sheet: title, category, author, date and total
       /// coefficient in A to E, with type columns from F.
       /// </summary>
       private async Task BuildWorksheetStatisticsDate(Guid applicationId, ExcelFileHandler handler,
           List<RoyaltyFundDetailStaticResponeModel> royaltyFunds)
        {
            var worksheet = handler.GetWorksheet(0);

            var styleCenter = handler.CreateStyleTableRowCenter();
            var styleRight = handler.CreateStyleTableRowRight();
            var styleLeft = handler.CreateStyleTableRowLeft();

            var styleHeader = handler.StyleHeader();

            var indexRowHeader = 1;
                       
            worksheet.Range["E1"].Text = "Tổng hệ số";
            worksheet.Range["E1"].CellStyle = styleHeader;



            var typeScoring = await _baseCategoryService.ListAllAsync(applicationId, "type-scoring");

            int startChar = 'F';
            foreach (var item in typeScoring)
            {
                var col = ColumnName(startChar);
                worksheet.Range[$"{col}{indexRowHeader}"].Text = item.DisplayName ?? string.Empty;
                worksheet.Range[$"{col}{indexRowHeader}"].CellStyle = styleCenter;
                worksheet.Range[$"{col}{indexRowHeader}"].CellStyle.Color = Color.Yellow;
                worksheet.Range[$"{col}{indexRowHeader}"].CellStyle.Font.Bold = true;
                startChar++;
            }

            var indexRow = 2;

            for (int i = 0; i < royaltyFunds?.Count; i++)
            {
                

                worksheet.Range[$"A{indexRow}"].Text = royaltyFunds[i].ArticleTitle.StripHtml();
                // The left style is applied only when the title is non-empty; empty title cells
                // keep the template's style.
                if (!string.IsNullOrEmpty(royaltyFunds[i].ArticleTitle))
                {
                    worksheet.Range[$"A{indexRow}"].CellStyle = styleLeft;
                }
                

                worksheet.Range[$"B{indexRow}"].Text = royaltyFunds[i].MainCategoryName ?? string.Empty;
                if (!string.IsNullOrEmpty(royaltyFunds[i].MainCategoryName))
                {
                    worksheet.Range[$"B{indexRow}"].CellStyle = styleLeft;
                }

                // A blank author becomes a single space here, where the other statistics sheet
                // writes an empty string.
                worksheet.Range[$"C{indexRow}"].Text = string.IsNullOrWhiteSpace(royaltyFunds[i].Author) ? " " : royaltyFunds[i].Author;
                worksheet.Range[$"C{indexRow}"].CellStyle = styleLeft;     
                
                // The date is formatted as stored, without the UTC+7 shift or the time part used
                // by the other statistics sheet.
                worksheet.Range[$"D{indexRow}"].Text = royaltyFunds[i].PublishStartDate?.ToString("dd/MM/yyyy") ?? "";
                worksheet.Range[$"D{indexRow}"].CellStyle = styleLeft;

                // The total coefficient is written as text and left-aligned, unlike the numeric
                // cell in the other statistics sheet.
                worksheet.Range[$"E{indexRow}"].Text = royaltyFunds[i]?.TotalCoefficient.ToString() ?? "0";
                worksheet.Range[$"E{indexRow}"].CellStyle = styleLeft;

                // Type values start at F, matching the header loop above, and follow the same
                // ordering rule.
                int typeChar = 'F';
                foreach (var item in royaltyFunds[i].RoyaltyTypeStatics)
                {
                    var col = ColumnName(typeChar);
                    worksheet.Range[$"{col}{indexRow}"].Text = item.CoefficientValue?.ToString() ?? "0";
                    worksheet.Range[$"{col}{indexRow}"].CellStyle = styleCenter;
                    typeChar++;
                }


                indexRow++;
            }
        }


        /// <summary>
        /// Name of the column that the letter counts up to, going on past Z with AA, AB, ...
        /// </summary>
        private static string ColumnName(int column) => column > 'Z'
            ? $"{ColumnName('A' - 1 + (column - 'A') / 26)}{(char)('A' + (column - 'A') % 26)}"
            : ((char)column).ToString();

        /// <summary>
        ///  Get Royalty fund Records
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        private async Task<List<RoyaltyFundResponseModel>> GetAllRoyaltyFunds(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            // Forces page 1 with 100 records per page and clears ExceptStatusObj on the caller's
            // query object before the first call.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 100;
            queryModel.ExceptStatusObj = null;
            List<RoyaltyFundResponseModel> royaltyFunds = new List<RoyaltyFundResponseModel>();          

            var result = await _royaltyFundService.GetAllAsync(applicationId, queryModel);

            royaltyFunds.AddRange(result.Content);

            // Fetches the remaining pages one by one: with TotalPages 3, pages 2 and 3 follow and
            // up to 300 records are combined in page order.
            if (result.TotalPages > 1)
            {
                for (int index = 2; index <= result.TotalPages; index++)
                {
                    // The same query object is reused, so after the loop CurrentPage is left at
                    // the last page.
                    queryModel.CurrentPage = index;

                    result = await _royaltyFundService.GetAllAsync(applicationId, queryModel);
                    royaltyFunds.AddRange(result.Content);
                }
            }

            return royaltyFunds;
        }

        /// <summary>
        /// Get data
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="royaltyFundQueryModel"></param>
        /// <returns></returns>
        private async Task<List<RoyaltyFundDetailStaticResponeModel>> GetAllRoyaltyFundsStatistics(Guid applicationId, RoyaltyFundQueryModel royaltyFundQueryModel)
        {
            // Same paging as GetAllRoyaltyFunds, but it calls GetAllDetailAsync and leaves
            // ExceptStatusObj untouched.
            royaltyFundQueryModel.CurrentPage = 1;
            royaltyFundQueryModel.PageSize = 100;

            List<RoyaltyFundDetailStaticResponeModel> royaltyFunds = new List<RoyaltyFundDetailStaticResponeModel>();

            var result = await _royaltyFundService.GetAllDetailAsync(applicationId, royaltyFundQueryModel);

            royaltyFunds.AddRange(result.Content);

            // Pages after the first are appended in order, with CurrentPage ending at the last
            // page number.
            if (result.TotalPages > 1)
            {
                for (int index = 2; index <= result.TotalPages; index++)
                {
                    royaltyFundQueryModel.CurrentPage = index;

                    result = await _royaltyFundService.GetAllDetailAsync(applicationId, royaltyFundQueryModel);
                    royaltyFunds.AddRange(result.Content);
                }

            }

            return royaltyFunds;
        }
    }
}
