/*
 * Filters for querying royalty fund details, added on top of the paging fields inherited from
 * PaginationRequest. Every filter is nullable, so a caller can leave any of them unset.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.RoyaltyFundsMng.Business.Models
{
    public class RoyaltyFundDetailQueryModel : PaginationRequest
    {
        public Guid? ParentId { get; set; }
        public DateTime? Fromdate { get; set; }
        public DateTime? Todate { get; set; }
        public string? AuthorName { get; set; }
        public string? AuthorPseudonym { get; set; }
        public Guid? AuthorId { get; set; }
        public Guid? DepartmentGroupId { get; set; }
        public string? DepartmentGroupName { get; set; }
        public string? RoyaltyTypeName { get; set; }
        public string? ArticleTitle { get; set; }
        public StatusEnum? ParentStatus { get; set; }
        public string? StandardRoyaltyTypeName { get; set; }
        public Guid? StandardRoyaltyTypeId { get; set; }
        /// <summary>
        /// Defaults to false, but the nullable type still lets a caller send null explicitly.
        /// </summary>
        public bool? IsGetAll { get; set; } = false;
        public List<string>? ArticleTitles { get; set; }
        /// <summary>
        /// MaxLength is a data annotation, so it is checked only where model validation runs, such
        /// as ASP.NET Core model binding.
        /// </summary>
        [MaxLength(255)]
        public string? ArticleType { get; set; }

    }
}
