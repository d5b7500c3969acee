/*
 * Declares the contract for exporting detailed royalty fund statistics to an in-memory stream,
 * filtered by a detail query model.
 */
using GALREVAN.RoyaltyFundsMng.Business.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ExportService
{
    public interface IExportRoyaltyFundDetailService
    {
        Task<MemoryStream> ExportRoyaltyFundDetailStatistics(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
    }
}
