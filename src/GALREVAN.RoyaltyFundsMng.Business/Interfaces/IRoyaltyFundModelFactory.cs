/*
 * Declares the conversion of royalty fund entities into RoyaltyFundResponseModel, singly or as a
 * list. Each shape has an overload that also takes a RoyaltyFundDetailQueryModel.
 * MappingViewForRoyaltyFundDetail takes detail statistic models together with ArticleViewPage
 * records from NewsMng's extend models and returns detail statistic models.
 */
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.Interfaces
{
    public interface IRoyaltyFundModelFactory
    {
        Task<RoyaltyFundResponseModel> ConvertToModel(Guid applicationId, RoyaltyFundEntity royaltyFundEntity);
        Task<RoyaltyFundResponseModel> ConvertToModel(Guid applicationId, RoyaltyFundEntity royaltyFundEntity, RoyaltyFundDetailQueryModel queryModel);
        Task<List<RoyaltyFundResponseModel>> ConvertToListModel(Guid applicationId, IEnumerable<RoyaltyFundEntity> royaltyFundEntities);
        Task<List<RoyaltyFundResponseModel>> ConvertToListModel(Guid applicationId, IEnumerable<RoyaltyFundEntity> royaltyFundEntities, RoyaltyFundDetailQueryModel queryModel);
        Task<IEnumerable<RoyaltyFundDetailStaticResponeModel>> MappingViewForRoyaltyFundDetail(List<RoyaltyFundDetailStaticResponeModel> royaltyFundDetailStaticResponeModels, List<ArticleViewPage> articleViewPages);
    }
}
