/*
 * A distinct class over RoyaltyTypeBase with no members of its own.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{

    public class RoyaltyTypeDesigner : RoyaltyTypeBase
    {
    }
}
