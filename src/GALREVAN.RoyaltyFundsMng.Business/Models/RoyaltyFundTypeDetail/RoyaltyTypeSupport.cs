/*
 * Empty subclass of RoyaltyTypeBase; all of its fields come from the base.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{

    public class RoyaltyTypeSupport : RoyaltyTypeBase
    {
    }
}
