/*
 * Declares the service layer over royalty fund details, which returns
 * RoyaltyFundDetailResponeModel instead of entities. It has the same lookups, count, paging and
 * saves as the detail repository, and saves still take entities plus an actor id. ListAllAsync and
 * the batch save expose IEnumerable where the repository returns List.
 */
using GALREVAN.Framework.Common;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.RoyaltyFundsMng.Business.Interfaces
{
    public interface IRoyaltyFundDetailService
    {
        Task<RoyaltyFundDetailResponeModel> DeleteAsync(Guid applicationId, Guid id);
        Task<RoyaltyFundDetailResponeModel> FindAsync(Guid applicationId, Guid id);
        Task<List<RoyaltyFundDetailResponeModel>> ListByParentId(Guid applicationId, Guid parentId);
        Task<Pagination<RoyaltyFundDetailResponeModel>> GetAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
        Task<int> GetCountAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
        Task<IEnumerable<RoyaltyFundDetailResponeModel>> ListAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel);
        Task<RoyaltyFundDetailResponeModel> SaveAsync(Guid applicationId, RoyaltyFundDetailEntity royaltyFundDetail, Guid actorId);
        Task<IEnumerable<RoyaltyFundDetailResponeModel>> SaveAsync(Guid applicationId, IEnumerable<RoyaltyFundDetailEntity> royaltyFundDetails, Guid actorId);
    }
}
