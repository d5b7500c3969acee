/*
 * Contract that reads categories of a given type from a file path for an application, and returns
 * the template as a stream.
 */
using GALREVAN.BaseService.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ImportRoyaltyStandardService
{
    public interface IImportRoyaltyStandardService
    {
        Task<List<BaseCategoryEntity>> ImportExcel(Guid applicationId, string filePath, string categoryType);
        Task<MemoryStream> DownloadTemplateExcel();
    }
}
