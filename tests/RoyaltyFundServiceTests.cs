using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using Microsoft.Extensions.DependencyInjection;
using static GALREVAN.RoyaltyFundsMng.Tests.TestData;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    public class RoyaltyFundServiceTests
    {
        private static readonly Guid App = TestHost.ApplicationId;

        [Fact]
        public async Task Funds_AreListedPagedAndCounted_WithTheQueryFilters()
        {
            using var host = new TestHost();
            // The 300000 set here does not last. Saving the detail below brings the total to 2 ×
            // 100000 = 200000.
            var first = await SaveFundAsync(host, "Khánh thành cầu mới", x => x.TotalAmount = 300000);
            var second = await SaveFundAsync(host, "Mùa lúa chín", x =>
            {
                x.StatusObj = StatusEnum.Locked;
                x.ArticleType = "video";
                x.ArticleAuthors = new() { Binh };
                x.ArticlePublishStartDate = new DateTime(2026, 11, 1);
            });
            var third = await SaveFundAsync(host, "Giá vàng hôm nay");
            await SaveDetailAsync(host, first.Id, Guid.NewGuid(), 2);
            var service = host.Get<IRoyaltyFundService>();

            Task<int> Count(RoyaltyFundQueryModel query) => host.Get<IRoyaltyFundService>().GetCountAsync(App, query);
            Assert.Equal(3, await Count(new RoyaltyFundQueryModel()));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { StatusObj = StatusEnum.Locked }));
            // ExceptStatusObj leaves out the one locked fund.
            Assert.Equal(2, await Count(new RoyaltyFundQueryModel { ExceptStatusObj = StatusEnum.Locked }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { ArticleType = "video" }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { Author = "Trần Thị Bình" }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { ArticleMainCategoryId = third.ArticleMainCategoryId }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { StorylineTypeId = third.ArticleStorylineTypeId }));
            // Only the second fund was published before 15 Nov 2026.
            Assert.Equal(2, await Count(new RoyaltyFundQueryModel { PublishStartDate = new DateTime(2026, 11, 15) }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { PublishEndDate = new DateTime(2026, 11, 15) }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { FullTextSearch = "lúa" }));
            Assert.Equal(2, await Count(new RoyaltyFundQueryModel { ListTextSearch = new() { "cầu", "vàng" } }));
            Assert.Equal(2, await Count(new RoyaltyFundQueryModel { ListId = new() { first.Id, second.Id } }));
            Assert.Equal(1, await Count(new RoyaltyFundQueryModel { Id = third.Id }));

            // Sorted by amount, largest first, so the first fund's 200000 leads. 3 records at 2
            // per page give 2 pages.
            var page = await service.GetAllAsync(App, new RoyaltyFundQueryModel { PageSize = 2, Sort = "-TotalAmount" });
            Assert.Equal((3, 2, 2), (page.TotalRecords, page.TotalPages, page.NumberOfRecords));
            Assert.Equal("Khánh thành cầu mới", page.Content.First().ArticleTitle);
            Assert.Equal(2, page.Content.First().TotalRoyaltyCoefficient);
            Assert.Equal(200000, page.Content.First().TotalAmount);
            // Details are loaded only when GetDetails is set.
            Assert.Null(page.Content.First().RoyaltyFundDetails);
            var latest = await host.Get<IRoyaltyFundService>().GetAllAsync(App, new RoyaltyFundQueryModel { PageSize = 1 });
            // The first fund was saved first, yet it leads the default order. Its detail was saved
            // after all three funds.
            Assert.Equal("Khánh thành cầu mới", Assert.Single(latest.Content).ArticleTitle);

            var withDetails = await host.Get<IRoyaltyFundService>().ListAllAsync(App, new RoyaltyFundQueryModel { GetDetails = true, ListId = new() { first.Id } });
            Assert.Equal(2, Assert.Single(Assert.Single(withDetails).RoyaltyFundDetails).RoyaltyCoefficient);
        }

        [Fact]
        public async Task Fund_IsFoundByIdAndByArticle_OrNull()
        {
            using var host = new TestHost();
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới");
            var service = host.Get<IRoyaltyFundService>();

            Assert.Equal("Khánh thành cầu mới", (await service.FindAsync(App, fund.Id)).ArticleTitle);
            Assert.Equal(fund.Id, (await host.Get<IRoyaltyFundService>().FindByArticleAsync(App, fund.ArticleId)).Id);
            Assert.Null(await host.Get<IRoyaltyFundService>().FindAsync(App, Guid.NewGuid()));
            Assert.Null(await host.Get<IRoyaltyFundService>().FindByArticleAsync(App, Guid.NewGuid()));
        }

        [Fact]
        public async Task Fund_IsSavedWithItsDetails_AndPatchSetsEveryDetailsParentStatus()
        {
            using var host = new TestHost();
            var fundId = Guid.NewGuid();
            // The id is fixed beforehand so each detail can name it as ParentId.
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới", x =>
            {
                x.Id = fundId;
                x.RoyaltyFundDetails = new()
                {
                    new() { ParentId = fundId, ArticleTitle = x.ArticleTitle, Author = An, RoyaltyCoefficient = 1, CreatedOnDate = DateTime.UtcNow },
                    new() { ParentId = fundId, ArticleTitle = x.ArticleTitle, Author = Binh, RoyaltyCoefficient = 2, CreatedOnDate = DateTime.UtcNow }
                };
            });
            Assert.Equal(2, fund.RoyaltyFundDetails.Count);

            var patched = await host.Get<IRoyaltyFundService>().PatchUpdateAsync(App,
                new RoyaltyFundPatchUpdateRequest { Id = fundId, ArticleTitle = "Cầu mới thông xe", StatusObj = StatusEnum.Locked }, Actor);

            Assert.Equal("Cầu mới thông xe", patched.ArticleTitle);
            // Fields missing from the patch request keep their saved values.
            Assert.Equal("Thời sự", patched.ArticleMainCategoryName);
            Assert.Equal(StatusEnum.Locked, patched.StatusObj);
            // The new status is copied to every detail's ParentStatusObj.
            Assert.All(patched.RoyaltyFundDetails, x => Assert.Equal(StatusEnum.Locked, x.ParentStatusObj));
        }

        [Fact]
        public async Task Detail_IsAddedReadAndUpdated_TheTotalsOverTheLatestDetailOfEachType()
        {
            using var host = new TestHost();
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới");
            var (news, post) = (Guid.NewGuid(), Guid.NewGuid());
            var firstNews = await SaveDetailAsync(host, fund.Id, news, 1);
            await SaveDetailAsync(host, fund.Id, news, 2);
            await SaveDetailAsync(host, fund.Id, post, 3);
            var added = await host.Get<IRoyaltyFundService>().FindAsync(App, fund.Id);

            var update = new RoyaltyFundDetailUpdateRequestModel { Id = firstNews.Id, ParentId = fund.Id, Author = An, RoyaltyTypeId = news, RoyaltyCoefficient = 4, TotalAmount = 400000 };
            await host.Get<IRoyaltyFundService>().SaveDetailAsync(App, fund.Id, update, Actor);
            var updated = await host.Get<IRoyaltyFundService>().FindAsync(App, fund.Id);
            var read = await host.Get<IRoyaltyFundService>().GetDetailAsync(App, fund.Id, firstNews.Id);

            // Only the latest detail of each type counts: news 2 + post 3 = 5, not 1 + 2 + 3 = 6.
            Assert.Equal((5, 500000), (added.TotalRoyaltyCoefficient, added.TotalAmount));
            Assert.Equal(Actor.UserId, firstNews.CreatedByUserId);
            // Updating the older news detail to 4 gives 4 + 3 = 7, so the updated detail is now
            // the one counted for news.
            Assert.Equal((7, 700000), (updated.TotalRoyaltyCoefficient, updated.TotalAmount));
            Assert.Equal(4, read.RoyaltyCoefficient);
            // The update changes a detail in place, and all three details are kept.
            Assert.Equal(3, updated.RoyaltyFundDetails.Count);
        }

        [Fact]
        public async Task SaveDetail_RefusesAnUnknownFund_AnUnknownDetail_AndAnUpdateByAnotherUser()
        {
            using var host = new TestHost();
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới");
            var detail = await SaveDetailAsync(host, fund.Id, Guid.NewGuid(), 1);
            var other = new RequestUser { UserId = Guid.NewGuid() };

            Task Save(Guid fundId, Guid detailId, RequestUser actor) => host.Get<IRoyaltyFundService>()
                .SaveDetailAsync(App, fundId, new RoyaltyFundDetailUpdateRequestModel { Id = detailId, ParentId = fundId, Author = An }, actor);

            // The fund is checked first: an unknown fund fails even with an empty detail id.
            Assert.Equal("RoyaltyFundNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => Save(Guid.NewGuid(), Guid.Empty, Actor))).Message);
            // A detail id that is not under this fund is refused.
            Assert.Equal("RoyaltyFundDetailNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => Save(fund.Id, Guid.NewGuid(), Actor))).Message);
            // Only the creator may update a detail, and SaveDetailAsync creates it as Actor.
            Assert.Equal("NotPermitUpdateRoyaltyFundDetail", (await Assert.ThrowsAsync<ArgumentException>(() => Save(fund.Id, detail.Id, other))).Message);
        }

        [Fact]
        public async Task DeleteDetail_ComputesTheTotalsAgain_OnlyForItsCreatorAndItsFund()
        {
            using var host = new TestHost();
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới");
            var news = Guid.NewGuid();
            await SaveDetailAsync(host, fund.Id, news, 1);
            var latest = await SaveDetailAsync(host, fund.Id, news, 2);
            var otherFund = await SaveFundAsync(host, "Mùa lúa chín");

            Task Delete(Guid fundId, RequestUser actor) => host.Get<IRoyaltyFundService>().DeleteDetailAsync(App, fundId, latest.Id, actor);
            // Only the detail's creator may delete it.
            Assert.Equal("NotPermitDeleteRoyaltyFundDetail", (await Assert.ThrowsAsync<ArgumentException>(() => Delete(fund.Id, new RequestUser { UserId = Guid.NewGuid() }))).Message);
            // The detail is looked up within the given fund, so its id under another fund is not
            // found.
            Assert.Equal("RoyaltyFundDetailNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => Delete(otherFund.Id, Actor))).Message);
            // The failed calls left the detail in place.
            Assert.NotNull(await host.Get<IRoyaltyFundService>().GetDetailAsync(App, fund.Id, latest.Id));
            var left = await host.Get<IRoyaltyFundService>().DeleteDetailAsync(App, fund.Id, latest.Id, Actor);
            var found = await host.Get<IRoyaltyFundService>().FindAsync(App, fund.Id);

            // The call returns the details left in the fund.
            Assert.Equal(1, Assert.Single(left).RoyaltyCoefficient);
            // With the latest news detail gone, the older one counts again: 1 and 100000.
            Assert.Equal((1, 100000), (found.TotalRoyaltyCoefficient, found.TotalAmount));
        }

        [Fact]
        public async Task Statistics_HaveARowPerFundWithDetails_ACoefficientPerTypeScoring_AndPageViews()
        {
            using var host = new TestHost();
            var types = await RoyaltyTypesAsync(host);
            // Two authors, so the statistics row joins their names with ", ".
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới", x => x.ArticleAuthors = new() { An, Binh });
            await SaveFundAsync(host, "Không có nhuận bút");
            await SaveDetailAsync(host, fund.Id, types[0], 1);
            await SaveDetailAsync(host, fund.Id, types[0], 2);
            var other = await SaveDetailAsync(host, fund.Id, types[1], 3);
            var articles = host.App.Services.GetRequiredService<InMemoryArticleRepository>();
            // The article is registered as well as its page views.
            articles.Articles[fund.ArticleId] = new ArticleBaseModel { Id = fund.ArticleId };
            articles.PageViews[fund.ArticleId] = 1234;

            var statistics = await host.Get<IRoyaltyFundService>().GetAllDetailAsync(App, new RoyaltyFundQueryModel());
            var firstPage = await host.Get<IRoyaltyFundService>().GetAllDetailAsync(App, new RoyaltyFundQueryModel { PageSize = 1 });
            // Each SaveDetailAsync call gives its detail a new department group. Filtering by this
            // one keeps only the types[1] coefficient.
            var inGroup = await host.Get<IRoyaltyFundService>().GetAllDetailAsync(App, new RoyaltyFundQueryModel { DepartmentGroupId = other.DepartmentGroupId });

            // The fund without details gets no row.
            var row = Assert.Single(statistics.Content);
            Assert.Equal("Nguyễn Văn An, Trần Thị Bình", row.Author);
            Assert.Equal((2, 2, 1), (firstPage.TotalRecords, firstPage.TotalPages, firstPage.NumberOfRecords));
            Assert.Equal(1234, row.ViewCount);
            Assert.Equal(5, row.TotalCoefficient);
            // One value per type-scoring category, in list order. types[0] shows its latest 2,
            // types[1] shows 3, and the unused third is null. The total 5 sums the same latest
            // values.
            Assert.Equal(new double?[] { 2, 3, null }, row.RoyaltyTypeStatics.Select(x => x.CoefficientValue));
            Assert.Equal(new double?[] { null, 3, null }, Assert.Single(inGroup.Content).RoyaltyTypeStatics.Select(x => x.CoefficientValue));
        }
    }
}
