/*
 * Carries one status value as a non-nullable enum, so a status is always present.
 */
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.RoyaltyFundsMng.Business.Models
{
    public class RoyaltyFundUpdateStatusRequestModel
    {
        public StatusEnum StatusObj { get; set; }
    }
}
