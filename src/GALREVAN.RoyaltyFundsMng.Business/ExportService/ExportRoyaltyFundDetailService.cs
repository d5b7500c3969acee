/*
 * Builds an Excel export of the royalty fund detail records for one application. The public method
 * loads the records that match the query through the detail service. It copies a template workbook
 * from the web root to a uniquely named file and fills that copy's first worksheet one row per
 * record. It then returns the workbook as a memory stream. The handler is disposed and the copy
 * deleted whether the export succeeds or fails.
 */
using Microsoft.AspNetCore.Hosting;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.NewsMng.Business.Helpers;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ExportService
{
    public class ExportRoyaltyFundDetailService : IExportRoyaltyFundDetailService
    {
        private readonly IRoyaltyFundDetailService _royaltyFundDetailService;
        private readonly IWebHostEnvironment _environment;
        public ExportRoyaltyFundDetailService(IWebHostEnvironment environment, IRoyaltyFundDetailService royaltyFundDetailService)
        {
            _royaltyFundDetailService = royaltyFundDetailService;
            _environment = environment;
        }

        /// <summary>
        /// The query model goes unchanged to ListAllAsync, so that service decides which rows
        /// appear in the sheet.
        /// </summary>
        public async Task<MemoryStream> ExportRoyaltyFundDetailStatistics(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            string webRootPath = _environment.WebRootPath;
            string relativePathTemplate = Path.Combine("ExcelTemplate", "ExportRoyaltyFundsStatisticsForStandardRoyalty.xlsx");
            string templateFile = Path.Combine(webRootPath, relativePathTemplate);
            // A new GUID in the copy's name keeps exports that run at the same time from opening
            // or deleting each other's file.
            string vituralFile = Path.Combine(webRootPath, "ExcelTemplate", $"Virtual_{Guid.NewGuid()}_ExportRoyaltyFundsStatisticsForStandardRoyalty.xlsx");

            ExcelFileHandler excelFileHandler = null;
            try
            {
                IEnumerable<RoyaltyFundDetailResponeModel> royaltyFundDetailResponeModels = await _royaltyFundDetailService.ListAllAsync(applicationId, queryModel);

                // Only this copy is edited, so the template on disk stays as it is.
                File.Copy(templateFile, vituralFile);

                excelFileHandler = new ExcelFileHandler(vituralFile, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();

                IWorksheet worksheetStatistics = excelFileHandler.GetWorksheet(0);

                BuildWorksheetStatistics(excelFileHandler, royaltyFundDetailResponeModels);

                // SaveMemoryStream runs before the finally block disposes the handler and deletes
                // the copy.
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the same message, and the
                // original is kept as the inner exception.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                // This runs even when the copy step failed, and File.Delete does not throw for a
                // path that does not exist.
                File.Delete(vituralFile);
            }
        }

        private void BuildWorksheetStatistics(ExcelFileHandler excelFileHandler, IEnumerable<RoyaltyFundDetailResponeModel> royaltyFundDetailResponeModel)
        {
            // Get worksheet
            IWorksheet worksheetStatistics = excelFileHandler.GetWorksheet(0);

            // Get styles table
            IStyle StyleDataRowCenter = excelFileHandler.CreateStyleTableRowCenter();
            IStyle StyleDataRowRight = excelFileHandler.CreateStyleTableRowRight();
            IStyle StyleDataRowLeft = excelFileHandler.CreateStyleTableRowLeft();

            // Tạo header
            excelFileHandler.StyleHeader();

            //Apply data to the worksheet
            var royaltyFundDetailResponeModelItems = new List<RoyaltyFundDetailResponeModel>(royaltyFundDetailResponeModel);
            // Row 1 is left for the template's header, so record i lands on row i + 2 and fills
            // columns A to G.
            int row = 2;
            for (int i = 0; i < royaltyFundDetailResponeModelItems?.Count; i++)
            {
                // ARTICLE TITLE
                worksheetStatistics.Range[$"A{row}"].Text = (royaltyFundDetailResponeModelItems[i]?.ArticleTitle ?? string.Empty).StripHtml();
                worksheetStatistics.Range[$"A{row}"].CellStyle = StyleDataRowLeft; 

                // TYPE IS ROYALTY
                worksheetStatistics.Range[$"B{row}"].Text = royaltyFundDetailResponeModelItems[i]?.StandardRoyaltyTypeName ?? string.Empty;
                worksheetStatistics.Range[$"B{row}"].CellStyle = StyleDataRowCenter;

                // AUTHOR NAME
                worksheetStatistics.Range[$"C{row}"].Text = royaltyFundDetailResponeModelItems[i]?.Author?.AuthorName ?? string.Empty;
                worksheetStatistics.Range[$"C{row}"].CellStyle = StyleDataRowLeft;

                // DATE CALCULATED
                worksheetStatistics.Range[$"D{row}"].Text = royaltyFundDetailResponeModelItems[i]?.CreatedOnDate?.ToString(" dd/MM/yyyy ") ?? string.Empty;
                worksheetStatistics.Range[$"D{row}"].CellStyle = StyleDataRowCenter;

                // TYPE AUTHOR
                worksheetStatistics.Range[$"E{row}"].Text = royaltyFundDetailResponeModelItems[i]?.RoyaltyTypeName ?? string.Empty;
                worksheetStatistics.Range[$"E{row}"].CellStyle = StyleDataRowCenter;

                // RATE
                worksheetStatistics.Range[$"F{row}"].Number = royaltyFundDetailResponeModelItems[i]?.RoyaltyCoefficient ?? 0;
                worksheetStatistics.Range[$"F{row}"].CellStyle = StyleDataRowCenter;

                // TOTAL AMOUNT
                worksheetStatistics.Range[$"G{row}"].Number = royaltyFundDetailResponeModelItems[i]?.TotalAmount ?? 0;
                worksheetStatistics.Range[$"G{row}"].CellStyle = StyleDataRowCenter;
                // Shows thousands separators, no decimals and the đ symbol, so 1234567 displays as
                // 1,234,567 đ.
                worksheetStatistics.Range[$"G{row}"].CellStyle.NumberFormat = "#,##0 [$đ]";

                row++;
            }
        }
    }
}
