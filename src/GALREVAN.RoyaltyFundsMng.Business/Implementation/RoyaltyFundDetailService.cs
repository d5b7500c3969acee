/*
 * Serves royalty fund detail records by passing each read, delete, count and save to the
 * repository with the caller's applicationId, then turning each returned entity into a response
 * model through the model factory. Entities are converted one at a time, each conversion awaited
 * before the next starts, so every list keeps the repository's order. Paged results copy the
 * repository's paging figures unchanged and rebuild only the content. Counts go back to the caller
 * with no conversion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.ModelFactories;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;

namespace GALREVAN.RoyaltyFundsMng.Business.Implementation
{
    public class RoyaltyFundDetailService : IRoyaltyFundDetailService
    {
        /// <summary>
        /// Both collaborators come in through the constructor and are readonly, so they cannot be
        /// swapped after construction.
        /// </summary>
        private readonly IRoyaltyFundDetailRepository _royaltyFundDetailRepository;
        private readonly IRoyaltyFundDetailModelFactory _royaltyFundDetailModelFactory;

        public RoyaltyFundDetailService(
            IRoyaltyFundDetailRepository royaltyFundDetailRepository,
            IRoyaltyFundDetailModelFactory royaltyFundDetailModelFactory)
        {
            _royaltyFundDetailRepository = royaltyFundDetailRepository;
            _royaltyFundDetailModelFactory = royaltyFundDetailModelFactory;
        }

        /// <summary>
        /// The response describes whatever entity the repository's delete returns, converted the
        /// same way as a lookup.
        /// </summary>
        public async Task<RoyaltyFundDetailResponeModel> DeleteAsync(Guid applicationId, Guid id)
        {
            var royaltyFundDetail = await _royaltyFundDetailRepository.DeleteAsync(applicationId, id);
            return await _royaltyFundDetailModelFactory.ConvertToResModel(royaltyFundDetail);
        }

        public async Task<RoyaltyFundDetailResponeModel> FindAsync(Guid applicationId, Guid id)
        {
            var royaltyFundDetail = await _royaltyFundDetailRepository.FindAsync(applicationId, id);
            return await _royaltyFundDetailModelFactory.ConvertToResModel(royaltyFundDetail);
        }

        /// <summary>
        /// An empty repository result gives an empty list, not null, because the list is created
        /// before the loop.
        /// </summary>
        public async Task<List<RoyaltyFundDetailResponeModel>> ListByParentId(Guid applicationId, Guid parentId)
        {
            var royaltyFundDetails = await _royaltyFundDetailRepository.ListByParentId(applicationId, parentId);
            var result = new List<RoyaltyFundDetailResponeModel>();
            foreach (var item in royaltyFundDetails)
            {
                result.Add(await _royaltyFundDetailModelFactory.ConvertToResModel(item));
            }
            return result;
        }

        /// <summary>
        /// Only Content is rebuilt. If the repository returns a page of 3 entities out of 25
        /// records, Content gets 3 models in the same order and TotalRecords stays 25.
        /// </summary>
        public async Task<Pagination<RoyaltyFundDetailResponeModel>> GetAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            var royaltyFundDetails = await _royaltyFundDetailRepository.GetAllAsync(applicationId, queryModel);

            var result = new Pagination<RoyaltyFundDetailResponeModel>
            {
                TotalPages = royaltyFundDetails.TotalPages,
                TotalRecords = royaltyFundDetails.TotalRecords,
                CurrentPage = royaltyFundDetails.CurrentPage,
                NumberOfRecords = royaltyFundDetails.NumberOfRecords,
                PageSize = royaltyFundDetails.PageSize
            };

            // A separate list is filled and assigned at the end, so result.Content is only set
            // once every conversion has finished.
            var content = new List<RoyaltyFundDetailResponeModel>();
            foreach (var item in royaltyFundDetails.Content)
            {
                content.Add(await _royaltyFundDetailModelFactory.ConvertToResModel(item));
            }

            result.Content = content;
            return result;
        }

        /// <summary>
        /// The count comes from the repository under the same query model as the listing methods,
        /// with no conversion step.
        /// </summary>
        public async Task<int> GetCountAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            return await _royaltyFundDetailRepository.GetCountAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Works like GetAllAsync but has no paging figures to copy and returns the whole converted
        /// list.
        /// </summary>
        public async Task<IEnumerable<RoyaltyFundDetailResponeModel>> ListAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            var royaltyFundDetails = await _royaltyFundDetailRepository.ListAllAsync(applicationId, queryModel);
            var result = new List<RoyaltyFundDetailResponeModel>();
            foreach (var item in royaltyFundDetails)
            {
                result.Add(await _royaltyFundDetailModelFactory.ConvertToResModel(item));
            }
            return result;
        }

        public async Task<RoyaltyFundDetailResponeModel> SaveAsync(Guid applicationId, RoyaltyFundDetailEntity royaltyFundDetail, Guid actorId)
        {
            // The response is built from the entity the repository returns, not from the argument
            // passed in.
            var royaltyFundDetailSaved = await _royaltyFundDetailRepository.SaveAsync(applicationId, royaltyFundDetail, actorId);
            return await _royaltyFundDetailModelFactory.ConvertToResModel(royaltyFundDetailSaved);
        }

        /// <summary>
        /// The result follows the collection the repository hands back, so its length and order
        /// come from the repository rather than from the input.
        /// </summary>
        public async Task<IEnumerable<RoyaltyFundDetailResponeModel>> SaveAsync(Guid applicationId, IEnumerable<RoyaltyFundDetailEntity> royaltyFundDetails, Guid actorId)
        {
            var royaltyFundDetailsSaved = await _royaltyFundDetailRepository.SaveAsync(applicationId, royaltyFundDetails, actorId);
            var result = new List<RoyaltyFundDetailResponeModel>();
            foreach (var item in royaltyFundDetailsSaved)
            {
                result.Add(await _royaltyFundDetailModelFactory.ConvertToResModel(item));
            }
            return result;
        }
    }
}
