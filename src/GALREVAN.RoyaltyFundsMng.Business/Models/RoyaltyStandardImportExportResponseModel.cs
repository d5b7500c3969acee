/*
 * Adds nothing to the Hangfire JobResponse; it only names the import and export result.
 */
using GALREVAN.Framework.Hangfire;

namespace GALREVAN.RoyaltyFundsMng.Business.Models
{
    public class RoyaltyStandardImportExportResponseModel : JobResponse
    {
    }
}
