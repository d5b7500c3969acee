/*
 * Declares the async conversion of one royalty fund detail entity into its response model.
 */
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ModelFactories
{
    public interface IRoyaltyFundDetailModelFactory
    {
        Task<RoyaltyFundDetailResponeModel> ConvertToResModel(RoyaltyFundDetailEntity model);
    }
}
