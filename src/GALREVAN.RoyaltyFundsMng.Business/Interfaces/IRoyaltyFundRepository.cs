/*
 * Declares persistence for royalty fund entities, each operation taking the application id first.
 * Listing, paging and counting are driven by RoyaltyFundQueryModel. Lookup works by fund id or
 * article id, and saves and patch updates come in single and batch forms, all carrying an actor
 * id.
 */
using GALREVAN.Framework.Common;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.Interfaces
{
    public interface IRoyaltyFundRepository
    {
        Task<IEnumerable<RoyaltyFundEntity>> ListAllAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<Pagination<RoyaltyFundEntity>> GetAllAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<int> GetCountAsync(Guid applicationId, RoyaltyFundQueryModel queryModel);
        Task<RoyaltyFundEntity> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Declares a nullable result, unlike FindAsync, for an article that has no fund.
        /// </summary>
        Task<RoyaltyFundEntity?> FindByArticleAsync(Guid applicationId, Guid articleId);
        Task<RoyaltyFundEntity> SaveAsync(Guid applicationId, RoyaltyFundEntity royaltyFund, Guid actorId);
        Task<IEnumerable<RoyaltyFundEntity>> SaveAsync(Guid applicationId, IEnumerable<RoyaltyFundEntity> royaltyFunds, Guid actorId);
        Task<RoyaltyFundEntity> PatchUpdateAsync(Guid applicationId, RoyaltyFundPatchUpdateRequest patchRequestModel, Guid actorId);
        Task<IEnumerable<RoyaltyFundEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<RoyaltyFundPatchUpdateRequest> patchRequestModels, Guid actorId);
        /// <summary>
        /// Delete takes an actor id here, while the detail repository's DeleteAsync does not.
        /// </summary>
        Task<RoyaltyFundEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
    }
}
