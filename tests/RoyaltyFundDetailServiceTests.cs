/*
 * The detail service is tested directly on entities built by Detail: filters and paging in the
 * first test, hiding of redone details in the second, and save, update and delete in the third.
 * Detail puts each record on the static Fund id with author An and shared group and standard-type
 * names. A lambda then changes fields, so counts differ only on what a test changed.
 */
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using static GALREVAN.RoyaltyFundsMng.Tests.TestData;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    public class RoyaltyFundDetailServiceTests
    {
        private static readonly Guid App = TestHost.ApplicationId;
        private static readonly Guid Fund = Guid.NewGuid();

        [Fact]
        public async Task Details_AreQueried_WithTheirFilters()
        {
            using var host = new TestHost();
            var group = Guid.NewGuid();
            var standard = Guid.NewGuid();
            // The assertion on saved[1] expects the batch save to return details in input order.
            var saved = (await host.Get<IRoyaltyFundDetailService>().SaveAsync(App, new[]
            {
                Detail("Khánh thành cầu mới", x => { x.DepartmentGroupId = group; x.ParentStatusObj = StatusEnum.Locked; }),
                Detail("Mùa lúa chín", x => { x.Author = Binh; x.LastModifiedOnDate = new DateTime(2026, 12, 2); x.RoyaltyTypeName = "Ảnh"; x.StandardRoyaltyTypeId = standard; }),
                Detail("Giá vàng hôm nay", x => { x.ParentId = Guid.NewGuid(); x.ArticleType = "video"; x.CreatedOnDate = new DateTime(2026, 11, 1); })
            }, Actor.UserId)).ToList();
            var service = host.Get<IRoyaltyFundDetailService>();

            // Each count resolves a fresh scoped service, as a new request would.
            Task<int> Count(RoyaltyFundDetailQueryModel query) => host.Get<IRoyaltyFundDetailService>().GetCountAsync(App, query);
            Assert.Equal(2, await Count(new RoyaltyFundDetailQueryModel { ParentId = Fund }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { ParentStatus = StatusEnum.Locked }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { AuthorName = "Trần Thị Bình" }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { AuthorId = Binh.AuthorId }));
            // Matching ignores case: the lower-case an nguyên finds An's pseudonym on the first
            // and third details.
            Assert.Equal(2, await Count(new RoyaltyFundDetailQueryModel { AuthorPseudonym = "an nguyên" }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { DepartmentGroupId = group }));
            // Names shared by all three Detail defaults match every record, whatever its parent.
            Assert.Equal(3, await Count(new RoyaltyFundDetailQueryModel { DepartmentGroupName = "Ban Thời sự" }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { RoyaltyTypeName = "Ảnh" }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { StandardRoyaltyTypeId = standard }));
            Assert.Equal(3, await Count(new RoyaltyFundDetailQueryModel { StandardRoyaltyTypeName = "Tin thường" }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { ArticleTitle = "Mùa lúa chín" }));
            // A detail matches when its title equals any entry in the list.
            Assert.Equal(2, await Count(new RoyaltyFundDetailQueryModel { ArticleTitles = new() { "Mùa lúa chín", "Giá vàng hôm nay" } }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { ArticleType = "video" }));
            // Only the third detail was created before the cut-off, so Fromdate gives 2 and Todate
            // gives 1.
            Assert.Equal(2, await Count(new RoyaltyFundDetailQueryModel { Fromdate = new DateTime(2026, 11, 15) }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { Todate = new DateTime(2026, 11, 15) }));
            Assert.Equal(1, await Count(new RoyaltyFundDetailQueryModel { FullTextSearch = "VÀNG" }));
            // Any term is enough: cầu matches the first title and Bình matches the second detail's
            // author, 2 in all.
            Assert.Equal(2, await Count(new RoyaltyFundDetailQueryModel { ListTextSearch = new() { "cầu", "Bình" } }));

            // Sorted by title the records fall Giá, Khánh, Mùa. At two per page, 3 records give 2
            // pages, and page 2 holds only the third.
            var page = await service.GetAllAsync(App, new RoyaltyFundDetailQueryModel { PageSize = 2, CurrentPage = 2, Sort = "ArticleTitle" });
            Assert.Equal((3, 2, "Mùa lúa chín"), (page.TotalRecords, page.TotalPages, Assert.Single(page.Content).ArticleTitle));
            // Without Sort, the default order is expected to put the Binh detail first.
            Assert.Equal("Mùa lúa chín", Assert.Single((await host.Get<IRoyaltyFundDetailService>().GetAllAsync(App, new RoyaltyFundDetailQueryModel { PageSize = 1 })).Content).ArticleTitle);
            Assert.Equal(2, (await host.Get<IRoyaltyFundDetailService>().ListAllAsync(App, new RoyaltyFundDetailQueryModel { ParentId = Fund })).Count());
            Assert.Equal(2, (await host.Get<IRoyaltyFundDetailService>().ListByParentId(App, Fund)).Count);
            Assert.Equal("Trần Thị Bình", (await host.Get<IRoyaltyFundDetailService>().FindAsync(App, saved[1].Id)).Author.AuthorName);
        }

        [Fact]
        public async Task DetailRedoneByAnother_IsLeftOut_UnlessIsGetAll()
        {
            using var host = new TestHost();
            var first = Detail("Khánh thành cầu mới");
            first.Id = Guid.NewGuid();
            // The second detail redoes the first: IsAgain marks it, and Ref holds the first one's
            // id as a string. That is why first gets its Id before saving.
            await host.Get<IRoyaltyFundDetailService>().SaveAsync(App, new[] { first, Detail("Khánh thành cầu mới", x => { x.IsAgain = true; x.Ref = first.Id.ToString(); }) }, Actor.UserId);

            var current = await host.Get<IRoyaltyFundDetailService>().ListAllAsync(App, new RoyaltyFundDetailQueryModel { ParentId = Fund });
            var all = await host.Get<IRoyaltyFundDetailService>().GetCountAsync(App, new RoyaltyFundDetailQueryModel { ParentId = Fund, IsGetAll = true });

            // A plain query hides the detail that a redo points to and keeps only the redo.
            Assert.True(Assert.Single(current).IsAgain);
            // IsGetAll brings the replaced detail back into the count.
            Assert.Equal(2, all);
        }

        [Fact]
        public async Task Details_AreSavedAndDeleted()
        {
            using var host = new TestHost();
            var saved = await host.Get<IRoyaltyFundDetailService>().SaveAsync(App, Detail("Khánh thành cầu mới"), Actor.UserId);
            // Reusing saved.Id makes the second save an update of the same record, not a new one.
            var changed = Detail("Khánh thành cầu mới", x => { x.Id = saved.Id; x.RoyaltyCoefficient = 3; });
            await host.Get<IRoyaltyFundDetailService>().SaveAsync(App, changed, Actor.UserId);
            var found = await host.Get<IRoyaltyFundDetailService>().FindAsync(App, saved.Id);

            var deleted = await host.Get<IRoyaltyFundDetailService>().DeleteAsync(App, saved.Id);

            Assert.Equal(3, found.RoyaltyCoefficient);
            Assert.Equal(saved.Id, deleted.Id);
            Assert.Empty(await host.Get<IRoyaltyFundDetailService>().ListByParentId(App, Fund));
            // Deleting an id that no longer exists throws ArgumentException with the message
            // RoyaltyFundNotFound.
            Assert.Equal("RoyaltyFundNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => host.Get<IRoyaltyFundDetailService>().DeleteAsync(App, saved.Id))).Message);
        }

        private static RoyaltyFundDetailEntity Detail(string title, Action<RoyaltyFundDetailEntity> change = null)
        {
            var detail = new RoyaltyFundDetailEntity
            {
                ParentId = Fund,
                ArticleId = Guid.NewGuid(),
                ArticleTitle = title,
                ArticleType = "normal",
                Author = An,
                RoyaltyCoefficient = 1,
                TotalAmount = 100000,
                RoyaltyTypeId = Guid.NewGuid(),
                RoyaltyTypeName = "Tin",
                StandardRoyaltyTypeId = Guid.NewGuid(),
                StandardRoyaltyTypeName = "Tin thường",
                DepartmentGroupId = Guid.NewGuid(),
                DepartmentGroupName = "Ban Thời sự",
                CreatedOnDate = new DateTime(2026, 12, 1, 9, 0, 0)
            };
            // change runs after the defaults, so a caller can override any of them, Id and
            // ParentId included.
            change?.Invoke(detail);
            return detail;
        }
    }
}
