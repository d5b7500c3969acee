/*
 * Builds the response model for one royalty fund detail by copying each field from the stored
 * detail entity. The copy runs synchronously, and the result is wrapped in an already completed
 * task so callers can await it through IRoyaltyFundDetailModelFactory, which is registered in the
 * service collection.
 */
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.ModelFactories
{
    public class RoyaltyFundDetailModelFactory : IRoyaltyFundDetailModelFactory
    {
        /// <summary>
        /// The method is not async, so a null entity throws NullReferenceException straight from
        /// this call rather than through the returned task.
        /// </summary>
        public Task<RoyaltyFundDetailResponeModel> ConvertToResModel(RoyaltyFundDetailEntity model)
        {
            return Task.FromResult(new RoyaltyFundDetailResponeModel
            {
                Id = model.Id,
                ParentId = model.ParentId,
                ParentStatus = model.ParentStatusObj,
                ArticleId = model.ArticleId,
                ArticleTitle = model.ArticleTitle,
                Author = model.Author,
                TotalAmount = model.TotalAmount,
                RoyaltyCoefficient = model.RoyaltyCoefficient,
                RoyaltyTypeId = model.RoyaltyTypeId,
                RoyaltyTypeName = model.RoyaltyTypeName,
                StandardRoyaltyTypeId = model.StandardRoyaltyTypeId,
                StandardRoyaltyTypeName = model.StandardRoyaltyTypeName,
                DepartmentGroupId = model.DepartmentGroupId,
                DepartmentGroupName = model.DepartmentGroupName,
                Ref = model.Ref,
                ApplicationId = model.ApplicationId,
                Description = model.Description,
                IsAgain = model.IsAgain,
                IsPaid = model.IsPaid,
                CreatedOnDate = model.CreatedOnDate,
                LastModifiedByUserId = model.LastModifiedByUserId,
                LastModifiedOnDate = model.LastModifiedOnDate,
                CreatedByUserId = model.CreatedByUserId,
                ArticleType = model.ArticleType,
            }) ;
        }
    }
}
