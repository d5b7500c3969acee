/*
 * Each test starts its own TestHost and saves an article through
 * RoyaltyFundsHost.SaveArticleAsync, as NewsMng does. It then reads the article's royalty fund
 * back through IRoyaltyFundService.FindByArticleAsync. The fund id is built from the application
 * id and the article id with GenerateGuidFromString, so LockAsync can patch a fund without looking
 * it up first. Together the tests cover a first publish, an unpublish after locking, and the
 * IsHotFixed flag on a locked fund.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Example;
using static GALREVAN.RoyaltyFundsMng.Tests.TestData;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    /// <summary>
    /// Articles saved as NewsMng saves them, with the host's Hangfire server running the module's job
    /// </summary>
    public class ArticleInterceptorTests
    {
        /// <summary>
        /// The first save of a published article must yield a fund that copies the article's title,
        /// category name, storyline, authors and publish dates, and starts as Incomplete.
        /// </summary>
        [Fact]
        public async Task PublishedArticle_GetsAnIncompleteFund()
        {
            using var host = await StartAsync();
            var article = Article(true);
            article.MetadataContentObj = new List<MetadataValue> { new MetadataValue { FieldName = "Source", FieldValues = "TTXVN" } };

            await RoyaltyFundsHost.SaveArticleAsync(host.App.Services, TestHost.ApplicationId, article, Actor);

            var fund = await host.Get<IRoyaltyFundService>().FindByArticleAsync(TestHost.ApplicationId, article.Id);
            // The expected id depends only on the application id and the article id, so every save
            // of one article addresses the same fund.
            Assert.Equal(GuidUtils.GenerateGuidFromString($"{TestHost.ApplicationId}-RoyaltyFundEntity-{article.Id}"), fund.Id);
            Assert.Equal(article.Title, fund.ArticleTitle);
            Assert.Equal(article.MainCategoryName, fund.ArticleMainCategoryName);
            Assert.Equal(article.StorylineType, fund.ArticleStorylineTypeId);
            Assert.Equal("Nguyễn Văn An", Assert.Single(fund.ArticleAuthors).AuthorName);
            Assert.Equal(article.PublishStartDate, fund.ArticlePublishStartDate);
            Assert.Equal(article.PublishEndDate, fund.ArticlePublishEndDate);
            Assert.True(fund.ArticleIsPublish);
            Assert.Equal(StatusEnum.Incomplete, fund.StatusObj);
        }

        /// <summary>
        /// The fund is locked with figures 2.5 and 500000 and the article is then unpublished; the
        /// fund must keep its status and figures but lose all three publish dates.
        /// </summary>
        [Fact]
        public async Task UnpublishedArticle_KeepsItsFundFigures_WithoutPublishDates()
        {
            using var host = await StartAsync();
            var article = Article(true);
            await RoyaltyFundsHost.SaveArticleAsync(host.App.Services, TestHost.ApplicationId, article, Actor);
            await LockAsync(host, article.Id);

            // The same model object is saved again, so IsPublish is the only change; its publish
            // dates are still set, so nulls on the fund can only come from the save path.
            article.IsPublish = false;
            await RoyaltyFundsHost.SaveArticleAsync(host.App.Services, TestHost.ApplicationId, article, Actor);

            var fund = await host.Get<IRoyaltyFundService>().FindByArticleAsync(TestHost.ApplicationId, article.Id);
            Assert.False(fund.ArticleIsPublish);
            Assert.Null(fund.ArticlePublishStartDate);
            Assert.Null(fund.ArticlePublishOnDate);
            Assert.Null(fund.ArticlePublishEndDate);
            Assert.Equal(2.5, fund.TotalRoyaltyCoefficient);
            Assert.Equal(500000, fund.TotalAmount);
            Assert.Equal(StatusEnum.Locked, fund.StatusObj);
        }

        /// <summary>
        /// A locked fund stays locked when the article is saved with IsHotFixed "true", and returns
        /// to Incomplete when it is saved with "false"; the locked TotalAmount survives both saves.
        /// </summary>
        [Fact]
        public async Task LockedFund_StaysLockedOnlyForAHotFix()
        {
            using var host = await StartAsync();
            var article = Article(true);
            await RoyaltyFundsHost.SaveArticleAsync(host.App.Services, TestHost.ApplicationId, article, Actor);
            await LockAsync(host, article.Id);

            // This replaces any metadata, so IsHotFixed is the only field that the save sees.
            article.MetadataContentObj = new List<MetadataValue> { new MetadataValue { FieldName = "IsHotFixed", FieldValues = "true" } };
            await RoyaltyFundsHost.SaveArticleAsync(host.App.Services, TestHost.ApplicationId, article, Actor);
            var hotFixed = await host.Get<IRoyaltyFundService>().FindByArticleAsync(TestHost.ApplicationId, article.Id);

            // Changes the value in place, so the next save sends the same single-entry list with
            // "false".
            article.MetadataContentObj[0].FieldValues = "false";
            await RoyaltyFundsHost.SaveArticleAsync(host.App.Services, TestHost.ApplicationId, article, Actor);
            var republished = await host.Get<IRoyaltyFundService>().FindByArticleAsync(TestHost.ApplicationId, article.Id);

            // hotFixed was read before the second save, so it holds the state after the "true"
            // save only.
            Assert.Equal(StatusEnum.Locked, hotFixed.StatusObj);
            Assert.Equal(StatusEnum.Incomplete, republished.StatusObj);
            Assert.Equal(500000, republished.TotalAmount);
        }

        /// <summary>
        /// Starts the app so that its hosted services run. The caller owns the returned host and
        /// disposes it with using.
        /// </summary>
        private static async Task<TestHost> StartAsync()
        {
            var host = new TestHost();
            await host.App.StartAsync();
            return host;
        }

        /// <summary>
        /// Rebuilds the fund id the same way as the first test, then patches the status to Locked
        /// with the 2.5 and 500000 figures that the other tests check.
        /// </summary>
        private static Task LockAsync(TestHost host, Guid articleId)
        {
            var fundId = GuidUtils.GenerateGuidFromString($"{TestHost.ApplicationId}-RoyaltyFundEntity-{articleId}");
            return host.Get<IRoyaltyFundService>().PatchUpdateAsync(TestHost.ApplicationId,
                new RoyaltyFundPatchUpdateRequest { Id = fundId, StatusObj = StatusEnum.Locked, TotalRoyaltyCoefficient = 2.5, TotalAmount = 500000 }, Actor);
        }

        /// <summary>
        /// Each call gives fresh random ids for the article, category and storyline, so articles
        /// from different calls never share a fund; start and on dates are equal, and the end date
        /// is one year later.
        /// </summary>
        private static ArticleBaseModel Article(bool isPublish) => new ArticleBaseModel
        {
            Id = Guid.NewGuid(),
            Title = "Khánh thành cầu mới",
            Type = "normal",
            IsPublish = isPublish,
            MainCategoryId = Guid.NewGuid(),
            MainCategoryName = "Thời sự",
            StorylineType = Guid.NewGuid(),
            StorylineTypeName = "Tin tức",
            Authors = new[] { An },
            PublishStartDate = new DateTime(2026, 12, 1, 8, 0, 0),
            PublishOnDate = new DateTime(2026, 12, 1, 8, 0, 0),
            PublishEndDate = new DateTime(2027, 12, 1, 8, 0, 0)
        };
    }
}
