/*
 * Response model for a royalty fund. It derives from RoyaltyFundEntity and adds article, category,
 * storyline, author, publish, amount, status, metadata and detail fields. Because it inherits the
 * entity, an instance can be passed anywhere a RoyaltyFundEntity is expected.
 */
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Portal.Common;
using GALREVAN.RoyaltyFundsMng.Entities;
using System;
using System.Collections.Generic;

namespace GALREVAN.RoyaltyFundsMng.Business.Models
{
    public class RoyaltyFundResponseModel : RoyaltyFundEntity
    {
        public Guid Id { get; set; }
        public Guid ArticleId { get; set; }
        public string? ArticleTitle { get; set; }
        public Guid? ArticleMainCategoryId { get; set; }
        public string? ArticleMainCategoryName { get; set; }
        public Guid? ArticleStorylineTypeId { get; set; }
        public string? ArticleStorylineTypeName { get; set; }
        public List<Author>? ArticleAuthors { get; set; }
        public bool? ArticleIsPublish { get; set; }
        public DateTime? ArticlePublishOnDate { get; set; }
        public DateTime? ArticlePublishStartDate { get; set; }
        public DateTime? ArticlePublishEndDate { get; set; }
        public double? TotalRoyaltyCoefficient { get; set; }
        public double? TotalAmount { get; set; }
        public StatusEnum? StatusObj { get; set; }
        /// <summary>
        /// Details stay as stored entity objects rather than RoyaltyFundDetailResponeModel, so
        /// RoyaltyFundDetailModelFactory is not applied to them here.
        /// </summary>
        public List<RoyaltyFundDetailEntity>? RoyaltyFundDetails { get; set; }
        /// <summary>
        /// MetadataContentObjs holds the metadata fields, and MetaContentType is kept beside it as
        /// a plain string.
        /// </summary>
        public List<MetaField>? MetadataContentObjs { get; set; }
        public string? MetaContentType { get; set; }
    }
}
