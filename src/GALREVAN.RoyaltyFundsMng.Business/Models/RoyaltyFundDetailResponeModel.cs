/*
 * Response shape for one royalty fund detail, filled field by field from the detail entity by
 * RoyaltyFundDetailModelFactory. Identifiers, amounts, names and the paid flag are non-nullable.
 * Description, the again flag, reference, article type and the created and modified fields are
 * nullable and may come back empty.
 */
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Portal.Common;
using System;

namespace GALREVAN.RoyaltyFundsMng.Business.Models;

public class RoyaltyFundDetailResponeModel
{
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
    public StatusEnum ParentStatus { get; set; }
    public Guid ArticleId { get; set; }
    public string ArticleTitle { get; set; }
    /// <summary>
    /// Author is a structured object here, unlike the plain string used in
    /// RoyaltyFundDetailStaticResponeModel.
    /// </summary>
    public Author Author { get; set; }
    public double RoyaltyCoefficient { get; set; }
    public double TotalAmount { get; set; }
    public Guid RoyaltyTypeId { get; set; }
    public string RoyaltyTypeName { get; set; }
    public Guid StandardRoyaltyTypeId { get; set; }
    public string StandardRoyaltyTypeName { get; set; }
    public Guid DepartmentGroupId { get; set; }
    public string DepartmentGroupName { get; set; }
    public Guid ApplicationId { get; set; }
    public bool IsPaid { get; set; }
    public string? Description { get; set; }
    public bool? IsAgain { get; set; }
    public string? Ref { get; set; }
    public string? ArticleType { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public Guid? LastModifiedByUserId { get; set; }
    public DateTime? LastModifiedOnDate { get; set; }
    public DateTime? CreatedOnDate { get; set; }
}
