/*
 * Declares the royalty fund operations the rest of the program calls, returning response models
 * rather than entities. Writes take a RequestUser instead of a bare actor id. Lookups and patch
 * updates declare nullable results. Details are reached through their parent fund.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.Interfaces
{
    public interface IRoyaltyFundService
    {
        Task<IEnumerable<RoyaltyFundResponseModel>> ListAllAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<Pagination<RoyaltyFundResponseModel>> GetAllAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        /// <summary>
        /// Pages detail statistic models, yet it is filtered by the fund query model rather than a
        /// detail one.
        /// </summary>
        Task<Pagination<RoyaltyFundDetailStaticResponeModel>> GetAllDetailAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<int> GetCountAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<RoyaltyFundResponseModel?> FindAsync(Guid applicationId, Guid id);
        Task<RoyaltyFundResponseModel?> FindByArticleAsync(Guid applicationId, Guid articleId);
        Task<RoyaltyFundResponseModel> SaveAsync(Guid applicationId, RoyaltyFundUpdateRequestModel royaltyFund, RequestUser actor);
        Task<RoyaltyFundResponseModel?> PatchUpdateAsync(Guid applicationId, RoyaltyFundPatchUpdateRequest patchRequestModel, RequestUser actor);
        Task<RoyaltyFundDetailResponeModel?> GetDetailAsync(Guid applicationId, Guid royaltyFundId, Guid royaltyFundDetailId);
        /// <summary>
        /// Detail saves and deletes are addressed through the parent fund id and return a
        /// collection of detail models, not just the one changed.
        /// </summary>
        Task<IEnumerable<RoyaltyFundDetailResponeModel>> SaveDetailAsync(Guid applicationId, Guid royaltyFundId, RoyaltyFundDetailUpdateRequestModel royaltyFundDetail, RequestUser actor);
        Task<IEnumerable<RoyaltyFundDetailResponeModel>> DeleteDetailAsync(Guid applicationId, Guid royaltyFundId, Guid royaltyFundDetailId, RequestUser actor);
    }
}
