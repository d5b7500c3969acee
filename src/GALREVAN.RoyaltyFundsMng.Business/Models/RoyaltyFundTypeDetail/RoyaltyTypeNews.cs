/*
 * Reuses RoyaltyTypeBase unchanged under a separate type name.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{

    public class RoyaltyTypeNews : RoyaltyTypeBase
    {
    }
}
