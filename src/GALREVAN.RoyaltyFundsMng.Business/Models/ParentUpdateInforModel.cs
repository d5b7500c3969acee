/*
 * Holds three optional values: article id, parent status and article title, each possibly null.
 */
using GALREVAN.Framework.Entities.Enums;
using System;

namespace GALREVAN.RoyaltyFundsMng.Business.Models;

public class ParentUpdateInforModel
{
    public Guid? ArticleId { get; set; }

    public StatusEnum? ParentStatus { get; set; }

    public string? ArticleTitle { get; set; }
}
