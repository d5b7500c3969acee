/*
 * Shared fixtures: one actor and two authors fixed for the run, plus helpers that save a fund or a
 * detail through IRoyaltyFundService. Each helper call resolves a fresh scoped service from the
 * given TestHost.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Portal.Common;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    /// <summary>
    /// Funds and details as the host's controllers hand them to the module
    /// </summary>
    public static class TestData
    {
        /// <summary>
        /// Actor sets only UserId, and it saves every fund and detail unless a caller passes
        /// another.
        /// </summary>
        public static readonly RequestUser Actor = new RequestUser { UserId = Guid.NewGuid() };

        public static readonly Author An = new Author { AuthorId = Guid.NewGuid(), AuthorName = "Nguyễn Văn An", AuthorPseudonym = "An Nguyên" };

        public static readonly Author Binh = new Author { AuthorId = Guid.NewGuid(), AuthorName = "Trần Thị Bình", AuthorPseudonym = "Bình Yên" };

        /// <summary>
        /// By default the fund is a published, normal article by An, with no details and status
        /// Incomplete. change runs before the save, so callers can alter any default.
        /// </summary>
        public static Task<RoyaltyFundResponseModel> SaveFundAsync(TestHost host, string title, Action<RoyaltyFundUpdateRequestModel> change = null)
        {
            var fund = new RoyaltyFundUpdateRequestModel
            {
                ArticleId = Guid.NewGuid(),
                ArticleTitle = title,
                ArticleType = "normal",
                ArticleMainCategoryId = Guid.NewGuid(),
                ArticleMainCategoryName = "Thời sự",
                ArticleStorylineTypeId = Guid.NewGuid(),
                ArticleStorylineTypeName = "Tin tức",
                ArticleAuthors = new List<Author> { An },
                ArticleIsPublish = true,
                ArticlePublishStartDate = new DateTime(2026, 12, 1, 8, 0, 0),
                StatusObj = StatusEnum.Incomplete,
                RoyaltyFundDetails = new()
            };
            change?.Invoke(fund);
            return host.Get<IRoyaltyFundService>().SaveAsync(TestHost.ApplicationId, fund, Actor);
        }

        /// <summary>
        /// The amount is always coefficient × 100000, so 2 gives 200000 and 3 gives 300000. A null
        /// author or actor falls back to An or Actor.
        /// </summary>
        public static async Task<RoyaltyFundDetailResponeModel> SaveDetailAsync(TestHost host, Guid fundId, Guid royaltyTypeId, double coefficient, Author author = null, RequestUser actor = null)
        {
            var detail = new RoyaltyFundDetailUpdateRequestModel
            {
                ParentId = fundId,
                ArticleTitle = "Khánh thành cầu mới",
                Author = author ?? An,
                RoyaltyCoefficient = coefficient,
                TotalAmount = coefficient * 100000,
                RoyaltyTypeId = royaltyTypeId,
                RoyaltyTypeName = "Tin",
                StandardRoyaltyTypeId = Guid.NewGuid(),
                StandardRoyaltyTypeName = "Tin thường",
                DepartmentGroupId = Guid.NewGuid(),
                DepartmentGroupName = "Ban Thời sự"
            };
            var saved = await host.Get<IRoyaltyFundService>().SaveDetailAsync(TestHost.ApplicationId, fundId, detail, actor ?? Actor);
            // Single throws unless exactly one returned detail carries the request's Id.
            return saved.Single(x => x.Id == detail.Id);
        }

        /// <summary>
        /// The ids of the "type-scoring" categories that the host hands the module
        /// </summary>
        public static async Task<List<Guid>> RoyaltyTypesAsync(TestHost host)
        {
            // The order from ListAllAsync is kept, so types[0] is the first category in the host's
            // list.
            var categories = await host.Get<IBaseCategoryService>().ListAllAsync(TestHost.ApplicationId, "type-scoring");
            return categories.Select(x => x.Id).ToList();
        }
    }
}
