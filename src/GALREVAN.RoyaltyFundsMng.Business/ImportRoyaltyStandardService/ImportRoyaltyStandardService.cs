using Microsoft.AspNetCore.Hosting;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Hangfire;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ImportRoyaltyStandardService
{
    public class ImportRoyaltyStandardService : IImportRoyaltyStandardService
    {
        private readonly IBaseCategoryService _categoryService;
        private readonly ISysParamService _sysParamService;
        private readonly IWebHostEnvironment _environment;

        public ImportRoyaltyStandardService(IBaseCategoryService categoryService, IWebHostEnvironment environment,
            ISysParamService sysParamService)
        {
            _categoryService = categoryService;
            _sysParamService = sysParamService;
            _environment = environment;
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task<List<BaseCategoryEntity>> ImportExcel(Guid applicationId, string filePath, string categoryType)
        {
            // Every row is read and parsed before the first save, so a bad number anywhere in the
            // sheet throws before any category is written.
            var categories = await ReadExcelFile(applicationId, filePath, categoryType);
            foreach (var x in categories)
            {
                // Each imported category is saved under the internal system user, not the user who
                // started the import.
                var actorId = UserConstants.InternalSystemUserId;
                await _categoryService.UpdateAsync(applicationId, categoryType, x.Id, x, actorId);
            }

            return categories;
        }

        private async Task<List<BaseCategoryEntity>> ReadExcelFile(Guid applicationId, string filePath, string categoryType)
        {
            var entities = new List<BaseCategoryEntity>();

            // If a parameter is missing, its factor stays 0, so MinPrice and MaxPrice become 0 for
            // every row. A stored value that is not numeric makes Convert.ToInt32 or float.Parse
            // throw, and the import is aborted.
            SysParam baseSalary = await _sysParamService.FindByKeyAsync(applicationId, "luong-co-so");
            SysParam baseSalaryPercent =  await _sysParamService.FindByKeyAsync(applicationId, "phan-tram-luong-co-so");
            int baseSalaryValue = 0;
            float baseSalaryPercentValue = 0;

            if (baseSalary != null)
            {
                baseSalaryValue = Convert.ToInt32(baseSalary.Value);
            }  
            
            if (baseSalaryPercent != null)
            {
                // float.Parse uses the current culture, so the decimal separator in the stored
                // value must match that culture.
                baseSalaryPercentValue = float.Parse(baseSalaryPercent.Value);
            }

            using (var handler = new ExcelFileHandler(filePath, FileMode.Open))
            {
                handler.DefaultConfigureExcel();
                var worksheet = handler.GetWorksheet(0);
                int rowCount = worksheet.Rows.Length;
                // Row 1 is the header, so data starts at row 2.
                int line = 2;

                // The column E codes are gathered first so that all news types are fetched with
                // one lookup rather than one call per row. Duplicate codes are added as they
                // stand.
                List<string> newsTypeCode = new List<string>();

                // The loop visits rowCount rows starting at row 2. A blank cell still advances
                // line, so row positions stay aligned with the sheet.
                for (int index = 0 ; index < rowCount ; index++)
                {
                    if (string.IsNullOrEmpty(worksheet.Range[$"E{line}"]?.Value?.ToString() ?? string.Empty))
                    {
                        line++;   
                    }
                    else
                    {
                        string typeCode = worksheet.Range[$"E{line}"]?.Value?.ToString() ?? string.Empty;
                        newsTypeCode.Add(typeCode);
                        line++;
                    }
                }

                // The first pass moved line, so it is reset before the second pass over the same
                // rows.
                line = 2;

                var newsTypeIdsTemp = await _categoryService.ListByAliasesAsync(applicationId, "news-type", newsTypeCode);
                var newsTypeIds = newsTypeIdsTemp.ToList();

                for (int indexRes = 0; indexRes < rowCount; indexRes++)
                {
                    // A row with an empty code in column A yields no entity.
                    if (string.IsNullOrEmpty(worksheet.Range[$"A{line}"]?.Value?.ToString()??string.Empty))
                    {
                        line++;
                    }
                    else
                    { 
                        var code = worksheet.Range[$"A{line}"].Value?.ToString();

                        // A row whose code IsCodeAvailable rejects is skipped without an error and
                        // produces no entity.
                        var checkCode = await _categoryService.IsCodeAvailable(applicationId, categoryType, null, code);
                        if (!checkCode)
                        {
                            line++;
                            continue;
                        }

                        // An empty C or D cell counts as "0". Non-numeric text throws
                        // FormatException, which aborts the whole import.
                        float lowestCoefficient = float.Parse(worksheet.Range[$"C{line}"]?.Value is { Length: > 0 } lowest ? lowest : "0");
                        float highestCoefficient = float.Parse(worksheet.Range[$"D{line}"]?.Value is { Length: > 0 } highest ? highest : "0");
                        // The percent parameter is multiplied as it stands, not divided by 100.
                        // For example, coefficient 2, base value 1000 and percent 0.5 give 2 *
                        // 1000 * 0.5 = 1000.
                        float minCoefficient = lowestCoefficient * baseSalaryValue * baseSalaryPercentValue;
                        float maxCoefficient = highestCoefficient * baseSalaryValue * baseSalaryPercentValue;

                        // If no news type matches, Guid.Empty is stored as StoryLineType.
                        Guid storyLineTypeId = Guid.Empty;
                        var newsTypeCodeValue = worksheet.Range[$"E{line}"].Value?.ToString();

                        // The comparison is ordinal and case-sensitive. If several news types
                        // share a code, the last match wins.
                        for (int indexCode = 0; indexCode < newsTypeIds.Count; indexCode++)
                        {
                            if (newsTypeCodeValue == newsTypeIds[indexCode].Code)
                            {
                                storyLineTypeId = newsTypeIds[indexCode].Id;
                            }
                        }

                        // Every row gets a fresh Id. Name and DisplayName both come from column B.
                        // The numeric metadata is formatted with float.ToString in the current
                        // culture.
                        var model = new BaseCategoryEntity()
                        {
                            Id = Guid.NewGuid(),
                            Code = worksheet.Range[$"A{line}"].Value?.ToString(),
                            Name = worksheet.Range[$"B{line}"].Value?.ToString(),
                            DisplayName = worksheet.Range[$"B{line}"].Value?.ToString(),
                            IsActive = true,
                            MetadataContentObjs = new List<MetadataValue>()
                            {
                                new MetadataValue()
                                {
                                    FieldName = "StoryLineType",                              
                                    FieldValues = storyLineTypeId.ToString()
                                },
                                new MetadataValue()
                                {
                                    FieldName = "LowestCoefficient",
                                    FieldValues = lowestCoefficient.ToString()
                                },
                                new MetadataValue()
                                {
                                    FieldName = "HighestCoefficient",
                                    FieldValues = highestCoefficient.ToString()
                                },
                                new MetadataValue()
                                {
                                    FieldName = "MinPrice",
                                    FieldValues = minCoefficient.ToString()
                                },
                                new MetadataValue()
                                {
                                    FieldName = "MaxPrice",
                                    FieldValues = maxCoefficient.ToString()
                                }
                            }
                        };
                        entities.Add(model);
                        line++;
                    }
                }
            }

            return entities;
        }

        public async Task<MemoryStream> DownloadTemplateExcel()
        {
            var path = _environment.WebRootPath;
            var relative = "ExcelTemplate";
            var filename = Path.Combine(path, relative, "Template_Import_HeSo_NhuanBut.xlsx");
            // The template is copied to a file with a unique name, so concurrent downloads never
            // open the same file and the template itself is never opened for writing.
            var vituralFile = Path.Combine(path, relative, $"Virtual_{Guid.NewGuid()}_Template_Import_HeSo_NhuanBut.xlsx");

            ExcelFileHandler handler = null;
            try
            {
                File.Copy(filename, vituralFile);
                handler = new ExcelFileHandler(vituralFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                handler.GetWorksheet(0);
                // The stream is produced before the finally block runs, so disposing the handler
                // and deleting the copy happen after it exists.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // This runs even if File.Copy failed. File.Delete does not throw when the file is
                // absent.
                File.Delete(vituralFile);
            }
        }
    }
}
