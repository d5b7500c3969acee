/*
 * Each test builds its own TestHost, seeds funds and details through TestData, and reads the
 * returned workbook back with ClosedXML. Before each call, Busy puts a placeholder under the
 * export's working-copy name. Each test then checks that the placeholder still reads busy, so the
 * export must leave a copy held by another request alone. Read requires the trial-version sheet to
 * come last and returns the first sheet. Row turns a row into doubles and strings, so a whole row
 * compares in one Assert.Equal.
 */
using ClosedXML.Excel;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.RoyaltyFundsMng.Business.ExportService;
using GALREVAN.RoyaltyFundsMng.Business.ImportRoyaltyStandardService;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using static GALREVAN.RoyaltyFundsMng.Tests.TestData;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    /// <summary>
    /// Workbooks read back as a person opening them would see them; the licence stays unregistered
    /// </summary>
    public class ExcelTests
    {
        /// <summary>
        /// TestHost.ApplicationId is one static Guid for the whole run, so tests stay apart only
        /// because each host has its own SQLite file.
        /// </summary>
        private static readonly Guid App = TestHost.ApplicationId;

        [Fact]
        public async Task FundList_IsExported_ARowPerFund()
        {
            using var host = new TestHost();
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới");
            await SaveFundAsync(host, "Mùa lúa chín", x => x.ArticleMainCategoryName = "Xã hội");
            await SaveDetailAsync(host, fund.Id, Guid.NewGuid(), 2);
            // The placeholder is written before the export runs, so the export finds its
            // working-copy name already taken.
            var busy = Busy(host, "Virtual_ExportRoyaltyFunds.xlsx");

            var sheet = Read(await host.Get<IExportRoyaltyFundService>().ExportRoyaltyFunds(App, new RoyaltyFundQueryModel()));

            Assert.Equal("Tổng hệ số", sheet.Cell("D1").GetString());
            // The one detail has coefficient 2, and SaveDetailAsync sets its amount to 2 × 100000,
            // so the row shows 2.0 and 200000.0. These come back as doubles because Row reads
            // numbers with GetNumber.
            Assert.Equal(new object[] { 1.0, "Khánh thành cầu mới", "Thời sự", 2.0, 200000.0, "01/12/2026" }, Row(sheet, 2, 6));
            // The second fund has no details, so both of its totals are zero rather than blank.
            Assert.Equal(new object[] { 2.0, "Mùa lúa chín", "Xã hội", 0.0, 0.0, "01/12/2026" }, Row(sheet, 3, 6));
            Assert.Equal("busy", File.ReadAllText(busy));
        }

        [Fact]
        public async Task Statistics_AreExported_WithAColumnPerTypeScoring()
        {
            using var host = new TestHost();
            // The test needs at least two type-scoring categories from the host, and their list
            // order sets the order of the per-type columns.
            var types = await RoyaltyTypesAsync(host);
            var first = await SaveFundAsync(host, "<b>Khánh thành</b> cầu mới");
            var second = await SaveFundAsync(host, "Mùa lúa chín");
            await SaveDetailAsync(host, second.Id, types[1], 3);
            await SaveDetailAsync(host, first.Id, types[0], 2);
            var export = host.Get<IExportRoyaltyFundService>();
            var busy = new[] { Busy(host, "Virtual_ExportRoyaltyFundsStatistics.xlsx"), Busy(host, "Virtual_ExportRoyaltyFundsStatisticsDate.xlsx") };

            var statistics = Read(await export.ExportRoyaltyFundStatistics(App, new RoyaltyFundQueryModel()));
            var byDate = Read(await host.Get<IExportRoyaltyFundService>().ExportRoyaltyFundStatisticsDate(App, new RoyaltyFundQueryModel()));

            Assert.Equal(new object[] { "Tổng hệ số", "Thành tiền", "Tin", "Bài", "Ảnh bài viết" }, Row(statistics, 1, 11).Skip(6));
            // The fixed 08:00 local publish time is taken to UTC and then moved seven hours on. On
            // a UTC machine that gives 15:00, and on a UTC+7 machine 08:00.
            var published = new DateTime(2026, 12, 1, 8, 0, 0).ToUniversalTime().AddHours(7).ToString("HH:mm dd/MM/yyyy");
            // The total coefficient and amount in G and H are numbers, while column F and the
            // per-type cells hold text.
            Assert.Equal(new object[] { "Khánh thành cầu mới", "Thời sự", "Nguyễn Văn An", "Tin tức", published, "0", 2.0, 200000.0, "2", "0", "0" }, Row(statistics, 2, 11));
            Assert.Equal(new object[] { 3.0, 300000.0, "0", "3", "0" }, Row(statistics, 3, 11).Skip(6));
            Assert.True(statistics.Cell("I1").Style.Font.Bold);
            // The by-date sheet has no amount column, so its per-type columns start at F, right
            // after the total in E.
            Assert.Equal(new object[] { "Tổng hệ số", "Tin", "Bài", "Ảnh bài viết" }, Row(byDate, 1, 8).Skip(4));
            Assert.Equal(new object[] { "Khánh thành cầu mới", "Thời sự", "Nguyễn Văn An", "01/12/2026", "2", "2", "0", "0" }, Row(byDate, 2, 8));
            // G is the second type column and holds the second fund's coefficient of 3.
            Assert.Equal("3", byDate.Cell("G3").GetString());
            Assert.All(busy, x => Assert.Equal("busy", File.ReadAllText(x)));
        }

        [Fact]
        public async Task StandardRoyaltyDetails_AreExported_WithTheirAmountInDong()
        {
            using var host = new TestHost();
            var fund = await SaveFundAsync(host, "Khánh thành cầu mới");
            await SaveDetailAsync(host, fund.Id, Guid.NewGuid(), 2);
            await SaveDetailAsync(host, fund.Id, Guid.NewGuid(), 3, Binh);
            // This third detail goes through the fund service with no author and no coefficient,
            // so it shows that such a row still exports.
            await host.Get<IRoyaltyFundService>().SaveDetailAsync(App, fund.Id, new RoyaltyFundDetailUpdateRequestModel { ParentId = fund.Id, ArticleTitle = "Khánh thành cầu mới" }, Actor);
            var busy = Busy(host, "Virtual_ExportRoyaltyFundsStatisticsForStandardRoyalty.xlsx");

            var sheet = Read(await host.Get<IExportRoyaltyFundDetailService>().ExportRoyaltyFundDetailStatistics(App, new RoyaltyFundDetailQueryModel { ParentId = fund.Id }));

            // The date column is expected to hold the current UTC day with one space on each side,
            // not the fund's fixed publish day.
            var today = DateTime.UtcNow.ToString(" dd/MM/yyyy ");
            Assert.Equal(new object[] { "Khánh thành cầu mới", "Tin thường", "Nguyễn Văn An", today, "Tin", 2.0, 200000.0 }, Row(sheet, 2, 7));
            Assert.Equal("Trần Thị Bình", sheet.Cell("C3").GetString());
            Assert.Equal("#,##0 [$đ]", sheet.Cell("G3").Style.NumberFormat.Format);
            // The detail without an author still gets its own row, with an empty author cell.
            Assert.Equal(("Khánh thành cầu mới", ""), (sheet.Cell("A4").GetString(), sheet.Cell("C4").GetString()));
            Assert.Equal("busy", File.ReadAllText(busy));
        }

        [Fact]
        public async Task RoyaltyStandards_AreImported_SkippingCodesInUse()
        {
            using var host = new TestHost();
            var categories = host.Get<IBaseCategoryService>();
            // A category with code tin-ngan already exists, so the sheet's tin-ngan row has to be
            // skipped.
            await categories.UpdateAsync(App, "royalty-standard", Guid.NewGuid(), new BaseCategoryEntity { Code = "tin-ngan", Name = "Tin ngắn" }, Actor.UserId);
            var file = Path.Combine(host.WebRoot, "import.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet();
                sheet.Cell("A1").InsertData(new[]
                {
                    new object[] { "Mã", "Tên", "Hệ số thấp nhất", "Hệ số cao nhất", "Mã thể loại tin" },
                    new object[] { "phong-su-dai", "Phóng sự dài", 1.5, 3, "phong-su" },
                    new object[] { "tin-ngan", "Tin ngắn", 0.5, 1, "tin-tuc" },
                    new object[] { "anh-le", "Ảnh lẻ", 0.2, 0.4, "anh" },
                    new object[] { "bai-ngan", "Bài ngắn", null, 1, "tin-tuc" }
                });
                workbook.SaveAs(file);
            }

            var imported = await host.Get<IImportRoyaltyStandardService>().ImportExcel(App, file, "royalty-standard");

            // Only codes not already in use come back, in sheet order. The final count, one
            // existing plus three imported, shows that tin-ngan was not added again.
            Assert.Equal(new[] { "phong-su-dai", "anh-le", "bai-ngan" }, imported.Select(x => x.Code));
            var metadata = imported[0].MetadataContentObjs.ToDictionary(x => x.FieldName, x => x.FieldValues);
            Assert.Equal("9a1e7c44-2b6d-4e0f-8d3a-1c5b9e7f4d02", metadata["StoryLineType"]);
            // Both prices scale the row's coefficients by the same factor: 1.5 gives 351000 and 3
            // gives 702000, each checked to within 1.
            Assert.Equal(351000, double.Parse(metadata["MinPrice"]), 1.0);
            Assert.Equal(702000, double.Parse(metadata["MaxPrice"]), 1.0);
            Assert.Equal(Guid.Empty.ToString(), imported[1].MetadataContentObjs[0].FieldValues);
            // The empty lowest-coefficient cell of bai-ngan reads as 0, and the row is imported
            // rather than rejected.
            Assert.Equal("0", imported[2].MetadataContentObjs[1].FieldValues);
            Assert.Equal(4, (await categories.ListAllAsync(App, "royalty-standard")).Count());
        }

        [Fact]
        public async Task ImportTemplate_IsDownloaded_WithTheTrialVersionSheetLast()
        {
            using var host = new TestHost();
            var busy = Busy(host, "Virtual_Template_Import_HeSo_NhuanBut.xlsx");

            using var workbook = new XLWorkbook(await host.Get<IImportRoyaltyStandardService>().DownloadTemplateExcel());

            Assert.Equal(new object[] { "Mã", "Tên", "Hệ số thấp nhất", "Hệ số cao nhất", "Mã thể loại tin" }, Row(workbook.Worksheet(1), 1, 5));
            Assert.Equal(2, workbook.Worksheets.Count);
            Assert.Equal("Created with a trial version of Syncfusion Essential XlsIO", workbook.Worksheet(2).Cell("A1").GetString());
            Assert.Equal("busy", File.ReadAllText(busy));
        }

        /// <summary>
        /// The working copy of another request of the same export, still in use
        /// </summary>
        private static string Busy(TestHost host, string name)
        {
            var file = Path.Combine(host.WebRoot, "ExcelTemplate", name);
            File.WriteAllText(file, "busy");
            return file;
        }

        /// <summary>
        /// The data sheet of an exported workbook, which carries the trial-version sheet after it
        /// </summary>
        private static IXLWorksheet Read(MemoryStream stream)
        {
            var workbook = new XLWorkbook(stream);
            // Every workbook is expected to end with the trial-version sheet, so the data is
            // always taken from sheet 1.
            Assert.Equal("Created with a trial version of Syncfusion Essential XlsIO", workbook.Worksheets.Last().Cell("A1").GetString());
            return workbook.Worksheet(1);
        }

        private static object[] Row(IXLWorksheet sheet, int row, int columns)
        {
            // Columns are 1-based. A numeric cell becomes a double and any other value becomes its
            // string form, which is why the expected arrays mix the two.
            return Enumerable.Range(1, columns)
                .Select(x => sheet.Cell(row, x).Value)
                .Select(x => x.IsNumber ? (object)x.GetNumber() : x.ToString())
                .ToArray();
        }
    }
}
