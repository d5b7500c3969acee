/*
 * Stores and reads royalty fund detail rows through Entity Framework Core, with every row scoped
 * to an application id and single rows cached by application id and row id. BuildQuery turns a
 * query model into one filtered query that the listing, paging and counting methods share.
 * ListAllAsync and ListByParentId fetch only matching ids, then load each row through FindAsync,
 * so those rows come from the cache when present. SaveAsync and DeleteAsync write to the database
 * first and then remove the affected cache entries, so the next FindAsync reloads fresh data.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.RoyaltyFundsMng.Business.Interfaces;
using GALREVAN.RoyaltyFundsMng.Db;
using GALREVAN.RoyaltyFundsMng.Entities;
using GALREVAN.RoyaltyFundsMng.Business.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Cache;
using LinqKit;

namespace GALREVAN.RoyaltyFundsMng.Business.Implementation
{
    /// <summary>
    /// Repository for royalty fund details; the injected context and cache are used across calls,
    /// so one instance's writes and reads share the same cache entries.
    /// </summary>
    public class RoyaltyFundDetailRepository : IRoyaltyFundDetailRepository
    {
        #region Properties
        /// <summary>
        /// Leading part of every cache key built by BuildCacheKey.
        /// </summary>
        private const string CachePrefix = "News-RoyaltyFundDetail-";
        private readonly RoyaltyFundsMngDbContext _dbContext;
        private readonly ICacheService _cacheService;        
        #endregion Properties

        #region Constructor
        public RoyaltyFundDetailRepository(RoyaltyFundsMngDbContext dbContext, ICacheService cacheService)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;     
        }
        #endregion Constructor     

        #region ListAllAsync
        /// <summary>
        /// Returns all matching rows without paging, in the order the id query yields them, issuing
        /// one FindAsync per id after the id query.
        /// </summary>
        public virtual async Task<List<RoyaltyFundDetailEntity>> ListAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            queryModel.CurrentPage = queryModel?.CurrentPage ?? 1;
            queryModel.PageSize = queryModel?.PageSize ?? 999;

            // Only ids are selected here; full rows are resolved one by one below so cached copies
            // are reused.
            var listId = await this.BuildQuery(applicationId, queryModel)
                .Select(x => x.Id)
                .ToListAsync();

            var res = new List<RoyaltyFundDetailEntity>();

            foreach (var id in listId)
            {
                var article = await this.FindAsync(applicationId, id);
                res.Add(article);
            }

            return res;
        }
        #endregion ListAllAsync

        #region GetAllAsync
        /// <summary>
        /// Returns one page of matching rows, newest modification first unless another sort is
        /// given.
        /// </summary>
        public virtual async Task<Pagination<RoyaltyFundDetailEntity>> GetAllAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            // BuildQuery runs first because it normalises Sort, fills in PageSize and CurrentPage
            // defaults, and GetPagedAsync below reads those values.
            var query = this.BuildQuery(applicationId, queryModel);
            var querySortProperty = string.Empty;

            // Matches on the formatted Sort; an empty sort or "-LastModifiedOnDate" orders here,
            // and any other value is handed to GetPagedAsync as a property sort instead.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                querySortProperty = queryModel.Sort;
            }

            var result = await query.AsNoTracking().GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, querySortProperty);

            return result;
        }
        #endregion GetAllAsync


        /// <summary>
        /// Returns every row of the application whose ParentId equals parentId, loading each
        /// through FindAsync so cached rows are reused.
        /// </summary>
        public virtual async Task<List<RoyaltyFundDetailEntity>> ListByParentId(Guid applicationId, Guid parentId)
        {
            var listId = await this._dbContext.RoyaltyFundDetail.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.ParentId == parentId)
                .Select(x => x.Id)
                .ToListAsync();

            var res = new List<RoyaltyFundDetailEntity>();

            foreach (var id in listId)
            {
                var article = await this.FindAsync(applicationId, id);
                res.Add(article);
            }

            return res;
        }

        #region CountAsync
        /// <summary>
        /// Counts rows matching the same filters BuildQuery applies for listing, with no paging.
        /// </summary>
        public virtual async Task<int> GetCountAsync(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            var query = this.BuildQuery(applicationId, queryModel);

            var result = await query.CountAsync();

            return result;
        }
        #endregion CountAsync

        #region FindAsync
        /// <summary>
        /// Cache-aside lookup: returns the cached row for this application and id, or loads it
        /// untracked from the database and stores it via GetOrCreate. The application id is part of
        /// both the key and the filter, so a row from another application is not returned.
        /// </summary>
        public virtual async Task<RoyaltyFundDetailEntity> FindAsync(Guid applicationId, Guid id)
        {
            var key = BuildCacheKey(applicationId, id);
            return await _cacheService.GetOrCreate(key,
                async () => await _dbContext.RoyaltyFundDetail
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id)
            );
        }
        #endregion FindAsync

        #region SaveAsync
        /// <summary>
        /// Saves one row through the batch SaveAsync and returns its saved form.
        /// </summary>
        public virtual async Task<RoyaltyFundDetailEntity> SaveAsync(Guid applicationId, RoyaltyFundDetailEntity royaltyFundDetail, Guid actorId)
        {
            var result = await this.SaveAsync(applicationId, new[] { royaltyFundDetail }, actorId);
            return result.FirstOrDefault();
        }
        #endregion SaveAsync


        #region DeleteAsync
        /// <summary>
        /// Deletes one row and returns it; throws ArgumentException with "RoyaltyFundNotFound" when
        /// FindAsync yields null for this application and id.
        /// </summary>
        public virtual async Task<RoyaltyFundDetailEntity> DeleteAsync(Guid applicationId, Guid id)
        {
            var royaltyFundDetail = await this.FindAsync(applicationId, id);
            if (royaltyFundDetail == null)
            {
                throw new ArgumentException("RoyaltyFundNotFound");
            }

            // The row came from FindAsync untracked or from the cache; Remove attaches it so
            // SaveChangesAsync issues the delete by key.
            _dbContext.Remove<RoyaltyFundDetailEntity>(royaltyFundDetail);
            await _dbContext.SaveChangesAsync();

            // Cache is cleared only after the delete succeeds; if SaveChangesAsync throws, the
            // cached row stays.
            this.InvalidCache(applicationId, royaltyFundDetail.Id);

            return royaltyFundDetail;
        }
        #endregion DeleteAsync

        #region BuildQuery
        /// <summary>
        /// Builds the filtered, untracked query for an application. It also writes back to
        /// queryModel: PageSize defaults to 20, CurrentPage to 1, and Sort is reformatted, so
        /// callers see those values afterwards. Every filter that is set is ANDed onto the query.
        /// </summary>
        protected virtual IQueryable<RoyaltyFundDetailEntity> BuildQuery(Guid applicationId, RoyaltyFundDetailQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);

            var query = this._dbContext.RoyaltyFundDetail
                .AsNoTracking()
                .Where(q => q.ApplicationId == applicationId);

            #region QueryModel Fields

            // Each term in ListTextSearch is ORed; a row matches when any term appears in any of
            // the four text fields, including the author JSON.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                ExpressionStarter<RoyaltyFundDetailEntity> or = PredicateBuilder.New<RoyaltyFundDetailEntity>();

                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    or = or.Or(q =>
                        q.RoyaltyTypeName.Contains(textSearch) ||
                        q.StandardRoyaltyTypeName.Contains(textSearch) ||
                        q.ArticleTitle.Contains(textSearch) ||
                        q.AuthorJson.Contains(textSearch)
                    );
                }
                query = query.Where(or);
            }

            // FullTextSearch is a single term checked against three fields; unlike ListTextSearch
            // it does not search the author JSON.
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var textSearch = queryModel.FullTextSearch;
                query = query.Where(q =>
                    q.StandardRoyaltyTypeName.Contains(textSearch) ||
                    q.RoyaltyTypeName.Contains(textSearch) ||
                    q.ArticleTitle.Contains(textSearch));
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }

            if (!string.IsNullOrEmpty(queryModel.AuthorName) && !string.IsNullOrWhiteSpace(queryModel.AuthorName))
            {
                query = query.Where(q => q.AuthorJson.Contains(queryModel.AuthorName));
            }

            // AuthorId is matched as a substring of the author JSON text, not as a column value.
            if (queryModel.AuthorId != null)
            {
                query = query.Where(q => q.AuthorJson.Contains(queryModel.AuthorId.ToString()));
            }

            if (!string.IsNullOrEmpty(queryModel.AuthorPseudonym) && !string.IsNullOrWhiteSpace(queryModel.AuthorPseudonym))
            {
                // This filter navigates the Author relation rather than the author JSON.
                query = query.Where(q => q.Author.AuthorPseudonym.Contains(queryModel.AuthorPseudonym.ToString()));
            }

            if (queryModel.ParentId.HasValue)
            {
                query = query.Where(q => q.ParentId == queryModel.ParentId.Value);
            }

            if (!string.IsNullOrEmpty(queryModel.DepartmentGroupName))
            {
                query = query.Where(q => q.DepartmentGroupName == queryModel.DepartmentGroupName);
            }
            if (!string.IsNullOrEmpty(queryModel.ArticleType))
            {
                query = query.Where(q => q.ArticleType == queryModel.ArticleType);
            }

            if (queryModel.DepartmentGroupId.HasValue)
            {
                query = query.Where(q => q.DepartmentGroupId == queryModel.DepartmentGroupId.Value);
            }

            if (!string.IsNullOrEmpty(queryModel.RoyaltyTypeName))
            {
                query = query.Where(q => q.RoyaltyTypeName == queryModel.RoyaltyTypeName);
            }

            if (!string.IsNullOrEmpty(queryModel.ArticleTitle))
            {
                query = query.Where(q => q.ArticleTitle == queryModel.ArticleTitle);
            }

            if (!string.IsNullOrEmpty(queryModel.StandardRoyaltyTypeName))
            {
                query = query.Where(q => q.StandardRoyaltyTypeName == queryModel.StandardRoyaltyTypeName);
            }

            if (queryModel.ArticleTitles != null && queryModel.ArticleTitles.Any())
            {
                query = query.Where(q => queryModel.ArticleTitles.Contains(q.ArticleTitle));
            }

            if (queryModel.Id != null)
            {
                query = query.Where(q => q.Id == queryModel.Id);
            }
            if (queryModel.StandardRoyaltyTypeId != null)
            {
                query = query.Where(x => x.StandardRoyaltyTypeId == queryModel.StandardRoyaltyTypeId);
            }
            if (queryModel.ParentStatus.HasValue)
            {
                query = query.Where(x => x.ParentStatus == (int)queryModel.ParentStatus.Value);
            }

            // Fromdate and Todate are both inclusive bounds on CreatedOnDate; for example Fromdate
            // 1 March and Todate 31 March keep a row created on either day at midnight.
            if (queryModel.Fromdate.HasValue)
            {
                query = query.Where(x => DateTime.Compare(x.CreatedOnDate.Value, queryModel.Fromdate.Value) >= 0);
            }

            if (queryModel.Todate.HasValue)
            {
                query = query.Where(x => DateTime.Compare(x.CreatedOnDate.Value, queryModel.Todate.Value) <= 0);
            }

            // IsGetAll must have a value here. When it is false, rows marked IsAgain point to
            // another row through Ref; the ids they reference are collected and those referenced
            // rows are dropped from the result.
            if (!queryModel.IsGetAll.Value)
            {
                // ToList runs this as a separate, immediate database query using the filters
                // applied so far; the ids are then compared as strings against Ref.
                var listRefId = query.Where(q => q.IsAgain == true).Select(q => q.Ref).ToList();

                query = query.Where(q => !listRefId.Contains(q.Id.ToString()));
            }
            #endregion QueryModel Fields

            return query;
        }
        #endregion BuildQuery       

        #region Common

        #region SaveAsync
        /// <summary>
        /// Inserts or updates a batch and commits it in one SaveChangesAsync. An empty batch
        /// returns null without touching the database. A row with the default Id gets a new Guid
        /// and is inserted; a row with an Id is looked up, updated if found and inserted with that
        /// Id if not.
        /// </summary>
        public virtual async Task<List<RoyaltyFundDetailEntity>> SaveAsync(Guid applicationId, IEnumerable<RoyaltyFundDetailEntity> royaltyFundDetails, Guid actorId)
        {
            if (!royaltyFundDetails.Any())
            {
                return null;
            }

            var updates = new List<RoyaltyFundDetailEntity>();
            foreach (var royaltyFundDetail in royaltyFundDetails)
            {              
                var origin = default(RoyaltyFundDetailEntity);

                if (royaltyFundDetail.Id == default)
                {
                    royaltyFundDetail.Id = Guid.NewGuid();
                }
                else
                {
                    // FindAsync limits the lookup to this application, so an Id belonging to
                    // another application is treated as not found and inserted.
                    origin = await this.FindAsync(applicationId, royaltyFundDetail.Id);
                }


                // Only the fields copied below are updated; ParentId, ArticleTitle, CreatedOnDate
                // and ApplicationId keep their stored values.
                if (origin != null)
                {
                    origin.ParentStatusObj = royaltyFundDetail.ParentStatusObj;
                    origin.ParentStatus = royaltyFundDetail.ParentStatus;
                    origin.Author = royaltyFundDetail.Author;
                    origin.AuthorJson = royaltyFundDetail.AuthorJson;
                    origin.RoyaltyCoefficient = royaltyFundDetail.RoyaltyCoefficient;                    
                    origin.TotalAmount = royaltyFundDetail.TotalAmount;
                    origin.RoyaltyTypeId = royaltyFundDetail.RoyaltyTypeId;
                    origin.RoyaltyTypeName = royaltyFundDetail.RoyaltyTypeName;
                    origin.StandardRoyaltyTypeId = royaltyFundDetail.StandardRoyaltyTypeId;
                    origin.StandardRoyaltyTypeName = royaltyFundDetail.StandardRoyaltyTypeName;
                    origin.DepartmentGroupId = royaltyFundDetail.DepartmentGroupId;
                    origin.DepartmentGroupName = royaltyFundDetail.DepartmentGroupName;
                    origin.IsPaid = royaltyFundDetail.IsPaid;
                    origin.Description = royaltyFundDetail.Description;
                    origin.IsPaid = royaltyFundDetail.IsPaid;
                    origin.Ref = royaltyFundDetail.Ref;
                    origin.ArticleType = royaltyFundDetail.ArticleType;

                    this._dbContext.RoyaltyFundDetail.Update(origin);
                    updates.Add(origin);
                }
                else
                {
                    // New rows must carry a CreatedOnDate; its time part is cut off, so 14:30 on a
                    // day is stored as midnight of that day.
                    royaltyFundDetail.CreatedOnDate = royaltyFundDetail.CreatedOnDate.Value.Date;
                    // The application id always comes from the argument, overriding whatever the
                    // incoming row carries.
                    royaltyFundDetail.ApplicationId = applicationId;

                    this._dbContext.RoyaltyFundDetail.Add(royaltyFundDetail);
                    updates.Add(royaltyFundDetail);
                }
            }          
            // All inserts and updates of the batch are committed together; if this throws, no
            // cache entry is removed.
            await this._dbContext.SaveChangesAsync();

            // Caches are cleared after the commit so later FindAsync calls read the saved values.
            foreach (var item in updates)
            {
                this.InvalidCache(applicationId, item.Id);
            }

            return updates;
        }
        #endregion SaveAsync


        /// <summary>
        /// Removes the cached copy of one row; used after every successful write.
        /// </summary>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            var key = BuildCacheKey(applicationId, id);
            _cacheService.Remove(key);
        }

        /// <summary>
        /// Joins the prefix, application id and row id with hyphens, e.g. application A and row B
        /// give "News-RoyaltyFundDetail-A-B".
        /// </summary>
        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            return $"{CachePrefix}{applicationId}-{id}";
        }
        #endregion Common
    }
}
