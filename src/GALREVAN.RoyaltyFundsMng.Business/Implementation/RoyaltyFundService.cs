/*
 * Lists, pages, finds and saves royalty fund records and their detail rows, turning repository
 * entities into response models. Entities are either mapped flat or passed through the fund model
 * factory, which also fills detail rows. Detail edits load the fund through FindAsync, change its
 * detail list in memory and recompute totals with UpdateRoyaltyFundTotal. They then go through
 * PatchUpdateAsync, which merges the rows with the stored ones by Id and saves them.
 * GetAllDetailAsync builds one statistics row per article from the same data, with a column for
 * each royalty type and the article's page views.
 */
using GALREVAN.NewsMng.Business;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.ModelFactories;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System.Linq;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;

namespace GALREVAN.RoyaltyFundsMng.Business.Implementation
{
    /// <summary>
    /// Keeps no state besides the injected repositories and factories; every public method takes
    /// applicationId and passes it on to the repository or service it calls.
    /// </summary>
    public class RoyaltyFundService : IRoyaltyFundService
    {
        private readonly IRoyaltyFundDetailModelFactory _royaltyFundDetailModelFactory;
        private readonly IArticleRepository _articleRepository;
        private readonly IRoyaltyFundModelFactory _royaltyFundFactory;
        private readonly IRoyaltyFundDetailRepository _royaltyFundDetailRepository;
        private readonly IRoyaltyFundRepository _royaltyFundRepository;
        private readonly IBaseCategoryService _baseCategoryService;
        private readonly IArticleExtendRepository _articleExtendRepository;

        public RoyaltyFundService(IRoyaltyFundDetailModelFactory royaltyFundDetailModelFactory,
            IArticleRepository articleRepository, IArticleExtendRepository articleExtendRepository, IRoyaltyFundDetailRepository royaltyFundDetailRepository, IRoyaltyFundModelFactory royaltyFundFactory,
            IRoyaltyFundRepository royaltyFundRepository, IBaseCategoryService baseCategoryService)
        {
            _royaltyFundDetailModelFactory = royaltyFundDetailModelFactory;
            _royaltyFundRepository = royaltyFundRepository;
            _royaltyFundFactory = royaltyFundFactory;
            _baseCategoryService = baseCategoryService;
            _articleExtendRepository = articleExtendRepository;
            _royaltyFundDetailRepository = royaltyFundDetailRepository;
            _articleRepository = articleRepository;
        }

