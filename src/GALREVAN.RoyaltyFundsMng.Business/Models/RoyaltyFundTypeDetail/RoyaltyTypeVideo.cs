/*
 * Inherits all of RoyaltyTypeBase and declares no further members.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{

    public class RoyaltyTypeVideo : RoyaltyTypeBase
    {
    }
}
