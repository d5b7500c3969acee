/*
 * Contract for exports of royalty fund data. Each method takes an application id and a query
 * model, and asynchronously returns the result as a MemoryStream.
 */
using GALREVAN.RoyaltyFundsMng.Business.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ExportService
{
    public interface IExportRoyaltyFundService
    {
        Task<MemoryStream> ExportRoyaltyFunds(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<MemoryStream> ExportRoyaltyFundStatistics(Guid applicationId, RoyaltyFundQueryModel royaltyFundQueryModel);
        Task<MemoryStream> ExportRoyaltyFundStatisticsDate(Guid applicationId, RoyaltyFundQueryModel royaltyFundQueryModel);
    }
}