        /// <summary>
        /// Returns an empty list when the repository returns no rows. The fund factory converts
        /// each entity in turn, so a large result with details requested makes one awaited factory
        /// call per row.
        /// </summary>
        public virtual async Task<IEnumerable<RoyaltyFundResponseModel>> ListAllAsync(Guid applicationId,
            RoyaltyFundQueryModel queryModel)
        {
            var resul = await _royaltyFundRepository.ListAllAsync(applicationId, queryModel);
            var list = new List<RoyaltyFundResponseModel>();
            // A null GetDetails is treated the same as false, which gives the flat AutoMapper
            // result with no factory call.
            bool isGetdetails = queryModel.GetDetails.HasValue && queryModel.GetDetails.Value;
            foreach (var item in resul)
            {
                // This starting instance is always replaced by one of the two branches below.
                RoyaltyFundResponseModel model = new RoyaltyFundResponseModel();
                if (!isGetdetails)
                {
                    model = AutoMapperUtils.AutoMap<RoyaltyFundEntity, RoyaltyFundResponseModel>(item);
                }
                else
                {
                    model = await _royaltyFundFactory.ConvertToModel(applicationId, item);
                }

                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// Works like ListAllAsync, but the paging figures are copied unchanged from the repository
        /// page and only the Content rows are converted.
        /// </summary>
        public virtual async Task<Pagination<RoyaltyFundResponseModel>> GetAllAsync(Guid applicationId,
            RoyaltyFundQueryModel queryModel)
        {
            var resul = await _royaltyFundRepository.GetAllAsync(applicationId, queryModel);
            var pagi = new Pagination<RoyaltyFundResponseModel>()
            {
                CurrentPage = resul.CurrentPage,
                PageSize = resul.PageSize,
                TotalPages = resul.TotalPages,
                NumberOfRecords = resul.NumberOfRecords,
                TotalRecords = resul.TotalRecords
            };
            bool isGetdetails = queryModel.GetDetails.HasValue && queryModel.GetDetails.Value;
            var resContent = new List<RoyaltyFundResponseModel>();
            foreach (var item in resul.Content)
            {
                RoyaltyFundResponseModel model = new RoyaltyFundResponseModel();
                if (!isGetdetails)
                {
                    model = AutoMapperUtils.AutoMap<RoyaltyFundEntity, RoyaltyFundResponseModel>(item);
                }
                else
                {
                    model = await _royaltyFundFactory.ConvertToModel(applicationId, item);
                }

                resContent.Add(model);
            }

            pagi.Content = resContent;
            return pagi;
        }

        /// <summary>
        /// Only funds that have at least one detail row become output rows. NumberOfRecords is
        /// therefore the count of kept rows, while TotalRecords and TotalPages still describe the
        /// repository's page of funds.
        /// </summary>
        public async Task<Pagination<RoyaltyFundDetailStaticResponeModel>> GetAllDetailAsync(Guid applicationId,
            RoyaltyFundQueryModel queryModel)
        {
            // Royalty types are the "type-scoring" categories, loaded once and reused as the
            // column set for every output row.
            var royaltyTypes = await _baseCategoryService.ListAllAsync(applicationId, "type-scoring");
            var resul = new List<RoyaltyFundResponseModel>();
            var res = await _royaltyFundRepository.GetAllAsync(applicationId, queryModel);
            if(queryModel.DepartmentGroupId !=null)
            {
                // When a department group is given, the factory receives it as a detail filter;
                // otherwise detail rows are converted without that filter.
                resul = await _royaltyFundFactory.ConvertToListModel(applicationId, res.Content, new RoyaltyFundDetailQueryModel { DepartmentGroupId = queryModel.DepartmentGroupId.Value });
            }
            else
            {
                resul = await _royaltyFundFactory.ConvertToListModel(applicationId, res.Content);

            }


            // Only holds the paging figures until they are copied into resultPagi further down.
            var pagi = new Pagination<RoyaltyFundResponseModel>()
            {
                CurrentPage = res.CurrentPage,
                PageSize = res.PageSize,
                TotalPages = res.TotalPages,
                NumberOfRecords = res.NumberOfRecords,
                TotalRecords = res.TotalRecords
            };

            var result = new List<RoyaltyFundDetailStaticResponeModel>();
            foreach (var item in resul)
            {
                // Funds with a null or empty detail list produce no output row.
                if (item.RoyaltyFundDetails is not null && item.RoyaltyFundDetails.Any())
                {
                    var royaltyFundDetailResponeModel = new RoyaltyFundDetailStaticResponeModel();
                    MappingToRoyaltyFundDetailResponeModel(item, ref royaltyFundDetailResponeModel, royaltyTypes);
                    // Keeps one row per RoyaltyTypeId, the one with the latest LastModifiedOnDate.
                    // Type A rows changed at 09:00 and 11:00 leave only the 11:00 row; a lone type
                    // B row is kept as it is.
                    var lastRows = item.RoyaltyFundDetails.GroupBy(r => r.RoyaltyTypeId)
                        .Select(group =>
                            group.OrderByDescending(r => r.LastModifiedOnDate)
                                .FirstOrDefault()
                        )
                        .ToList();
                    foreach (var r in lastRows)
                    {
                        // Writes each matching row's coefficient into the royalty type column with
                        // the same id.
                        CheckRoyaltyType(royaltyTypes, lastRows, ref royaltyFundDetailResponeModel);
                    }

                    result.Add(royaltyFundDetailResponeModel);
                }
            }

            // Loads the articles of the kept rows by id and passes their entities to the page-view
            // lookup.
            var articles = _articleRepository
                .ListByIdsAsync(applicationId, result.Select(x => x.ArticleId).ToList());

            var articlePageViews = await _articleExtendRepository
                .GetArticlePageView(applicationId, articles.Result.ToList());
            // NumberOfRecords counts the statistics rows actually built, not the funds the
            // repository returned.
            var resultPagi = new Pagination<RoyaltyFundDetailStaticResponeModel>()
            {
                CurrentPage = pagi.CurrentPage,
                PageSize = pagi.PageSize,
                TotalPages = pagi.TotalPages,
                TotalRecords = pagi.TotalRecords,
                NumberOfRecords = result.Count()
            };
            // The factory joins the page views onto the statistics rows to give the final content.
            resultPagi.Content = await _royaltyFundFactory.MappingViewForRoyaltyFundDetail(result, articlePageViews);
            return resultPagi;
        }

        /// <summary>
        /// Copies the fund's article data onto the statistics row and adds one empty column per
        /// royalty type category, in category order. CoefficientValue stays unset until
        /// CheckRoyaltyType fills it.
        /// </summary>
        private void MappingToRoyaltyFundDetailResponeModel(RoyaltyFundResponseModel royaltyFundEntity
            , ref RoyaltyFundDetailStaticResponeModel royaltyFundDetailResponeModel
            , IEnumerable<BaseCategoryEntity> baseCategoryEntities)
        {
            // MainCategoryId falls back to Guid.Empty when no main category id is available.
            royaltyFundDetailResponeModel.MainCategoryId = royaltyFundEntity?.ArticleMainCategoryId ?? Guid.Empty;
            royaltyFundDetailResponeModel.RoyaltyFundId = royaltyFundEntity.Id;
            royaltyFundDetailResponeModel.StorylineTypeId = royaltyFundEntity.ArticleStorylineTypeId;
            royaltyFundDetailResponeModel.StorylineTypeName = royaltyFundEntity.ArticleStorylineTypeName;
            royaltyFundDetailResponeModel.MainCategoryName = royaltyFundEntity.ArticleMainCategoryName;
            royaltyFundDetailResponeModel.ArticleId = royaltyFundEntity.ArticleId;
            royaltyFundDetailResponeModel.ArticleTitle = royaltyFundEntity.ArticleTitle;
            // Author names are joined with a comma and a space, so authors "A" and "B" give "A,
            // B".
            royaltyFundDetailResponeModel.Author = string.Join(", ",
                royaltyFundEntity.ArticleAuthors.Select(x => x.AuthorName).ToList());
            royaltyFundDetailResponeModel.PublishStartDate = royaltyFundEntity.ArticlePublishStartDate;

            // The fund totals are added to whatever the model already holds; GetAllDetailAsync
            // passes a freshly created model, so the result is the fund's own totals.
            royaltyFundDetailResponeModel.TotalAmount += royaltyFundEntity.TotalAmount;
            royaltyFundDetailResponeModel.TotalCoefficient += royaltyFundEntity.TotalRoyaltyCoefficient;

            foreach (var baseCategoryEntity in baseCategoryEntities)
            {
                royaltyFundDetailResponeModel.RoyaltyTypeStatics.Add(new RoyaltyTypeStatic()
                {
                    RoyaltyTypeId = baseCategoryEntity.Id,
                    RoyaltyTypeName = baseCategoryEntity.Name
                });
            }
        }

        /// <summary>
        /// Looks up, for each royalty type column, the first detail row with the same RoyaltyTypeId
        /// and copies its coefficient. Columns with no matching row keep their value. Since the
        /// caller passes at most one row per type, the first match is the only match.
        /// </summary>
        private void CheckRoyaltyType(IEnumerable<BaseCategoryEntity> baseCategoryEntity
            , List<RoyaltyFundDetailEntity> royaltyFundDetails
            , ref RoyaltyFundDetailStaticResponeModel royaltyFundDetailResponeModel)
        {
            foreach (var item in royaltyFundDetailResponeModel.RoyaltyTypeStatics)
            {
                var res = royaltyFundDetails.FirstOrDefault(x => x.RoyaltyTypeId == item.RoyaltyTypeId);
                if (res != null)
                {
                    item.CoefficientValue = res.RoyaltyCoefficient;
                }
            }
        }

        /// <summary>
        /// The repository result goes to the factory without a null check here. SaveDetailAsync and
        /// DeleteDetailAsync test the returned model for null.
        /// </summary>
        public virtual async Task<RoyaltyFundResponseModel?> FindAsync(Guid applicationId, Guid id)
        {
            var resul = await _royaltyFundRepository.FindAsync(applicationId, id);
            return await _royaltyFundFactory.ConvertToModel(applicationId, resul);
        }

        /// <summary>
        /// Same as FindAsync, but the fund is looked up by its article id.
        /// </summary>
        public virtual async Task<RoyaltyFundResponseModel?> FindByArticleAsync(Guid applicationId, Guid articleId)
        {
            var resul = await _royaltyFundRepository.FindByArticleAsync(applicationId, articleId);
            return await _royaltyFundFactory.ConvertToModel(applicationId, resul);
        }

        /// <summary>
        /// Saves the mapped fund first and then the request's detail rows in a separate repository
        /// call under the same user. The response is built from the entity returned by the fund
        /// save.
        /// </summary>
        public virtual async Task<RoyaltyFundResponseModel> SaveAsync(Guid applicationId,
            RoyaltyFundUpdateRequestModel royaltyFund, RequestUser actor)
        {
            var entity = AutoMapperUtils.AutoMap<RoyaltyFundUpdateRequestModel, RoyaltyFundEntity>(royaltyFund);

            var res = await _royaltyFundRepository.SaveAsync(applicationId, entity, actor.UserId);

            await
                _royaltyFundDetailRepository.SaveAsync(applicationId, royaltyFund.RoyaltyFundDetails, actor.UserId);
            return await _royaltyFundFactory.ConvertToModel(applicationId, res);
        }

        /// <summary>
        /// Patches the fund, then merges the request's detail rows into the stored ones by Id.
        /// Stored rows missing from the request are kept, matching ids are replaced and new ids are
        /// appended. The whole merged list is then saved.
        /// </summary>
        public virtual async Task<RoyaltyFundResponseModel?> PatchUpdateAsync(Guid applicationId
            , RoyaltyFundPatchUpdateRequest patchRequestModel
            , RequestUser actor)
        {
            var res = await _royaltyFundRepository.PatchUpdateAsync(applicationId, patchRequestModel, actor.UserId);
            var getDetails = await _royaltyFundDetailRepository.ListByParentId(applicationId, res.Id);
            // When nothing is stored yet, all request rows are taken as they are. The next block
            // then finds each of them by Id and swaps it for itself, which leaves the list
            // unchanged.
            if (patchRequestModel.RoyaltyFundDetails != null && patchRequestModel.RoyaltyFundDetails.Any() &&
                !getDetails.Any())
            {
                getDetails.AddRange(patchRequestModel.RoyaltyFundDetails);
            }

            if (patchRequestModel.RoyaltyFundDetails != null && patchRequestModel.RoyaltyFundDetails.Any() &&
                getDetails.Any())
            {
                // Example: stored rows [A, B] and request rows [B', C] give [A, B'] after B is
                // swapped, then [A, B', C].
                foreach (var item in patchRequestModel.RoyaltyFundDetails)
                {
                    if (getDetails.FirstOrDefault(x => x.Id == item.Id) == null)
                    {
                        getDetails.Add(item);
                    }
                    else
                    {
                        var updateItem = getDetails.FirstOrDefault(x => x.Id == item.Id);
                        getDetails.Remove(updateItem);
                        getDetails.Add(item);
                    }
                }
            }

            foreach (var item in getDetails)
            {
                // ParentStatus comes from the request's StatusObj cast to int, otherwise from the
                // first request detail's ParentStatus. If both are null, .Value throws
                // InvalidOperationException; if the request has no detail list, the FirstOrDefault
                // call throws. With no merged rows, the loop does not run.
                item.ParentStatus = ((int?)patchRequestModel?.StatusObj ??
                                    patchRequestModel.RoyaltyFundDetails
                                        .FirstOrDefault()?.ParentStatus).Value;
            }

            await _royaltyFundDetailRepository.SaveAsync(applicationId, getDetails, actor.UserId);

            // The response is built from the patched fund entity, not from the merged detail list.
            return await _royaltyFundFactory.ConvertToModel(applicationId, res);
        }

        #region RoyaltyFundDetail

        /// <summary>
        /// The detail row is looked up by its own id only. A missing row throws ArgumentException
        /// with the code "RoyaltyFundNotFound".
        /// </summary>
        public virtual async Task<RoyaltyFundDetailResponeModel?> GetDetailAsync(Guid applicationId,
            Guid royaltyFundId, Guid royaltyFundDetailId)
        {
            var resul = await _royaltyFundDetailRepository.FindAsync(applicationId, royaltyFundDetailId);
            if (resul == null)
            {
                throw new ArgumentException("RoyaltyFundNotFound");
            }

            return await _royaltyFundDetailModelFactory.ConvertToResModel(resul);
        }

        /// <summary>
        /// An empty Id means a new row: it gets a fresh Guid and is mapped from the request. Any
        /// other Id must match a row on the fund that the acting user created, or an
        /// ArgumentException with an error code is thrown. Totals are then recomputed and saved
        /// through PatchUpdateAsync, and every detail row of the patched fund is returned.
        /// </summary>
        public virtual async Task<IEnumerable<RoyaltyFundDetailResponeModel>> SaveDetailAsync(
            Guid applicationId,
            Guid royaltyFundId,
            RoyaltyFundDetailUpdateRequestModel royaltyFundDetail,
            RequestUser actor)
        {
            var res = await FindAsync(applicationId, royaltyFundId);
            if (res == null)
            {
                throw new ArgumentException("RoyaltyFundNotFound");
            }

            RoyaltyFundDetailEntity? getDetail = null;
            // When the fund has a detail list, edits to getDetail below change the same object in
            // this list, so the recomputed totals include them.
            var details = res.RoyaltyFundDetails ?? new List<RoyaltyFundDetailEntity>();
            if (royaltyFundDetail.Id == Guid.Empty)
            {
                royaltyFundDetail.Id = Guid.NewGuid();
            }
            else
            {
                getDetail = details.FirstOrDefault(x => x.Id == royaltyFundDetail.Id);

                if (getDetail == null)
                {
                    throw new ArgumentException("RoyaltyFundDetailNotFound");
                }

                if (getDetail.CreatedByUserId != actor.UserId)
                {
                    throw new ArgumentException("NotPermitUpdateRoyaltyFundDetail");
                }
            }

            // Editing overwrites every listed field from the request, including ones the caller
            // leaves at their defaults.
            if (getDetail != null)
            {
                getDetail.Author = royaltyFundDetail.Author;
                getDetail.RoyaltyCoefficient = royaltyFundDetail.RoyaltyCoefficient;
                getDetail.TotalAmount = royaltyFundDetail.TotalAmount;
                getDetail.RoyaltyTypeId = royaltyFundDetail.RoyaltyTypeId;
                getDetail.RoyaltyTypeName = royaltyFundDetail.RoyaltyTypeName;
                getDetail.StandardRoyaltyTypeId = royaltyFundDetail.StandardRoyaltyTypeId;
                getDetail.StandardRoyaltyTypeName = royaltyFundDetail.StandardRoyaltyTypeName;
                getDetail.DepartmentGroupId = royaltyFundDetail.DepartmentGroupId;
                getDetail.DepartmentGroupName = royaltyFundDetail.DepartmentGroupName;
                getDetail.IsPaid = royaltyFundDetail.IsPaid;
                getDetail.Description = royaltyFundDetail.Description;
                getDetail.Ref = royaltyFundDetail.Ref;
                getDetail.IsAgain = royaltyFundDetail?.IsAgain;
                getDetail.UpdateTracking(actor.UserId);
            }
            else
            {
                var addItem =
                    AutoMapperUtils.AutoMap<RoyaltyFundDetailUpdateRequestModel, RoyaltyFundDetailEntity>(
                        royaltyFundDetail);
                addItem.ApplicationId = applicationId;
                addItem.CreateTracking(actor.UserId);
                // A new row gets both creation and update tracking from the acting user before it
                // joins the list.
                addItem.UpdateTracking(actor.UserId);
                details.Add(addItem);
            }

            // Totals are recomputed before the patch so that the patch request carries them.
            UpdateRoyaltyFundTotal(res, details);

            var resul = await PatchUpdateAsync(applicationId,
                new RoyaltyFundPatchUpdateRequest
                {
                    Id = res.Id,
                    RoyaltyFundDetails = details,
                    TotalRoyaltyCoefficient = res.TotalRoyaltyCoefficient,
                    TotalAmount = res.TotalAmount,
                    ArticleType = res.ArticleType
                }, actor);
            var result = new List<RoyaltyFundDetailResponeModel>();
            // The result lists every detail row on the patched fund, not only the one saved.
            foreach (var item in resul.RoyaltyFundDetails)
            {
                result.Add(await _royaltyFundDetailModelFactory.ConvertToResModel(item));
            }

            return result;
        }

        /// <summary>
        /// Only the user who created the row may delete it. After the delete, the remaining rows
        /// are reloaded, totals are recomputed over them and the fund is patched. The reloaded rows
        /// are converted for the response.
        /// </summary>
        public virtual async Task<IEnumerable<RoyaltyFundDetailResponeModel>> DeleteDetailAsync(
            Guid applicationId,
            Guid royaltyFundId,
            Guid royaltyFundDetailId,
            RequestUser actor)
        {
            var exist = await FindAsync(applicationId, royaltyFundId);
            if (exist == null)
            {
                throw new ArgumentException("RoyaltyFundNotFound");
            }

            var getDetail = exist.RoyaltyFundDetails?.FirstOrDefault(x => x.Id == royaltyFundDetailId);
            if (getDetail == null)
            {
                throw new ArgumentException("RoyaltyFundDetailNotFound");
            }

            if (getDetail.CreatedByUserId != actor.UserId)
            {
                throw new ArgumentException("NotPermitDeleteRoyaltyFundDetail");
            }

            await _royaltyFundDetailRepository.DeleteAsync(applicationId, royaltyFundDetailId);
            var result = new List<RoyaltyFundDetailResponeModel>();
            // Reading again after the delete keeps the removed row out of the totals and the
            // response. If no rows remain, both totals become zero.
            var getRoyaltyDetails = await _royaltyFundDetailRepository.ListByParentId(applicationId, royaltyFundId);
            UpdateRoyaltyFundTotal(exist, getRoyaltyDetails);
            // The patch result is not used here; the response is built from getRoyaltyDetails.
            await PatchUpdateAsync(applicationId,
                new RoyaltyFundPatchUpdateRequest
                {
                    Id = exist.Id,
                    RoyaltyFundDetails = getRoyaltyDetails,
                    TotalRoyaltyCoefficient = exist.TotalRoyaltyCoefficient,
                    TotalAmount = exist.TotalAmount
                }, actor);
            foreach (var item in getRoyaltyDetails)
            {
                result.Add(await _royaltyFundDetailModelFactory.ConvertToResModel(item));
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Overwrites the model's totals with sums over the latest row per royalty type. Example:
        /// type A rows with coefficients 2 (older) and 3 (newer), plus type B with 1, give a total
        /// coefficient of 3 + 1 = 4. An empty list gives zero for both totals.
        /// </summary>
        protected virtual void UpdateRoyaltyFundTotal(RoyaltyFundResponseModel royalty
            , List<RoyaltyFundDetailEntity> details)
        {
            var lastRows = details.GroupBy(r => r.RoyaltyTypeId)
                .Select(group =>
                    group.OrderByDescending(r => r.LastModifiedOnDate)
                        .FirstOrDefault()
                )
                .ToList();
            royalty.TotalRoyaltyCoefficient = lastRows.Sum(x => x.RoyaltyCoefficient);
            royalty.TotalAmount = lastRows.Sum(x => x.TotalAmount);
        }

        /// <summary>
        /// Returns the repository's count for the same query model without changing it.
        /// </summary>
        public async Task<int> GetCountAsync(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            var result = await _royaltyFundRepository.GetCountAsync(applicationId, queryModel);
            return result;
        }
    }
}
