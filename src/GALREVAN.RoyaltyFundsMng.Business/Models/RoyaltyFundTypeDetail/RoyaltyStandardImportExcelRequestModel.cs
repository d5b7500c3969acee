/*
 * Upload request carrying one form file together with the category type it belongs to.
 */
using Microsoft.AspNetCore.Http;

namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{
    public class RoyaltyStandardImportExcelRequestModel
    {
        public IFormFile File { get; set; }
        public string CategoryType { get; set; }
    }
}
