/*
 * Filters for listing royalty funds, added to the inherited paging fields. Status and article type
 * each come in a single-value form and a list form, and every filter is optional.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.RoyaltyFundsMng.Business.Models
{
    public class RoyaltyFundQueryModel : PaginationRequest
    {
        public bool? GetDetails { get; set; }
        public StatusEnum? StatusObj { get; set; }
        public List<StatusEnum>? StatusObjs { get; set; }
        public string? Author { get; set; }
        public string? ArticleType { get; set; }
        public List<string>? ArticleTypes { get; set; }
        public List<string>? Tags { get; set; }
        public StatusEnum? ExceptStatusObj { get; set; }
        public Guid? ArticleMainCategoryId { get; set; }
        public Guid? DepartmentGroupId { get; set; }
        public Guid? StorylineTypeId { get; set; }
        public Guid? RoyaltyTypeId { get; set; }
        /// <summary>
        /// The two publish dates are independent nullable values, so either one can be given
        /// without the other.
        /// </summary>
        public DateTime? PublishStartDate { get; set; }
        public DateTime? PublishEndDate { get; set; }
    }
}
