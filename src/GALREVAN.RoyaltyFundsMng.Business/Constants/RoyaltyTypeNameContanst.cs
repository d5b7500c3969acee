/*
 * String keys that name royalty types; TypeBase has the same value as the category key the export
 * service passes as a literal when it lists scoring types.
 */
namespace GALREVAN.RoyaltyFundsMng.Business.Constants
{
    public class RoyaltyTypeNameContanst
    {
        public const string TypeVideo = "video";

        public const string TypePost = "bai";

        public const string TypeDesigner = "nguoi-thiet-ke";

        public const string TypeSupport = "ho-tro-tac-pham";

        public const string TypeArticlePhoto = "anh-bai-viet";

        public const string TypeArtwork = "anh-minh-hoa";

        public const string TypeNews = "tin";

        public const string TypeBase = "type-scoring";
    }
}
