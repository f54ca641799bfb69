/*
 * Stores, finds and soft-deletes layout rows scoped to one application, over an EF Core context
 * with a per-layout cache in front of lookups by id. Reads by id go through FindAsync, which uses
 * the cache unless told to skip it; code lookups and list queries go straight to the database.
 * Save, patch and delete loop over their inputs, stage an add or update on the context for each,
 * drop that layout's cache key, then commit once with SaveChangesAsync at the end. Deleting only
 * sets IsDeleted, and every read except FindByCodeIncludeIsDeletedAsync filters deleted rows out.
 * Each single-item overload wraps its item in an array and calls the batch form.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
#pragma warning disable CS8603
#pragma warning disable CS8618
namespace GALREVAN.WidgetMng.Business
{
    /// <summary>
    /// LayoutRepository
    /// </summary>
    public class LayoutRepository : ILayoutRepository
    {
        /// <summary>
        /// Start of every cache key built by BuildCacheKey.
        /// </summary>
        private const string CachePrefix = "GALREVAN-layout-";
        private readonly WidgetMngDataContext _dbContext;
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutRepository"/> class.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        public LayoutRepository(WidgetMngDataContext dbContext, ICacheService cacheService)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// GetAllAsync
        /// </summary>
        public virtual async Task<Pagination<LayoutEntity>> GetAllAsync(
            Guid applicationId,LayoutQueryModel queryModel)
        {
            // Missing paging values are written back into the caller's model, so an empty request
            // reads page 1 with 20 rows.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            queryModel.Sort = queryModel.Sort.FormatSortInput();
            var query = BuildQuery(applicationId, queryModel);
            var orderBy = string.Empty;
            // An empty sort or "-LastModifiedOnDate" both order newest-first here and leave
            // orderBy empty; any other sort string goes to GetPagedOrderAsync as orderBy for it to
            // apply.
            if (string.IsNullOrWhiteSpace(queryModel.Sort)
                || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                orderBy = queryModel.Sort;
            }
            return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
        }
        /// <summary>
        /// FindAsync
        /// </summary>
        public virtual Task<LayoutEntity> FindAsync(Guid applicationId, Guid layoutId)
        {
            // The default lookup reads through the cache.
            return FindAsync(applicationId,layoutId, ignoreCache: false);
        }
        public virtual async Task<LayoutEntity> FindAsync(Guid applicationId, Guid layoutId, bool ignoreCache)
        {
            var cacheKey = BuildCacheKey(applicationId, layoutId);
            // Skipping the cache still writes the fresh result under the same key, so later cached
            // reads see it; a null result is stored as it is.
            if (ignoreCache)
            {
                var res = await FindWithoutCacheAsync(applicationId, layoutId);
                await _cacheService.Set(cacheKey, res);
                return res;
            }
            // The uncached query is passed to GetOrCreate as the factory for this application and
            // layout key.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await FindWithoutCacheAsync(applicationId, layoutId);
            });
        }
        public virtual async Task<LayoutEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            // Live rows only and not tracked, so a caller that changes the result must attach it
            // again.
            return await _dbContext.LayoutEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code && !x.IsDeleted);
        }
        public virtual async Task<LayoutEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code)
        {
            // Unlike FindByCodeAsync this also returns deleted rows, which lets SaveAsync revive a
            // layout by its code.
            return await _dbContext.LayoutEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }
        /// <summary>
    /// SaveAsync
    /// </summary>
    public virtual async Task<IEnumerable<LayoutEntity>> SaveAsync(Guid applicationId,LayoutRequestModel entity, Guid actorId)
    {
        return await SaveAsync(applicationId,new[] { entity }, actorId);
    }

    /// <summary>
    /// Full replace: every mapped field is overwritten from the request. Example: a request with
    /// Code "home" and Id A, where a deleted row with code "home" and Id B exists, ends with e.Id
    /// set to B and row B updated with IsDeleted false.
    /// </summary>
    public virtual async Task<IEnumerable<LayoutEntity>> SaveAsync(Guid applicationId,IEnumerable<LayoutRequestModel> entities, Guid actorId)
    {
            var updated = new List<LayoutEntity>();

            foreach (var e in entities)
            {
                LayoutEntity? x = null;
                // A non-empty Code takes priority over Id. When a layout with that code, live or
                // deleted, exists in the application, its Id replaces whatever Id the request
                // carried, so the request updates (and undeletes) that row.
                if (!string.IsNullOrEmpty(e.Code))
                {
                    x = await FindByCodeIncludeIsDeletedAsync(applicationId, e.Code);
                    if (x != null)
                    {
                        e.Id = x.Id;
                    }
                }
                // With no match by code, an empty Id gets a new Guid and falls to the create
                // branch; a set Id is looked up through the cached FindAsync, which ignores
                // deleted rows.
                if (x == null)
                {
                    if (e.Id == Guid.Empty)
                    {
                        e.Id = Guid.NewGuid();
                    }
                    else
                    {
                        x = await FindAsync(applicationId, e.Id);
                    }
                }
                if (x == null)
                {
                    // AutoMap copies the request onto a new entity, and the lines below fix the
                    // fields the request must not decide: owner application, tracking and deletion
                    // flag.
                    x = e.AutoMap<LayoutRequestModel, LayoutEntity>();
                    x.ApplicationId = applicationId;
                    x.CreateTracking(actorId);
                    x.UpdateTracking(actorId);
                    x.IsDeleted = false;
                    _dbContext.LayoutEntities.Add(x);
                    InvalidCache(applicationId, x.Id);
                    updated.Add(x);
                }
                else
                {
                    // Nulls and blanks in the request are copied as well, unlike PatchUpdateAsync,
                    // which keeps old values for them.
                    x.Code  = e.Code;
                    x.Name = e.Name;
                    x.Content = e.Content;
                    x.Panes = e.Panes;
                    x.LayoutPath = e.LayoutPath;
                    x.ImageUrl = e.ImageUrl;
                    x.Order = e.Order;
                    x.LabelsObjs = e.LabelsObjs;
                    x.MetadataContentObj = e.MetadataContentObj;
                    x.IsDeleted = false;
                    
                    x.UpdateTracking(actorId);
                    // The entity came from an untracked query or the cache, so Update attaches it
                    // and marks it modified.
                    _dbContext.LayoutEntities.Update(x);
                    InvalidCache(applicationId, x.Id);
                    updated.Add(x);
                }
            }
            // One commit for the whole batch; the cache keys are already removed before it runs.
            await _dbContext.SaveChangesAsync();
            return updated;
        }
        /// <summary>
        /// PatchUpdateAsync
        /// </summary>
        public virtual async Task<IEnumerable<LayoutEntity>> PatchUpdateAsync(Guid applicationId,LayoutPatchUpdateRequestModel entity
            , Guid actorId)
        {
            return await PatchUpdateAsync(applicationId,new[] { entity }, actorId);
        }
        /// <summary>
        /// PatchUpdateAsync
        /// </summary>
        public virtual async Task<IEnumerable<LayoutEntity>> PatchUpdateAsync(Guid applicationId,IEnumerable<LayoutPatchUpdateRequestModel> entities
            , Guid actorId)
        {
            // Partial update: only the fields the request supplies are changed, and an id that
            // matches no live row creates a new layout.
            List<LayoutEntity> result = new List<LayoutEntity>();

            foreach (var entity in entities)
            {
                bool createNew = false;
                LayoutEntity? x = null;
                // Lookup goes through the cache, so a deleted or unknown id gives null and leads
                // to creation.
                if (entity.Id != Guid.Empty)
                {
                    x = await FindAsync(applicationId, entity.Id);
                }
                else
                {
                    entity.Id = Guid.NewGuid();
                }
                if (x == null)
                {
                    // New rows start from an AutoMap copy of the request, then get the owner
                    // application and creation tracking.
                    x = entity.AutoMap<LayoutPatchUpdateRequestModel, LayoutEntity>();
                    x.ApplicationId = applicationId;
                    x.CreateTracking(actorId);
                    createNew = true;
                }
                // Update tracking is set on new and existing rows alike.
                x.UpdateTracking(actorId);

                // Blank or whitespace strings count as absent, so a patch cannot clear text
                // fields. Example: Name "  " leaves the stored name as it is.
                if (!string.IsNullOrWhiteSpace(entity.Name))
                {
                    x.Name = entity.Name;
                }
                if (!string.IsNullOrWhiteSpace(entity.Code))
                {
                    x.Code = entity.Code;
                }
                if (!string.IsNullOrWhiteSpace(entity.LayoutPath))
                {
                    x.LayoutPath = entity.LayoutPath;
                }
                if (!string.IsNullOrWhiteSpace(entity.ImageUrl))
                {
                    x.ImageUrl = entity.ImageUrl;
                }
                if (!string.IsNullOrWhiteSpace(entity.Content))
                {
                    x.Content = entity.Content;
                }
                // Object fields and Order change only when they are non-null.
                if (entity.Panes != null)
                {
                   x.Panes = entity.Panes;
                }
                if (entity.Order.HasValue)
                {
                    x.Order = entity.Order.Value;
                }
                if (entity.LabelsObjs != null)
                {
                    x.LabelsObjs = entity.LabelsObjs;
                }
                if (entity.MetadataContentObj != null)
                {
                    x.MetadataContentObj = entity.MetadataContentObj;
                }
                // createNew picks Add or Update, because a row found by FindAsync is untracked and
                // must be attached as modified.
                if (createNew)
                {
                    _dbContext.LayoutEntities.Add(x);
                }
                else
                {
                    _dbContext.LayoutEntities.Update(x);
                }
                InvalidCache(applicationId, x.Id);
                result.Add(x);
            }
            await _dbContext.SaveChangesAsync();
            return result;
        }
        /// <summary>
        /// DeleteAsync
        /// </summary>
        public virtual async Task<LayoutEntity?> DeleteAsync(Guid applicationId,Guid id, Guid actorId)
        {
            // Returns null when the id matched no live layout in this application.
            var lstExist = await DeleteAsync(applicationId,new[] { id }, actorId);
            InvalidCache(applicationId, id);
            return lstExist.FirstOrDefault();
        }
        /// <summary>
        /// DeleteAsync
        /// </summary>
        public virtual async Task<IEnumerable<LayoutEntity?>> DeleteAsync(Guid applicationId,Guid[] deleteIds, Guid actorId)
        {
            var lstExist = new List<LayoutEntity?>();
            foreach (var item in deleteIds)
            {
                // Ids that match no live row, including rows already deleted or owned by another
                // application, are skipped and left out of the result.
                var x = await FindAsync(applicationId, item);
                if (x != null)
                {
                    // Soft delete: the row stays, and the IsDeleted filter in every other read
                    // hides it.
                    x.IsDeleted = true;
                    _dbContext.LayoutEntities.Update(x);
                    lstExist.Add(x);
                    InvalidCache(applicationId, x.Id);
                }
            }
            // Commits even when no id matched.
            await _dbContext.SaveChangesAsync();
            return lstExist;
        }
        #region BuildQuery

        private IQueryable<LayoutEntity> BuildQuery(Guid applicationId,LayoutQueryModel queryModel)
        {
            // Every query starts limited to this application's live rows; each filter below
            // narrows it further.
            var query = _dbContext.LayoutEntities
                .Where(x => x.ApplicationId == applicationId && !x.IsDeleted);
            
            if (queryModel.Id.HasValue)
            {
                query = query.Where(x => x.Id == queryModel.Id.Value);
            }

            // ListId is ANDed with Id when both are given.
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // The terms are ORed together, so a row passes if any term occurs in its Name or
                // Code; the combined predicate is then ANDed onto the query.
                var textSearchPredicate = LinqKit.PredicateBuilder.New<LayoutEntity>();
                foreach (var item in queryModel.ListTextSearch)
                {
                    textSearchPredicate = textSearchPredicate.Or(p => p.Name.Contains(item.ToLower()) ||
                           p.Code.Contains(item.ToLower()));
                }
                query = query.Where(textSearchPredicate);
            }
            // Applied on top of any ListTextSearch filter, so a row must match both.
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var searchText = queryModel.FullTextSearch.ToLower();
                query = query.Where(x =>
                    x.Name.Contains(searchText) ||
                    x.Code.Contains(searchText));
            }
            return query;
        }

        
        

        /// <summary>
        /// The database read behind both cached and uncached FindAsync; it returns deleted rows as
        /// null.
        /// </summary>
        private async Task<LayoutEntity?> FindWithoutCacheAsync(Guid applicationId, Guid layoutId)
        {
            return await _dbContext.LayoutEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == layoutId && !x.IsDeleted);
        }
        #endregion
        #region Cache
        private string BuildCacheKey(Guid applicationId, Guid layoutId)
        {
            // Keys come out as "GALREVAN-layout--{applicationId}-{layoutId}", with a double dash
            // because the prefix already ends in "-". Anything else that builds or removes these
            // keys must use the same form.
            return $"{CachePrefix}-{applicationId}-{layoutId}";
        }
        /// <summary>
        /// Removes one layout's cached entry using the same key form FindAsync reads and writes.
        /// </summary>
        public void InvalidCache(Guid applicationId, Guid layoutId)
        {
            var cacheKey = BuildCacheKey(applicationId, layoutId);
            _cacheService.Remove(cacheKey);
        }
        #endregion
    }
}
