/*
 * Reads and writes portal navigation entries through an EF Core data context and caches
 * single-entry lookups by application and id. ListAllAsync filters ids with BuildQuery and then
 * loads each one through FindAsync, so cached copies are reused. GetAllAsync pages the same
 * filtered query for admin screens. SaveAsync and the delete methods change entities, commit once
 * with SaveChangesAsync, and only then remove each affected cache key, so the next FindAsync
 * reloads from the database. Reads use AsNoTracking, so writes attach the loaded entity through
 * Update or Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LinqKit;
using Microsoft.EntityFrameworkCore;

using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Cache;


using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Models.Navigation;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.WidgetMng.Business
{
    public class PortalNavigationRepository : IPortalNavigationRepository
    {
        /// <summary>
        /// The key format adds another hyphen after this prefix, giving
        /// "GALREVAN-portal-navigation--{app}-{id}".
        /// </summary>
        private const string CachePrefix = "GALREVAN-portal-navigation-";
        private readonly WidgetMngDataContext _dbContext;
        private readonly ICacheService _cacheService;

        public PortalNavigationRepository(WidgetMngDataContext dbContext, ICacheService cacheService)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Used for pre-browsing portal
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public virtual async Task<IEnumerable<PortalNavigationEntity>> ListAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel)
        {
            /** Because cache is only applied for 1 record of Find methods
             * and here no need to use cache
             */
            var queryIds = await BuildQuery(applicationId, queryModel)
                .Select(x => x.Id).ToListAsync();

            // Each id costs one cache lookup and, on a miss, one database query. No sort is
            // applied, so the order is the order the database returned the ids.
            var result = new List<PortalNavigationEntity>();
            foreach (var id in queryIds)
            {
                result.Add(await FindAsync(applicationId, id));
            }

            return result;
        }

        /// <summary>
        /// Used for admin management
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public virtual async Task<Pagination<PortalNavigationEntity>> GetAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel)
        {
            // Init default value
            queryModel.PageSize = queryModel.PageSize ?? 20;
            // With both values unset, the query returns page 1 with 20 rows.
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);
            var query = BuildQuery(applicationId, queryModel);

            var sortStr = string.Empty;
            // An empty sort, or "-LastModifiedOnDate", is applied here as newest-first and an
            // empty sortStr is passed on. Any other sort string is left for GetPagedOrderAsync to
            // apply.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) ||
                queryModel.Sort.Equals($"-{nameof(PortalNavigationEntity.LastModifiedOnDate)}"))
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            else sortStr = queryModel.Sort;

            return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortStr);
        }

        public virtual Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid navigationId)
        {
            return FindAsync(applicationId, navigationId, false);
        }

        /// <summary>
        /// Used by both admin and pre-browsing
        /// </summary>
        /// <param name="navigationId"></param>
        /// <returns></returns>
        public virtual async Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid navigationId, bool ignoreCache)
        {
            var cacheKey = BuildCacheKey(applicationId, navigationId);
            // Bypassing the cache still writes the fresh result into it, so later cached calls see
            // the reloaded row; the result is passed to Set even when it is null.
            if (ignoreCache)
            {
                var res = await FindWithoutCacheAsync(applicationId, navigationId);
                await _cacheService.Set(cacheKey, res);
                return res;
            }
            else
            {
                // The factory reads the row from the database when the cache service needs a value
                // for this key.
                return await _cacheService.GetOrCreate(cacheKey, async () =>
                {
                    return await FindWithoutCacheAsync(applicationId, navigationId);
                });
            }
        }

        public virtual async Task<PortalNavigationEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            // Matches the code exactly within the application. With no ordering, if several rows
            // share a code, it is not fixed which one comes back.
            return await _dbContext.NavigationEntities.AsNoTracking()
                        .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }

        public virtual async Task<IEnumerable<PortalNavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<PortalNavigationEntity> entities, Guid actorId)
        {
            var updated = new List<PortalNavigationEntity>();

            foreach (var entity in entities)
            {
                // A code match wins over the incoming id. For example, an entity with Id X and
                // Code "home", where "home" is stored under Id Y, takes Id Y and updates that row.
                PortalNavigationEntity existed = null;

                // Search by code
                if (!string.IsNullOrEmpty(entity.Code))
                {
                    existed = await FindByCodeAsync(applicationId, entity.Code);
                    if (existed != null)
                    {
                        entity.Id = existed.Id;
                    }
                }

                // Search by id
                if (existed == null)
                {
                    // With no code match and no id, the entity is inserted under a new Guid
                    // without a lookup.
                    if (entity.Id == Guid.Empty)
                    {
                        entity.Id = Guid.NewGuid();
                    }
                    else
                    {
                        // This lookup goes through the cache, so a cached copy may become the row
                        // that is updated.
                        existed = await FindAsync(applicationId, entity.Id);
                    }
                }

                // A new row always takes the method's applicationId and gets both its create and
                // its update stamps from the actor.
                if (existed == null)
                {
                    entity.ApplicationId = applicationId;
                    entity.CreateTracking(actorId);
                    entity.UpdateTracking(actorId);

                    await _dbContext.NavigationEntities.AddAsync(entity);

                    updated.Add(entity);
                    continue;
                }

                // Update
                existed.Type = entity.Type;
                existed.Code = entity.Code;
                existed.Name = entity.Name;
                existed.Title = entity.Title;
                existed.ObjectType = entity.ObjectType;
                existed.ObjectId = entity.ObjectId;
                existed.ParentId = entity.ParentId;
                existed.LinkTypeObj = entity.LinkTypeObj;
                existed.UrlPath = entity.UrlPath;
                existed.IconClass = entity.IconClass;
                existed.IconColor = entity.IconColor;
                existed.Order = entity.Order;
                existed.LabelsObjs = entity.LabelsObjs;
                existed.IsPublish = entity.IsPublish;
                existed.PublishStartDate = entity.PublishStartDate;
                existed.HasChild = entity.HasChild;

                // Only the fields copied above change. Id, ApplicationId and the creation stamps
                // keep their stored values.
                existed.UpdateTracking(actorId);

                // The loaded entity is untracked, so Update attaches it and marks its properties
                // as modified.
                _dbContext.NavigationEntities.Update(existed);

                updated.Add(existed);
            }

            // One commit covers the whole batch. If it throws, no cache entries are removed.
            await _dbContext.SaveChangesAsync();

            foreach (var r in updated)
            {
                // Invalidation runs after the commit, so a FindAsync made afterwards reloads the
                // saved row rather than the old cached one.
                InvalidCache(applicationId, r.Id);
            }

            return updated;
        }

        public virtual async Task<PortalNavigationEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // Returns null when the id is not found in the application.
            return (await DeleteAsync(applicationId, new Guid[] { id }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<PortalNavigationEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
        {
            var lstExist = new List<PortalNavigationEntity>();
            foreach (var id in deleteIds)
            {
                // Ids that are not found are skipped without error, and the returned list holds
                // only the rows that were removed.
                var existed = await FindAsync(applicationId, id);
                if (existed != null)
                {
                    // This is a physical delete: Remove attaches the untracked entity and marks it
                    // for deletion at SaveChangesAsync.
                    _dbContext.NavigationEntities.Remove(existed);
                    lstExist.Add(existed);
                }
            }

            await _dbContext.SaveChangesAsync();

            foreach (var r in lstExist)
            {
                InvalidCache(applicationId, r.Id);
            }

            return lstExist;
        }

        private IQueryable<PortalNavigationEntity> BuildQuery(Guid applicationId, PortalNavigationQueryModel queryModel)
        {
            var query = _dbContext.NavigationEntities.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId);

            if (queryModel.Id.HasValue)
            {
                // All filters below are combined with AND, so each one narrows the previous
                // result.
                query = query.Where(x => x.Id == queryModel.Id.Value);
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Within this group a row matches if any term appears in Name, Code or Title. For
                // example, terms "nav" and "menu" keep rows that contain either one, and the group
                // as a whole is ANDed with the other filters.
                var predicate = PredicateBuilder.New<PortalNavigationEntity>();
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(p => p.Name.Contains(textSearch.ToLower())
                        || p.Code.Contains(textSearch.ToLower())
                        || p.Title.Contains(textSearch.ToLower())
                        );
                }
                query = query.Where(predicate);
            }

            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                // This filter applies on top of ListTextSearch, so when both are given a row must
                // satisfy both.
                var textSearch = queryModel.FullTextSearch.ToLower();
                query = query.Where(x => x.Name.Contains(textSearch)
                    || x.Code.Contains(textSearch)
                    || x.Title.Contains(textSearch)
                    );
            }

            if (!string.IsNullOrWhiteSpace(queryModel.Type))
            {
                query = query.Where(x => x.Type == queryModel.Type);
            }

            if (queryModel.ParentId.HasValue)
            {
                query = query.Where(x => x.ParentId == queryModel.ParentId.Value);
            }

            // Publish-state filtering comes from the shared extension, which reads its criteria
            // from the same query model.
            query = PublishQueryExtensions.BuildPublishInfoQuery(queryModel, query);

            return query;
        }

        public void InvalidCache(Guid applicationId, Guid navigationId)
        {
            var cacheKey = BuildCacheKey(applicationId, navigationId);
            // Removes only this one key, and it is public so that callers outside the save and
            // delete paths can force a reload.
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(Guid applicationId, Guid navigationId)
        {
            // With app A and id N, the key is "GALREVAN-portal-navigation--A-N".
            return $"{CachePrefix}-{applicationId}-{navigationId}";
        }

        private async Task<PortalNavigationEntity> FindWithoutCacheAsync(Guid applicationId, Guid navigationId)
        {
            // Returns null when the id exists only under another application, because both the
            // application and the id must match.
            return await _dbContext.NavigationEntities.AsNoTracking()
                   .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == navigationId);
        }
    }
}
