/*
 * Describes a royalty fund tied to one article. It keeps a snapshot of the article's title, type,
 * main category, storyline type, authors and publish state, alongside totals, status and metadata.
 * Authors and metadata are stored as JSON text columns with unmapped typed views over them.
 */
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Portal.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.RoyaltyFundsMng.Entities
{
    public class RoyaltyFundEntity : BaseTrackingEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ArticleId { get; set; }
        public string? ArticleTitle { get; set; }
        public string? ArticleType { get; set; }
        public Guid? ArticleMainCategoryId { get; set; }
        public string? ArticleMainCategoryName { get; set; }
        public Guid? ArticleStorylineTypeId { get; set; }
        public string? ArticleStorylineTypeName { get; set; }
        public string? ArticleAuthorJsons { get; set; }

        /// <summary>
        /// Each read deserializes a fresh list, so editing it in place changes nothing stored; only
        /// assigning a list updates ArticleAuthorJsons. A null column reads as an empty list, and
        /// assigning null stores "[]".
        /// </summary>
        [NotMapped]
        public List<Author>? ArticleAuthors
        {
            get => JsonConvert.DeserializeObject<List<Author>>(ArticleAuthorJsons ?? "[]");
            set => ArticleAuthorJsons = JsonConvert.SerializeObject(value ?? new List<Author>());
        }

        public bool? ArticleIsPublish { get; set; }
        public DateTime? ArticlePublishOnDate { get; set; }
        public DateTime? ArticlePublishStartDate { get; set; }
        public DateTime? ArticlePublishEndDate { get; set; }
        public double? TotalRoyaltyCoefficient { get; set; }
        public double? TotalAmount { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// Typed view over Status, and the cast accepts values outside StatusEnum without error.
        /// </summary>
        [NotMapped]
        public StatusEnum StatusObj
        {
            get => (StatusEnum)Status;
            set => Status = (int)value;
        }

        public bool? IsHotFixed { get; set; }
        public string? MetadataContent { get; set; }

        /// <summary>
        /// Follows the same JSON pattern as ArticleAuthors, over MetadataContent: every read gives
        /// a new list, and null reads and writes become "[]".
        /// </summary>
        [NotMapped]
        public List<MetaField>? MetadataContentObjs
        {
            get => JsonConvert.DeserializeObject<List<MetaField>>(MetadataContent ?? "[]");
            set => MetadataContent = JsonConvert.SerializeObject(value ?? new List<MetaField>());
        }

        public string? MetaContentType { get; set; }
    }
}
