/*
 * Describes one royalty line of a fund: the parent fund id and its status, the article, one
 * author, and the coefficient and amount. It also holds the royalty, standard royalty and
 * department group ids with their names, plus payment state.
 */
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Portal.Common;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.RoyaltyFundsMng.Entities
{
    public class RoyaltyFundDetailEntity : BaseTrackingEntity
    {
        /// <summary>
        /// Backing field for Author, so that its setter can keep AuthorJson in step.
        /// </summary>
        private Author? _author;

        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ParentId { get; set; }
        public int ParentStatus { get; set; }

        /// <summary>
        /// Typed view over the stored int, and the cast accepts values outside StatusEnum without
        /// error.
        /// </summary>
        [NotMapped]
        public StatusEnum ParentStatusObj
        {
            get => (StatusEnum)ParentStatus;
            set => ParentStatus = (int)value;
        }

        public Guid ArticleId { get; set; }
        public string? ArticleTitle { get; set; }
        public string? ArticleType { get; set; }

        public Author? Author
        {
            get => _author;
            // Every assignment rewrites AuthorJson, so null becomes the text "null". Writing
            // AuthorJson directly leaves Author unchanged, so the two can differ.
            set
            {
                _author = value;
                AuthorJson = JsonConvert.SerializeObject(value);
            }
        }

        public string? AuthorJson { get; set; }
        public double RoyaltyCoefficient { get; set; }
        public double TotalAmount { get; set; }
        public Guid RoyaltyTypeId { get; set; }
        public string? RoyaltyTypeName { get; set; }
        public Guid StandardRoyaltyTypeId { get; set; }
        public string? StandardRoyaltyTypeName { get; set; }
        public Guid DepartmentGroupId { get; set; }
        public string? DepartmentGroupName { get; set; }
        public bool IsPaid { get; set; }
        public string? Description { get; set; }
        public bool? IsAgain { get; set; }
        public string? Ref { get; set; }
    }
}
