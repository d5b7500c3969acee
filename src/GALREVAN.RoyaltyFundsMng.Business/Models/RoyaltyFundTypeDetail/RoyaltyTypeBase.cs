/*
 * Shared fields for typed royalty rows. All are nullable, and the identifiers are strings rather
 * than Guids. The coefficient is an int and the amount a decimal, unlike the double values used in
 * the response models.
 */
using System;

namespace GALREVAN.RoyaltyFundsMng.Business.Models.RoyaltyFundTypeDetail;

public class RoyaltyTypeBase
{
    public int? RoyaltyCoefficient { get; set; }
    public string? RoyaltyTypeId { get; set; }
    public string? RoyaltyTypeName { get; set; }
    public decimal? TotalAmount { get; set; }
    public string? StandardRoyaltyTypeId { get; set; }
    public string? StandardRoyaltyTypeName { get; set; }
    public string? DepartmentGroupId { get; set; }
    public DateTime? CreatedOnDate { get; set; }
    public string? DepartmentGroupName { get; set; }
    public bool? IsPaid { get; set; }
    public string? Description { get; set; }
    public string? ApplicationId { get; set; }
}
