/*
 * Declares persistence operations on royalty fund detail entities, each taking the application id
 * first. There are filtered lists, a paged list and a count driven by a
 * RoyaltyFundDetailQueryModel, and lookups by id or by parent id. Single and batch saves carry an
 * actor id, and delete works by id and returns the entity.
 */
using GALREVAN.Framework.Common;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.Interfaces
{
    public interface IRoyaltyFundDetailRepository
    {
        Task<List<RoyaltyFundDetailEntity>> ListAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
        Task<Pagination<RoyaltyFundDetailEntity>> GetAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
        Task<List<RoyaltyFundDetailEntity>> ListByParentId(Guid applicationId, Guid parentId);
        Task<int> GetCountAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
        Task<RoyaltyFundDetailEntity> FindAsync(Guid applicationId, Guid id);
        Task<RoyaltyFundDetailEntity> SaveAsync(Guid applicationId, RoyaltyFundDetailEntity royaltyFundDetail, Guid actorId);
        Task<List<RoyaltyFundDetailEntity>> SaveAsync(Guid applicationId, IEnumerable<RoyaltyFundDetailEntity> royaltyFundDetails, Guid actorId);
        Task<RoyaltyFundDetailEntity> DeleteAsync(Guid applicationId, Guid id);
    }
}
