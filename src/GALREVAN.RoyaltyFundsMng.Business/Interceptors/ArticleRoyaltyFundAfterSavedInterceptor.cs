/*
 * Keeps an article's royalty fund record in step with the article after it is saved. Intercept
 * does not do the work itself: it queues InterceptJob as a Hangfire background job with the
 * updated article, so the fund is written after the save call has returned. In the job, a
 * published article gets a fund upserted from its current fields, keeping any existing totals and
 * details. An unpublished article only updates a fund that already exists, clearing its publish
 * flag and dates. Both paths read and write through the injected fund service.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Hangfire;
using Newtonsoft.Json;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata.Extensions;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;

namespace GALREVAN.RoyaltyFundsMng.Business.Interceptors;

public class ArticleRoyaltyFundAfterSavedInterceptor : IArticleAfterSavedInterceptor
{
    /// <summary>
    /// Used by both paths to look up a fund by application and article, and to save the rebuilt
    /// request model.
    /// </summary>
    private readonly IRoyaltyFundService _royaltyFundService;
    public int Order { get; set; } = 5;

    public ArticleRoyaltyFundAfterSavedInterceptor(IRoyaltyFundService royaltyFundService)
    {
        _royaltyFundService = royaltyFundService;
    }

    /// <summary>
    /// Entry point run by the background job. It returns without doing anything when the article is
    /// null or its IsPublish flag has no value. Otherwise it branches on that flag.
    /// </summary>
    public async Task InterceptJob(Guid applicationId, ArticleBaseModel articleBaseModel, RequestUser actor)
    {
        if (articleBaseModel == null || !articleBaseModel.IsPublish.HasValue)
        {
            return;
        }

        if (articleBaseModel.IsPublish.Value)
        {
            await HandlePublishedArticle(applicationId, articleBaseModel, actor);
        }
        else
        {
            await HandleUnpublishedArticle(applicationId, articleBaseModel, actor);
        }
    }

    /// <summary>
    /// Builds a full update model from the article's current fields and saves it, whether or not a
    /// fund already exists for the article.
    /// </summary>
    private async Task HandlePublishedArticle(Guid applicationId, ArticleBaseModel articleBaseModel, RequestUser actor)
    {
        // The id comes from a fixed string of application id, entity type name and article id.
        // Saving the same article again in the same application therefore always produces the same
        // fund id.
        var royaltyFundId = GuidUtils.GenerateGuidFromString($"{applicationId}-{nameof(RoyaltyFundEntity)}-{articleBaseModel.Id}");
        var existedRoyaltyFund = await _royaltyFundService.FindByArticleAsync(applicationId, articleBaseModel.Id);

        // Counts as a hot fix only if the article has metadata and its IsHotFixed field parses as
        // true. A missing field or text such as "yes" fails bool.TryParse and gives false.
        bool isHotFix = articleBaseModel.MetadataContentObj != null && articleBaseModel.MetadataContentObj.Any()
                && bool.TryParse(articleBaseModel.MetadataContentObj.GetMetaFieldValue(nameof(RoyaltyFundEntity.IsHotFixed)), out var isHotFixed) && isHotFixed;

        // Totals, details and metadata carry over from an existing fund, or start at 0 and empty
        // lists. The status stays Locked only for a fund that is already Locked and is a hot fix.
        // Any other case, including a new fund or a Locked fund without the flag, resets to
        // Incomplete.
        var royaltyFundUpdateRequestModel = new RoyaltyFundUpdateRequestModel
        {
            Id = royaltyFundId,
            ArticleId = articleBaseModel.Id,
            ArticleTitle = articleBaseModel.Title,
            ArticleMainCategoryId = articleBaseModel.MainCategoryId,
            ArticleMainCategoryName = articleBaseModel.MainCategoryName,
            ArticleStorylineTypeId = articleBaseModel.StorylineType,
            ArticleStorylineTypeName = articleBaseModel.StorylineTypeName,
            ArticleAuthors = articleBaseModel.Authors?.ToList(),
            ArticleIsPublish = true,
            ArticleType = articleBaseModel.Type,
            ArticleLabelsObj = JsonConvert.SerializeObject(articleBaseModel.LabelsObjs),
            ArticlePublishStartDate = articleBaseModel.PublishStartDate,
            ArticlePublishEndDate = articleBaseModel.PublishEndDate,
            ArticlePublishOnDate = articleBaseModel.PublishOnDate,
            TotalAmount = existedRoyaltyFund?.TotalAmount ?? 0,
            TotalRoyaltyCoefficient = existedRoyaltyFund?.TotalRoyaltyCoefficient ?? 0,
            StatusObj = existedRoyaltyFund?.StatusObj == StatusEnum.Locked && isHotFix ? existedRoyaltyFund.StatusObj : StatusEnum.Incomplete,
            RoyaltyFundDetails = existedRoyaltyFund?.RoyaltyFundDetails ?? new(),
            MetadataContentObjs = existedRoyaltyFund?.MetadataContentObjs ?? new()
        };

        await _royaltyFundService.SaveAsync(applicationId, royaltyFundUpdateRequestModel, actor);
    }

    /// <summary>
    /// Unpublishing never creates a fund. It rewrites an existing one from its own stored values,
    /// not from the article.
    /// </summary>
    private async Task HandleUnpublishedArticle(Guid applicationId, ArticleBaseModel articleBaseModel, RequestUser actor)
    {
        var existedRoyaltyFund = await _royaltyFundService.FindByArticleAsync(applicationId, articleBaseModel.Id);

        if (existedRoyaltyFund == null)
        {
            return;
        }

        // Stored title, category, authors, totals, status and details are kept as they are. Only
        // the publish flag goes to false and the three publish dates go to null.
        var updateRoyaltyFundRequestModel = new RoyaltyFundUpdateRequestModel()
        {
            Id = existedRoyaltyFund.Id,
            ArticleId = existedRoyaltyFund.ArticleId,
            ArticleTitle = existedRoyaltyFund.ArticleTitle,
            ArticleMainCategoryId = existedRoyaltyFund.ArticleMainCategoryId,
            ArticleMainCategoryName = existedRoyaltyFund.ArticleMainCategoryName,
            ArticleStorylineTypeId = existedRoyaltyFund.ArticleStorylineTypeId,
            ArticleStorylineTypeName = existedRoyaltyFund.ArticleStorylineTypeName,
            ArticleAuthors = existedRoyaltyFund.ArticleAuthors,
            ArticleIsPublish = false,
            ArticlePublishStartDate = null,
            ArticlePublishOnDate = null,
            ArticlePublishEndDate = null,
            TotalRoyaltyCoefficient = existedRoyaltyFund.TotalRoyaltyCoefficient,
            TotalAmount = existedRoyaltyFund.TotalAmount,
            StatusObj = existedRoyaltyFund.StatusObj,
            RoyaltyFundDetails = existedRoyaltyFund.RoyaltyFundDetails,
            MetadataContentObjs = existedRoyaltyFund.MetadataContentObjs,
            MetaContentType = existedRoyaltyFund.MetaContentType
        };

        await _royaltyFundService.SaveAsync(applicationId, updateRoyaltyFundRequestModel, actor);
    }

    /// <summary>
    /// Serializes the arguments into a Hangfire job, so only the updated article is passed on. The
    /// job reaches InterceptJob through this class, not through this instance.
    /// </summary>
    public async Task Intercept(Guid applicationId, ArticleBaseModel oldNodeEntity, ArticleBaseModel updatedNodeEntity, RequestUser actor)
    {
        BackgroundJob.Enqueue(() => InterceptJob(applicationId, updatedNodeEntity, actor));
    }
}
