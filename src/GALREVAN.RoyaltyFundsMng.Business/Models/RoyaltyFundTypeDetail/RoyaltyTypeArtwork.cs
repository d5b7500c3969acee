/*
 * Inherits every field from RoyaltyTypeBase and declares nothing of its own.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail
{
    public class RoyaltyTypeArtwork : RoyaltyTypeBase
    {
    }
}
