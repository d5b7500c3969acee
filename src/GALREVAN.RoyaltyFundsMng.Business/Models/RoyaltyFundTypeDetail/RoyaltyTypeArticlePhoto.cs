/*
 * Adds no members to RoyaltyTypeBase; it only gives this royalty type its own class.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{
    public class RoyaltyTypeArticlePhoto : RoyaltyTypeBase
    {
    }
}
