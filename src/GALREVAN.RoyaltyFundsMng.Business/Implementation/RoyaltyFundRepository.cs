/*
 * Provides data access for royalty fund records, scoped per application, with a per-record cache
 * in front of single-record reads. Reads by id go through FindAsync, which asks the cache first
 * and queries the database only on a miss; list and lookup methods reach single records through
 * it. List, page and count methods share BuildQuery for filtering. Every write path saves through
 * the shared DbContext and then removes the cache entry of each touched record, so the next
 * FindAsync reloads it from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Cache;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.RoyaltyFundsMng.Db;
using GALREVAN.RoyaltyFundsMng.Entities;
using Microsoft.EntityFrameworkCore;
using LinqKit;

namespace GALREVAN.RoyaltyFundsMng.Business.Implementation
{
    public class RoyaltyFundRepository : IRoyaltyFundRepository
    {
        /// <summary>
        /// Prefix of every cache key built by BuildCacheKey; the application id and record id
        /// follow it.
        /// </summary>
        private const string CachePrefix = "News-RoyaltyFund-";
        /// <summary>
        /// One context is shared by all methods, so entities added, updated or removed in a write
        /// method are committed together by that method's single SaveChangesAsync call.
        /// </summary>
        private readonly RoyaltyFundsMngDbContext _dbContext;
        private readonly ICacheService _cacheService;

        public RoyaltyFundRepository(RoyaltyFundsMngDbContext dbContext,
                                     ICacheService cacheService)
        {
            this._dbContext = dbContext;
            this._cacheService = cacheService;
        }

        #region Public methods
        /// <summary>
        /// Return list of all royalty funds matching the query
        /// </summary>
        /// <param name="queryModel">Query models</param>
        /// <returns>Royalty funds</returns>
        public virtual async Task<IEnumerable<RoyaltyFundEntity>> ListAllAsync(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            // Sets the paging values on the caller's model before the query is built.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;

            // Get the ids from database
            var ids = await this.BuildQuery(applicationId, queryModel).Select(x => x.Id).ToListAsync();
            var res = new List<RoyaltyFundEntity>();

            foreach (var id in ids)
            {
                var obj = await this.FindAsync(applicationId, id);
                res.Add(obj);
            }
            return res;
        }

        /// <summary>
        /// Return Pagination of royalty funds
        /// </summary>
        /// <param name="queryModel">Query models</param>
        /// <returns>Royalty fund reports</returns>
        public virtual async Task<Pagination<RoyaltyFundEntity>> GetAllAsync(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            // BuildQuery fills in defaults of 20 and 1 for PageSize and CurrentPage when they are
            // null, which is why the nullable values can be cast to int further down.
            var query = this.BuildQuery(applicationId, queryModel);
            string orderBy = string.Empty;
            // An empty sort or the descending LastModifiedOnDate sort is applied here as a LINQ
            // ordering, and orderBy stays empty for GetPagedAsync. Any other sort text is handed
            // to GetPagedAsync unchanged.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                orderBy = queryModel.Sort;
            }

            var pagination = await query
                                    .GetPagedAsync((int)queryModel.CurrentPage, (int)queryModel.PageSize, orderBy);

            return pagination;
        }

        /// <summary>
        /// Return count of royalty funds
        /// </summary>
        /// <param name="queryModel">Query models</param>
        /// <returns>Number of royalty funds</returns>
        public virtual async Task<int> GetCountAsync(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            // Counts with the same filters as the list methods; BuildQuery adds no paging, so this
            // is the total number of matches.
            var query = this.BuildQuery(applicationId, queryModel);
            var result = await query.CountAsync();
            return result;
        }

        /// <summary>
        /// Find royalty fund by identifier
        /// </summary>
        /// <param name="id">Royalty fund identifier</param>
        /// <returns>Royalty fund information</returns>
        public virtual async Task<RoyaltyFundEntity> FindAsync(Guid applicationId, Guid id)
        {
            // The key includes the application id, so the same record id under two applications
            // gives two separate cache entries.
            var cacheKey = this.BuildCacheKey(applicationId, id);
            // Get from cache
            var cacheValue = await this._cacheService.GetOrCreate(cacheKey, async () =>
            {
                // Runs only on a cache miss. The application id is part of the filter, so a record
                // that exists under another application is not found.
                return await this._dbContext.RoyaltyFunds.AsNoTracking()
                                                            .FirstOrDefaultAsync(x => x.ApplicationId == applicationId
                                                                                    && x.Id == id);
            });

            return cacheValue;
        }

        /// <summary>
        /// Find royalty fund by article identifier
        /// </summary>
        /// <param name="articleId">Article identifier</param>
        /// <returns>Royalty fund information</returns>
        public virtual async Task<RoyaltyFundEntity?> FindByArticleAsync(Guid applicationId, Guid articleId)
        {
            // Only the id is selected; the full record is then loaded through FindAsync, so it
            // comes from the cache when present.
            var royaltyFundId = await this._dbContext.RoyaltyFunds
                                        .AsNoTracking()
                                        .Where(x => x.ApplicationId == applicationId && x.ArticleId == articleId)
                                        .Select(x => x.Id)
                                        .FirstOrDefaultAsync();
            // FirstOrDefaultAsync on a Guid projection yields Guid.Empty when no row matches,
            // which is taken to mean no royalty fund exists for the article.
            if (royaltyFundId == Guid.Empty)
            {
                return null;
            }

            var royaltyFund = await this.FindAsync(applicationId, royaltyFundId);
            return royaltyFund;
        }

        /// <summary>
        /// Updates a royalty fund
        /// </summary>
        /// <param name="royaltyFund">Royalty fund</param>
        /// <returns>Royalty fund that was updated</returns>
        public virtual async Task<RoyaltyFundEntity> SaveAsync(Guid applicationId, RoyaltyFundEntity royaltyFund, Guid actorId)
        {
            // Wraps the single fund in an array and returns the first element of the batch result.
            return (await this.SaveAsync(applicationId, new[] { royaltyFund }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates a royalty fund
        /// </summary>
        /// <param name="applicationId">Application id</param>
        /// <param name="royaltyFunds">Royalty funds</param>
        /// <param name="actorId">Actor id</param>
        /// <returns>Royalty funds that was updated or created</returns>
        /// <exception cref="Exception">Thrown when no changes were saved</exception>
        public virtual async Task<IEnumerable<RoyaltyFundEntity>> SaveAsync(Guid applicationId, IEnumerable<RoyaltyFundEntity> royaltyFunds, Guid actorId)
        {
            var updates = new List<RoyaltyFundEntity>();

            foreach (var royaltyFund in royaltyFunds)
            {
                // The existing record is looked up by id first and, failing that, by article id.
                // With an empty id, a new id is assigned and only the article lookup is tried. If
                // that lookup finds a fund, it is updated instead of a second fund being inserted
                // for the same article.
                RoyaltyFundEntity current = null;
                if (royaltyFund.Id == Guid.Empty)
                {
                    royaltyFund.Id = Guid.NewGuid();
                }
                else
                {
                    current = await this.FindAsync(applicationId, royaltyFund.Id);
                }

                if (current == null)
                {
                    // For example, an incoming fund with an empty id for an article that already
                    // has a fund: a fresh id is generated, FindAsync is skipped, the article
                    // lookup returns the existing fund, and that fund is updated under its own id.
                    current = await this.FindByArticleAsync(applicationId, royaltyFund.ArticleId);
                }

                // Every listed field is copied over, so a null or default value in the incoming
                // fund overwrites the stored value. ApplicationId, Id and creation tracking are
                // not among the copied fields.
                if (current != null)
                {
                    //Update
                    // Basic information
                    current.ArticleId = royaltyFund.ArticleId;
                    current.ArticleTitle = royaltyFund.ArticleTitle;
                    current.ArticleMainCategoryId = royaltyFund.ArticleMainCategoryId;
                    current.ArticleMainCategoryName = royaltyFund.ArticleMainCategoryName;
                    current.ArticleStorylineTypeId = royaltyFund.ArticleStorylineTypeId;
                    current.ArticleStorylineTypeName = royaltyFund.ArticleStorylineTypeName;
                    current.ArticleAuthors = royaltyFund.ArticleAuthors;
                    current.ArticleIsPublish = royaltyFund.ArticleIsPublish;
                    current.ArticlePublishOnDate = royaltyFund.ArticlePublishOnDate;
                    current.ArticlePublishStartDate = royaltyFund.ArticlePublishStartDate;
                    // Total
                    current.ArticlePublishEndDate = royaltyFund.ArticlePublishEndDate;
                    current.TotalRoyaltyCoefficient = royaltyFund.TotalRoyaltyCoefficient;
                    current.TotalAmount = royaltyFund.TotalAmount;
                    current.Status = royaltyFund.Status;

                    // Metadata
                    current.MetaContentType = royaltyFund.MetaContentType;
                    current.MetadataContentObjs = royaltyFund.MetadataContentObjs;

                    current.UpdateTracking(actorId);
                    // Records from FindAsync are read without tracking, so Update attaches the
                    // record and marks it modified for the upcoming save.
                    this._dbContext.RoyaltyFunds.Update(current);
                    updates.Add(current);
                }
                else
                {
                    // Insert
                    royaltyFund.ApplicationId = applicationId;
                    royaltyFund.CreateTracking(actorId);
                    royaltyFund.UpdateTracking(actorId);

                    this._dbContext.RoyaltyFunds.Add(royaltyFund);
                    updates.Add(royaltyFund);
                }
            }

            // All inserts and updates of the batch are saved in one call. An empty input list
            // saves nothing, returns zero and so ends in the exception below.
            var res = await this._dbContext.SaveChangesAsync();
            if (res <= 0)
            {
                throw new Exception("Royalty fund updated failed.");
            }

            // Cache entries are removed only after the save succeeded, keyed by the id of the
            // stored record, which for an article match is the existing record's id.
            foreach (var item in updates)
            {
                this.InvalidCache(applicationId, item.Id);
            }

            return updates;
        }

        /// <summary>
        /// Updatable patch royalty fund
        /// </summary>
        /// <param name="applicationId">Application identifier</param>
        /// <param name="patchRequestModel">Request models</param>
        /// <param name="actorId">Acctor identifier</param>
        /// <returns>Royalty funds that was updated or created</returns>
        public virtual async Task<RoyaltyFundEntity> PatchUpdateAsync(Guid applicationId, RoyaltyFundPatchUpdateRequest patchRequestModel, Guid actorId)
        {
            // Wraps the single request in an array and returns the first element of the batch
            // result.
            return (await this.PatchUpdateAsync(applicationId, new[] { patchRequestModel }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updatable patch royalty funds
        /// </summary>
        /// <param name="applicationId">Application identifier</param>
        /// <param name="patchRequestModels">Request models</param>
        /// <param name="actorId">Acctor identifier</param>
        /// <returns>Royalty funds that was updated or created</returns>
        public virtual async Task<IEnumerable<RoyaltyFundEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<RoyaltyFundPatchUpdateRequest> patchRequestModels, Guid actorId)
        {
            var updated = new List<RoyaltyFundEntity>();

            foreach (var model in patchRequestModels)
            {
                // A request whose id is not found creates a new record under exactly that id.
                // Unlike SaveAsync, no lookup by article is made.
                var entity = await this.FindAsync(applicationId, model.Id);
                var isCreated = false;

                if (entity == null)
                {
                    entity = new RoyaltyFundEntity();

                    isCreated = true;
                    entity.ApplicationId = applicationId;
                    entity.Id = model.Id;
                    entity.CreateTracking(actorId);
                }

                // Basic information
                if (!string.IsNullOrWhiteSpace(model.ArticleTitle))
                {
                    entity.ArticleTitle = model.ArticleTitle;
                }

                if (model.ArticleMainCategoryId.HasValue)
                {
                    entity.ArticleMainCategoryId = model.ArticleMainCategoryId;
                }

                if (!string.IsNullOrWhiteSpace(model.ArticleMainCategoryName))
                {
                    entity.ArticleMainCategoryName = model.ArticleMainCategoryName;
                }

                if (model.ArticleStorylineTypeId.HasValue)
                {
                    entity.ArticleStorylineTypeId = model.ArticleStorylineTypeId;
                }

                if (!string.IsNullOrWhiteSpace(model.ArticleStorylineTypeName))
                {
                    entity.ArticleStorylineTypeName = model.ArticleStorylineTypeName;
                }

                if (model.ArticleAuthors != null)
                {
                    entity.ArticleAuthors = model.ArticleAuthors;
                }

                if (model.ArticleIsPublish.HasValue)
                {
                    entity.ArticleIsPublish = model.ArticleIsPublish.Value;
                }

                if (model.ArticlePublishStartDate.HasValue)
                {
                    entity.ArticlePublishStartDate = model.ArticlePublishStartDate.Value;
                }

                // Total
                if (model.TotalRoyaltyCoefficient.HasValue)
                {
                    entity.TotalRoyaltyCoefficient = model.TotalRoyaltyCoefficient.Value;
                }

                if (model.TotalAmount.HasValue)
                {
                    entity.TotalAmount = model.TotalAmount.Value;
                }

                if (model.StatusObj.HasValue)
                {
                    entity.StatusObj = model.StatusObj.Value;
                }

                // Metadata

                if (model.MetadataContentObjs != null)
                {
                    entity.MetadataContentObjs = model.MetadataContentObjs;
                }

                if (!string.IsNullOrWhiteSpace(model.MetaContentType))
                {
                    entity.MetaContentType = model.MetaContentType;
                }

                // Update tracking is stamped for new and existing records alike; creation tracking
                // was set above only for new ones.
                entity.UpdateTracking(actorId);
                if (isCreated)
                {
                    this._dbContext.RoyaltyFunds.Add(entity);
                }
                else
                {
                    this._dbContext.RoyaltyFunds.Update(entity);
                }

                updated.Add(entity);
            }

            // Unlike SaveAsync, the number of saved rows is not checked here.
            await this._dbContext.SaveChangesAsync();

            // Cache entries are removed after the save so that later reads see the patched values.
            foreach (var item in updated)
            {
                this.InvalidCache(applicationId, item.Id);
            }

            return updated;
        }

        /// <summary>
        /// Delete royalty fund by identifier
        /// </summary>
        /// <param name="id">Royalty fund identifier</param>
        /// <returns>Royalty fund that was deleted</returns>
        public virtual async Task<RoyaltyFundEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // Loading through FindAsync keeps the deletion within the given application. An id
            // that does not exist there raises an ArgumentException before anything is removed.
            var royaltyFund = await this.FindAsync(applicationId, id);
            if (royaltyFund == null)
            {
                throw new ArgumentException("RoyaltyFundNotFound");
            }

            // Delete it
            this._dbContext.Remove(royaltyFund);
            // Remove attaches the untracked record as deleted; this call issues the delete.
            await this._dbContext.SaveChangesAsync();

            // The cache entry is removed after the delete; a following FindAsync for this id goes
            // back to the database.
            this.InvalidCache(applicationId, royaltyFund.Id);

            return royaltyFund;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Build queryable object
        /// </summary>
        /// <param name="queryModel">Query models</param>
        /// <returns>queryable object</returns>
        protected virtual IQueryable<RoyaltyFundEntity> BuildQuery(Guid applicationId, RoyaltyFundQueryModel queryModel)
        {
            // Assign the default values
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            // Defaults are written back into the caller's model, so callers that read paging
            // values after this call see 20 and 1 in place of null.
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);

            // Every filter below is added with Where, so the conditions combine with AND, and all
            // start from the application's own records.
            var query = this._dbContext.RoyaltyFunds.AsNoTracking().Where(q => q.ApplicationId == applicationId);

            // Find by ids
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // The terms are joined with Or. For example, the terms "tax" and "sport" match a
                // record whose title, main category name or storyline type name contains either
                // word. The term list as a whole is then combined with AND with the other filters.
                var predicate = PredicateBuilder.New<RoyaltyFundEntity>();

                foreach (var item in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(q => q.ArticleTitle.Contains(item) || q.ArticleMainCategoryName.Contains(item) || q.ArticleStorylineTypeName.Contains(item));
                }

                query = query.Where(predicate);
            }

            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                // Copies the text into a local so the expression captures the string value.
                string FullTextSearch = queryModel.FullTextSearch;
                query = query.Where(q => q.ArticleTitle.Contains(FullTextSearch)
                                        || q.ArticleMainCategoryName.Contains(FullTextSearch)
                                        || q.ArticleStorylineTypeName.Contains(FullTextSearch));
            }

            // Find by authors
            if (queryModel.Author != null)
            {
                // Matches records whose ArticleAuthorJsons contains the given author value.
                query = query.Where(q => q.ArticleAuthorJsons.Contains(queryModel.Author));
            }

            if (!string.IsNullOrEmpty(queryModel.ArticleType))
            {
                query = query.Where(q => q.ArticleType == queryModel.ArticleType);
            }

            // Find by Status
            if (queryModel.StatusObj.HasValue)
            {
                // Compares the stored integer Status with the requested status converted to int.
                query = query.Where(q => q.Status == (int)queryModel.StatusObj);
            }

            // Find by storyline type
            if (queryModel.StorylineTypeId != null)
            {
                query = query.Where(q => q.ArticleStorylineTypeId == queryModel.StorylineTypeId);
            }

            // Find by main category
            if (queryModel.ArticleMainCategoryId != null)
            {
                query = query.Where(q => q.ArticleMainCategoryId == queryModel.ArticleMainCategoryId);
            }

            // Find by not the object in except status
            if (queryModel.ExceptStatusObj.HasValue)
            {
                // Excludes one status; it can be combined with the status filter above.
                query = query.Where(q => q.Status != (int)queryModel.ExceptStatusObj);
            }

            if (queryModel.Id != null)
            {
                query = query.Where(q => queryModel.Id == q.Id);
            }

            // Repeats the id-list filter already applied near the top of this method.
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(q => queryModel.ListId.Contains(q.Id));
            }

            if (queryModel.PublishStartDate != null)
            {
                // Both date bounds are inclusive and are checked against ArticlePublishStartDate.
                // With both set, a record matches when its start date is neither before the first
                // bound nor after the second.
                query = query.Where(x => DateTime.Compare(x.ArticlePublishStartDate.Value, queryModel.PublishStartDate.Value) >= 0);
            }

            if (queryModel.PublishEndDate != null)
            {
                query = query.Where(x => DateTime.Compare(x.ArticlePublishStartDate.Value, queryModel.PublishEndDate.Value) <= 0);
            }

            return query;
        }

        /// <summary>
        /// Invalid the cache for the given royalty fund
        /// </summary>
        /// <param name="applicationId">Application identifier</param>
        /// <param name="id">Royalty fund identifier</param>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            // Removes the same key that FindAsync fills, so the next read for this record queries
            // the database.
            var cacheKey = this.BuildCacheKey(applicationId, id);
            this._cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            // Produces the prefix, the application id, a hyphen and the record id, each Guid in
            // its default hyphenated text form.
            var cacheKey = $"{CachePrefix}{applicationId}-{id}";
            return cacheKey;
        }

        #endregion
    }
}
