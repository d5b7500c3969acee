/*
 * Adds nothing to RoyaltyTypeBase beyond giving this type its own name.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{

    public class RoyaltyTypePost : RoyaltyTypeBase
    {
    }
}
