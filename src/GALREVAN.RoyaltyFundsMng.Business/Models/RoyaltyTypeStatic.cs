/*
 * One royalty type with its optional name and coefficient, listed inside
 * RoyaltyFundDetailStaticResponeModel.
 */
using System;

namespace GALREVAN.RoyaltyFundsMng.Business.Models;

public class RoyaltyTypeStatic
{
    public Guid RoyaltyTypeId { get; set; }
    public string? RoyaltyTypeName { get; set; }
    public double? CoefficientValue { get; set; }
}
