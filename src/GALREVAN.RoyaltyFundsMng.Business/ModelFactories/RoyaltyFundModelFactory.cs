/*
 * Turns stored royalty fund entities into response models, attaching each fund's detail rows
 * fetched from the detail repository. One ConvertToModel overload loads every detail row for the
 * fund by parent id. The other runs the caller's detail query with its ParentId set to the fund's
 * id. The list methods call the matching overload once per entity, one after another, so each fund
 * costs one repository query. A separate method merges article page-view counts into detail
 * statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;

namespace GALREVAN.RoyaltyFundsMng.Business.ModelFactories
{
    public class RoyaltyFundModelFactory : IRoyaltyFundModelFactory
    {
        /// <summary>
        /// The only data source here; each converted fund triggers one call to it.
        /// </summary>
        private readonly IRoyaltyFundDetailRepository _royaltyFundDetailRepository;
        public RoyaltyFundModelFactory(IRoyaltyFundDetailRepository royaltyFundDetailRepository)
        {
            _royaltyFundDetailRepository = royaltyFundDetailRepository;
        }
        /// <summary>
        /// Returns null for a null entity. Otherwise it fills the response from the entity's
        /// fields, including created and modified audit fields, plus every detail whose parent is
        /// this fund.
        /// </summary>
        public async Task<RoyaltyFundResponseModel> ConvertToModel(Guid applicationId, RoyaltyFundEntity royaltyFundEntity)
        {
            if (royaltyFundEntity==null)
            {
                return null;
            }
            var royaltyFundDetails = new List<RoyaltyFundDetailEntity>();
            if(royaltyFundEntity != null)
            {
                // The detail rows are fetched by the fund's id, not taken from any collection on
                // the entity.
                royaltyFundDetails = await _royaltyFundDetailRepository.ListByParentId(applicationId,royaltyFundEntity.Id);
            }
            return new RoyaltyFundResponseModel
            {
                Id = royaltyFundEntity.Id,
                ArticleId = royaltyFundEntity.ArticleId,
                ArticleTitle = royaltyFundEntity.ArticleTitle,
                ArticleMainCategoryId = royaltyFundEntity.ArticleMainCategoryId,
                ArticleAuthors= royaltyFundEntity.ArticleAuthors,
                ArticleIsPublish= royaltyFundEntity.ArticleIsPublish,
                ArticleMainCategoryName= royaltyFundEntity.ArticleMainCategoryName,
                ArticlePublishStartDate= royaltyFundEntity?.ArticlePublishStartDate,
                ArticlePublishEndDate=royaltyFundEntity?.ArticlePublishEndDate,
                ArticlePublishOnDate = royaltyFundEntity?.ArticlePublishOnDate,
                ArticleStorylineTypeId = royaltyFundEntity.ArticleStorylineTypeId,
                ArticleStorylineTypeName = royaltyFundEntity.ArticleStorylineTypeName,
                TotalAmount = royaltyFundEntity.TotalAmount,

                MetaContentType= royaltyFundEntity.MetaContentType,
                MetadataContentObjs= royaltyFundEntity.MetadataContentObjs,
                StatusObj = royaltyFundEntity.StatusObj,
                TotalRoyaltyCoefficient=royaltyFundEntity.TotalRoyaltyCoefficient,
                CreatedOnDate=royaltyFundEntity.CreatedOnDate,
                CreatedByUserId = royaltyFundEntity.CreatedByUserId,
                LastModifiedOnDate = royaltyFundEntity.LastModifiedOnDate,
                LastModifiedByUserId = royaltyFundEntity.LastModifiedByUserId,
                RoyaltyFundDetails = royaltyFundDetails
            };
        }
        /// <summary>
        /// Uses the caller's query for filtering the details. This overwrites ParentId on the
        /// passed-in query model, so the caller's object keeps the last fund's id afterwards.
        /// </summary>
        public async Task<RoyaltyFundResponseModel> ConvertToModel(Guid applicationId, RoyaltyFundEntity royaltyFundEntity, RoyaltyFundDetailQueryModel queryModel)
        {
            if (royaltyFundEntity == null)
            {
                return null;
            }

            var royaltyFundDetails = new List<RoyaltyFundDetailEntity>();
            if (royaltyFundEntity != null)
            {
                // Setting ParentId before listing restricts whatever filters the query holds to
                // this fund's details.
                queryModel.ParentId = royaltyFundEntity.Id;
                royaltyFundDetails = await _royaltyFundDetailRepository.ListAllAsync(applicationId, queryModel);
            }


            // Unlike the other overload, the created and last-modified fields are not copied, so
            // they keep their default values in this response.
            return new RoyaltyFundResponseModel
            {
                Id = royaltyFundEntity.Id,
                ArticleId = royaltyFundEntity.ArticleId,
                ArticleTitle = royaltyFundEntity.ArticleTitle,
                ArticleMainCategoryId = royaltyFundEntity.ArticleMainCategoryId,
                ArticleAuthors = royaltyFundEntity.ArticleAuthors,
                ArticleIsPublish = royaltyFundEntity.ArticleIsPublish,
                ArticleMainCategoryName = royaltyFundEntity.ArticleMainCategoryName,
                ArticlePublishStartDate = royaltyFundEntity?.ArticlePublishStartDate,
                ArticlePublishOnDate = royaltyFundEntity?.ArticlePublishOnDate,
                ArticlePublishEndDate = royaltyFundEntity?.ArticlePublishEndDate,
                ArticleStorylineTypeId = royaltyFundEntity.ArticleStorylineTypeId,
                ArticleStorylineTypeName = royaltyFundEntity.ArticleStorylineTypeName,
                TotalAmount = royaltyFundEntity.TotalAmount,

                MetaContentType = royaltyFundEntity.MetaContentType,
                MetadataContentObjs = royaltyFundEntity.MetadataContentObjs,
                StatusObj = royaltyFundEntity.StatusObj,
                TotalRoyaltyCoefficient = royaltyFundEntity.TotalRoyaltyCoefficient,

                RoyaltyFundDetails = royaltyFundDetails
            };
        }
        /// <summary>
        /// Converts entities in input order, awaiting each before the next. An empty input gives an
        /// empty list, and a null entity gives a null entry in the result.
        /// </summary>
        public async Task<List<RoyaltyFundResponseModel>> ConvertToListModel(Guid applicationId, IEnumerable<RoyaltyFundEntity> royaltyFundEntities)
        {
            var res = new List<RoyaltyFundResponseModel>();
            foreach (var royaltyFund in royaltyFundEntities)
            {
                res.Add(await ConvertToModel(applicationId, royaltyFund));
            }
            return res;
        }
        /// <summary>
        /// All calls share one query model. Because each awaits before the next starts, each detail
        /// query runs with its own fund's ParentId set just before it.
        /// </summary>
        public async Task<List<RoyaltyFundResponseModel>> ConvertToListModel(Guid applicationId, IEnumerable<RoyaltyFundEntity> royaltyFundEntities, RoyaltyFundDetailQueryModel queryModel)
        {
            var res = new List<RoyaltyFundResponseModel>();
            foreach (var royaltyFund in royaltyFundEntities)
            {
                res.Add(await ConvertToModel(applicationId, royaltyFund, queryModel));
            }
            return res;
        }

        /// <summary>
        /// Left-joins detail statistics to page views on ArticleId and returns new models with
        /// ViewCount filled in. For example, a detail for article A with a page row showing
        /// PageView 120 gets ViewCount 120. A detail with no matching row gets 0. A detail matching
        /// two page rows appears twice, once per row.
        /// </summary>
        public async Task<IEnumerable<RoyaltyFundDetailStaticResponeModel>> MappingViewForRoyaltyFundDetail(List<RoyaltyFundDetailStaticResponeModel> royaltyFundDetailStaticResponeModels, List<GALREVAN.NewsMng.ExtendBusiness.Models.ArticleViewPage> articleViewPages)
        {
            // GroupJoin plus SelectMany over DefaultIfEmpty keeps details with no page-view match,
            // giving b as null. Every other field is copied from the detail unchanged.
            return royaltyFundDetailStaticResponeModels.GroupJoin(articleViewPages, a => a.ArticleId, b => b.ArticleId,
                (a, joinedData) => new { a, joinedData })
                .SelectMany(a => a.joinedData.DefaultIfEmpty(), (a, b) => new RoyaltyFundDetailStaticResponeModel
                {
                    MainCategoryId = a.a.MainCategoryId,
                    RoyaltyFundId = a.a.RoyaltyFundId,
                    MainCategoryName = a.a.MainCategoryName,
                    StorylineTypeName = a.a.StorylineTypeName, 
                    StorylineTypeId = a.a.StorylineTypeId,
                    RoyaltyTypeName = a.a.RoyaltyTypeName,
                    RoyaltyTypeId = a.a.RoyaltyTypeId,
                    ArticleId = a.a.ArticleId,
                    ViewCount = b != null ? b.PageView : 0,
                    ArticleTitle = a.a.ArticleTitle,
                    Author = a.a.Author,
                    PublishStartDate = a.a.PublishStartDate,
                    Description = a.a.Description,
                    TotalAmount = a.a.TotalAmount,
                    RoyaltyTypeStatics = a.a.RoyaltyTypeStatics,
                    TotalCoefficient = a.a.TotalCoefficient
                }).ToList();
        }
    }
}
