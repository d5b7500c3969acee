// Stand-in for GALREVAN's NewsMng module and its ExtendBusiness (a sibling module, not part of this one): the article
// model, the after-saved interceptor contract, the article repositories that the module calls, held in memory with
// the articles and page views that the host hands them, and StripHtml.
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.Portal.Common;

namespace GALREVAN.NewsMng.Business.Models
{
    public class ArticleBaseModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public bool? IsPublish { get; set; }
        public Guid? MainCategoryId { get; set; }
        public string MainCategoryName { get; set; }
        public Guid? StorylineType { get; set; }
        public string StorylineTypeName { get; set; }
        public IEnumerable<Author> Authors { get; set; }
        public List<string> LabelsObjs { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
        public DateTime? PublishOnDate { get; set; }
        public List<MetadataValue> MetadataContentObj { get; set; }
    }
}

namespace GALREVAN.NewsMng.Business
{
    /// <summary>
    /// Called by NewsMng, in Order, after an article is saved
    /// </summary>
    public interface IArticleAfterSavedInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId, ArticleBaseModel oldNodeEntity, ArticleBaseModel updatedNodeEntity, RequestUser actor);
    }

    public interface IArticleRepository
    {
        Task<IEnumerable<ArticleBaseModel>> ListByIdsAsync(Guid applicationId, List<Guid> ids);
    }

    /// <summary>
    /// The articles and their page views, as the host hands them
    /// </summary>
    public class InMemoryArticleRepository : IArticleRepository, IArticleExtendRepository
    {
        public ConcurrentDictionary<Guid, ArticleBaseModel> Articles { get; } = new();

        public ConcurrentDictionary<Guid, int> PageViews { get; } = new();

        public Task<IEnumerable<ArticleBaseModel>> ListByIdsAsync(Guid applicationId, List<Guid> ids)
        {
            return Task.FromResult(ids.Where(Articles.ContainsKey).Select(x => Articles[x]));
        }

        public Task<List<ArticleViewPage>> GetArticlePageView(Guid applicationId, List<ArticleBaseModel> articles)
        {
            return Task.FromResult(articles.Select(x => new ArticleViewPage { ArticleId = x.Id, PageView = PageViews.GetValueOrDefault(x.Id) }).ToList());
        }
    }
}

namespace GALREVAN.NewsMng.Business.Helpers
{
    public static class StringHelpers
    {
        public static string StripHtml(this string input)
        {
            return WebUtility.HtmlDecode(Regex.Replace(input ?? string.Empty, "<[^>]*>", string.Empty));
        }
    }
}

namespace GALREVAN.NewsMng.ExtendBusiness.ArticleExtend
{
    public interface IArticleExtendRepository
    {
        Task<List<ArticleViewPage>> GetArticlePageView(Guid applicationId, List<ArticleBaseModel> articles);
    }
}

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ArticleViewPage
    {
        public Guid ArticleId { get; set; }
        public int PageView { get; set; }
    }
}
