/*
 * Summary row for one article, combining category, storyline, royalty type, author, view count and
 * amount with a list of per-royalty-type coefficients.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.RoyaltyFundsMng.Business.Models;

public class RoyaltyFundDetailStaticResponeModel
{
    public Guid MainCategoryId { get; set; }
    public Guid RoyaltyFundId { get; set; }
    public string MainCategoryName { get; set; }
    public string Url { get; set; }
    public string StorylineTypeName { get; set; }
    public Guid? StorylineTypeId { get; set; }
    public string RoyaltyTypeName { get; set; }
    public Guid? RoyaltyTypeId { get; set; }
    public Guid ArticleId { get; set; }
    public string ArticleTitle { get; set; }
    public string Author { get; set; }
    public DateTime? PublishStartDate { get; set; }
    /// <summary>
    /// Starts at 0 rather than null, so a row that is never filled reports zero; TotalCoefficient
    /// works the same way.
    /// </summary>
    public double? TotalAmount { get; set; } = 0;
    public string Description { get; set; }
    public int? ViewCount { get; set; }
    /// <summary>
    /// Created empty so entries can be added without a null check.
    /// </summary>
    public List<RoyaltyTypeStatic> RoyaltyTypeStatics  { get; set; }= new List<RoyaltyTypeStatic>() ;
    public double? TotalCoefficient { get; set; } = 0;

}
