/*
 * Stores module content rows for an application through the Entity Framework context and keeps a
 * cache entry per row, keyed by application and id. Reads by id go through the cache, while the
 * paged search and the lookup by code query the database. A code lookup also refreshes the cache
 * entry of the row it finds. Saves and deletes write a batch with one SaveChangesAsync and then
 * remove each touched row's cache key. Deletes are soft: every database read except the save's
 * lookup by id skips rows flagged IsDeleted.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using LinqKit;

namespace GALREVAN.WidgetMng.Business
{
    public class ModuleContentRepository: IModuleContentRepository
    {
        private const string CachePrefix = "GALREVAN-modulecontent-";

        private readonly WidgetMngDataContext _dbContext;
        private readonly ICacheService _cacheService;

        public ModuleContentRepository(
            WidgetMngDataContext dbContext, 
            ICacheService cacheService)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<ModuleContentEntity>> GetAllAsync(Guid applicationId, ModuleContentQueryModel queryModel)
        {
            // Missing paging values default to page 1 with 20 rows. The caller's query model is
            // changed in place.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);
            var dataQuery = BuildQuery(applicationId, queryModel);

            var order = string.Empty;
            // With no sort, or the default "-LastModifiedOnDate", the query is ordered newest
            // first and the pager gets an empty order string. Any other sort, e.g. "Name", is not
            // applied here and is handed to GetPagedOrderAsync as text.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                dataQuery = dataQuery.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                order = queryModel.Sort;
            }
            return await dataQuery.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, order);
        }

        public virtual async Task<IEnumerable<ModuleContentEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds)
        {
            var result = new List<ModuleContentEntity>();
            // Ids are looked up one at a time, in order, each through the cached FindAsync. The
            // result holds one entry per input id, duplicates included.
            foreach (var contentId in moduleIds)
            {
                result.Add(await FindAsync(applicationId, contentId));
            }
            return result;
        }

        public virtual Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid moduleContentId)
        {
            return FindAsync(applicationId, moduleContentId, false);
        }
        public virtual async Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid moduleContentId, bool ignoreCache)
        {
            string cacheKey = BuildCacheKey(applicationId, moduleContentId);

            // With ignoreCache the row is read from the database and written over its cache entry.
            // Otherwise the cache returns its entry or loads one through the factory, which skips
            // deleted rows.
            if (ignoreCache)
            {
                var res = await FindWithoutCacheAsync(applicationId, moduleContentId);
                await _cacheService.Set<ModuleContentEntity>(cacheKey, res);
                return res;
            }

            return await _cacheService.GetOrCreate<ModuleContentEntity>(cacheKey, async () => await FindWithoutCacheAsync(applicationId, moduleContentId));
        }

        public virtual async Task<ModuleContentEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            // Deleted rows are excluded. A found row is cached under its id, so a later FindAsync
            // by that id can be served from the cache.
            var result = await _dbContext.ModuleContentEntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code && !x.IsDeleted);
            if(result != null)
            {
                string cacheKey = BuildCacheKey(applicationId, result.Id);
                await _cacheService.Set<ModuleContentEntity>(cacheKey, result);
            }
            return result;
        }

        public virtual async Task<ModuleContentEntity> SaveAsync(Guid applicationId, ModuleContentEntity moduleContent, Guid actorId)
        {
            return (await SaveAsync(applicationId, new ModuleContentEntity[] { moduleContent }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ModuleContentEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleContentEntity> moduleContents, Guid actorId)
        {
            var updated = new List<ModuleContentEntity>();
            foreach (var e in moduleContents)
            {
                ModuleContentEntity entity = null;
                if(e.Id == Guid.Empty)
                {
                    // The string behind a new row's Id includes the current time, so saving the
                    // same code at a different time feeds a different string.
                    e.Id = GuidUtils.GenerateGuidFromString(applicationId.ToString() + e.Code + DateTime.Now.ToString());
                }
                else
                {
                    // Deleted rows are found too, so re-creating a deleted code revives its row.
                    entity = await _dbContext.ModuleContentEntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == e.Id);
                }

                // When no row matched by id, a live row with the same code is reused, so saving an
                // existing code updates that row instead of adding a second one. The Id on e is
                // then dropped and the stored row keeps its own Id.
                if(entity == null && !string.IsNullOrEmpty(e.Code))
                {
                    entity = await FindByCodeAsync(applicationId, e.Code);
                }

                if (entity == null)
                {
                    // A new row takes both its creation and its modification audit fields from the
                    // actor and the current local time.
                    e.ApplicationId = applicationId;
                    e.CreatedOnDate = DateTime.Now;
                    e.CreatedByUserId = actorId;
                    e.LastModifiedOnDate = DateTime.Now;
                    e.LastModifiedByUserId = actorId;
                    e.IsDeleted = false;

                    await _dbContext.ModuleContentEntities.AddAsync(e);
                    updated.Add(e);
                }
                else
                {
                    // The stored row takes the content fields from the input but keeps its Id,
                    // creation date and creator.
                    entity.ApplicationId = applicationId;
                    entity.Type = e.Type;
                    entity.Code = e.Code;
                    entity.Name = e.Name;
                    entity.Title = e.Title;
                    entity.ImageUrl = e.ImageUrl;
                    entity.Description = e.Description;
                    entity.ModuleId = e.ModuleId;
                    entity.ModuleCode = e.ModuleCode;
                    entity.ModuleTitle = e.ModuleTitle;
                    entity.IsPublish = e.IsPublish;
                    entity.PublishOnDate = e.PublishOnDate;
                    entity.PublishStartDate = e.PublishStartDate;
                    entity.PublishEndDate = e.PublishEndDate;
                    entity.LabelsObjs = e.LabelsObjs;
                    entity.MetadataContentObj = e.MetadataContentObj;
                    entity.ACLObject = e.ACLObject;
                    entity.IsDeleted = false;
                    entity.LastModifiedOnDate = DateTime.Now;
                    entity.LastModifiedByUserId = actorId;

                    // The row was read with AsNoTracking, so Update attaches it and marks it
                    // modified for the save below.
                    _dbContext.ModuleContentEntities.Update(entity);
                    updated.Add(entity);
                }
            }

            // All inserts and updates of the batch are written by this one call. Cache keys are
            // then removed for the rows actually written, whose ids differ from the input ids when
            // a row was matched by code.
            await _dbContext.SaveChangesAsync();

            foreach(var i in updated.Select(x => x.Id))
            {
                InvalidCache(applicationId, i);
            }

            return updated;
        }

        public virtual async Task<ModuleContentEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            var result = await DeleteAsync(applicationId, new Guid[] { id }, actorId);
            InvalidCache(applicationId, id);
            return result.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ModuleContentEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
        {
            var lstExist = new List<ModuleContentEntity>();
            foreach (var id in deleteIds)
            {
                // An id with no live row returned by the cached FindAsync throws. The throw comes
                // before SaveChangesAsync, so this call writes none of the batch.
                var moduleContent = await FindAsync(applicationId, id);
                if(moduleContent == null)
                {
                    throw new ArgumentException("ModuleDefinitionNotFound");
                }

                // The row stays in the table, and only its IsDeleted flag is set and written on
                // save.
                moduleContent.IsDeleted = true;
                _dbContext.ModuleContentEntities.Update(moduleContent);
                lstExist.Add(moduleContent);
            }

            // Cache keys are removed only after the save, so no read can cache the row again
            // while it is not yet deleted.
            await _dbContext.SaveChangesAsync();
            foreach (var id in deleteIds)
            {
                InvalidCache(applicationId, id);
            }

            return lstExist;
        }

        #region private method
        private IQueryable<ModuleContentEntity> BuildQuery(Guid applicationId, ModuleContentQueryModel queryModel)
        {
            // Each filter below is ANDed onto this application scope, which already excludes
            // deleted rows.
            var dataQuery = _dbContext.ModuleContentEntities
                .Where(x => x.ApplicationId == applicationId && !x.IsDeleted);

            if (queryModel.Id.HasValue)
            {
                dataQuery = dataQuery.Where(x => x.Id == queryModel.Id.Value);
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                dataQuery = dataQuery.Where(x => queryModel.ListId.Contains(x.Id));
            }

            // Each term adds one OR branch that matches Name, Code, Title or Description. For
            // example, ["news","Blog"] keeps rows where any of those fields contains "news" or
            // "blog". Only the terms are lowercased, so whether matching ignores case depends on
            // the database comparison.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                ExpressionStarter<ModuleContentEntity> q = PredicateBuilder.New<ModuleContentEntity>();
                foreach (var item in queryModel.ListTextSearch)
                {
                    q = q.Or(p => p.Name.Contains(item.ToLower())
                            || p.Code.Contains(item.ToLower())
                            || p.Title.Contains(item.ToLower())
                            || p.Description.Contains(item.ToLower()));
                }
                dataQuery = dataQuery.Where(q);
            }

            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var fullTextSearch = queryModel.FullTextSearch.ToLower();
                // Free text searches Name, Code and Title, but not Description as the term list
                // does.
                dataQuery = dataQuery.Where(x => x.Name.Contains(fullTextSearch) || x.Code.Contains(fullTextSearch) || x.Title.Contains(fullTextSearch));
            }

            if (!string.IsNullOrWhiteSpace(queryModel.Name))
            {
                dataQuery = dataQuery.Where(x => x.Name.Contains(queryModel.Name.ToLower()) || x.Title.Contains(queryModel.Name.ToLower()));
            }

            return dataQuery;
        }
        /// <summary>
        /// Deleted rows are excluded, so the cache factory in FindAsync never loads a deleted row.
        /// </summary>
        private async Task<ModuleContentEntity> FindWithoutCacheAsync(Guid applicationId, Guid moduleId)
        {
            return await _dbContext.ModuleContentEntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == moduleId && !x.IsDeleted);
        }
        private string BuildCacheKey(Guid applicationId, Guid moduleId)
        {
            // CachePrefix already ends with a hyphen, so keys contain a double hyphen, e.g.
            // "GALREVAN-modulecontent--{app}-{id}"; other code building these keys must match this
            // form.
            return $"{CachePrefix}-{applicationId}-{moduleId}";
        }

        /// <summary>
        /// Removes one row's entry, so the next FindAsync for that id reloads it from the database.
        /// </summary>
        public void InvalidCache(Guid applicationId, Guid moduleId)
        {
            var cacheKey = BuildCacheKey(applicationId, moduleId);
            _cacheService.Remove(cacheKey);
        }
        #endregion
    }
}
