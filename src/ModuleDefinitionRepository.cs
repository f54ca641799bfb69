/*
 * Reads and writes module definitions in the Entity Framework context, scoped by application id,
 * and keeps a per-row cache, keyed by application and id, in front of single-row reads. FindAsync
 * goes through the cache, ListByIdsAsync builds on it, the code lookups prime it, and GetAllAsync
 * queries the database directly with filters from BuildQuery. SaveAsync and DeleteAsync write each
 * batch with one SaveChangesAsync and only then remove the affected cache keys, so later cached
 * reads reload from the database. Deletion sets IsDeleted, and every database query except
 * FindByCodeIncludeIsDeletedAsync filters such rows out.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using LinqKit;

namespace GALREVAN.WidgetMng.Business
{
    public class ModuleDefinitionRepository : IModuleDefinitionRepository
    {
        private const string CachePrefix = "GALREVAN-moduledef-";

        private readonly WidgetMngDataContext _dbContext;
        private readonly ICacheService _cacheService;

        public ModuleDefinitionRepository(WidgetMngDataContext dbContext, ICacheService cacheService)
        {
            this._dbContext = dbContext;
            this._cacheService = cacheService;
        }

        #region Get

        /// <summary>
        /// Fills defaults in place on the caller's query model: page size 20 and page 1. When the
        /// formatted sort is empty or "-LastModifiedOnDate", ordering is applied here and an empty
        /// sort string is passed on; any other sort string is handed to GetPagedOrderAsync as
        /// formatted.
        /// </summary>
        public virtual async Task<Pagination<ModuleDefinitionEntity>> GetAllAsync(Guid applicationId, ModuleDefinitionQueryModel queryModel)
        {
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);
            var queryStmt = BuildQuery(applicationId, queryModel);

            string sortStr = string.Empty;
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                queryStmt = queryStmt.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                sortStr = queryModel.Sort;
            }

            return await queryStmt.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortStr);
        }

        public virtual Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds)
        {
            return ListByIdsAsync(applicationId, moduleIds, false);
        }

        /// <summary>
        /// Loads each id through FindAsync one at a time, so every id hits the cache or the
        /// database separately. The result keeps the input order and has one entry per input id,
        /// duplicates included.
        /// </summary>
        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds, bool ignoreCache)
        {
            var result = new List<ModuleDefinitionEntity>();
            foreach (var moduleId in moduleIds)
            {
                result.Add(await FindAsync(applicationId, moduleId, ignoreCache));
            }

            return result;
        }

        public virtual async Task<ModuleDefinitionEntity> FindAsync(Guid applicationId, Guid moduleId)
        {
            return await FindAsync(applicationId, moduleId, false);
        }

        /// <summary>
        /// With ignoreCache, the row is read from the database and passed to the cache's Set, even
        /// when it is null, which refreshes the entry for later cached reads. Otherwise the cache
        /// supplies the value and FindWithoutCacheAsync runs only to create a missing entry.
        /// </summary>
        public virtual async Task<ModuleDefinitionEntity> FindAsync(Guid applicationId, Guid moduleId, bool ignoreCache)
        {
            var cacheKey = BuildCacheKey(applicationId, moduleId);
            if (ignoreCache)
            {
                var res = await this.FindWithoutCacheAsync(applicationId, moduleId);
                await _cacheService.Set(cacheKey, res);
                return res;
            }

            return await this._cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await this.FindWithoutCacheAsync(applicationId, moduleId);
            });
        }

        /// <summary>
        /// Always queries the database rather than the cache, and matches only non-deleted rows. A
        /// hit is written to the id cache so that a following FindAsync for that row can be served
        /// from it.
        /// </summary>
        public virtual async Task<ModuleDefinitionEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            var result = await _dbContext.ModuleDefinitionEntities
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code && !x.IsDeleted);
            if (result != null)
            {
                var cacheKey = BuildCacheKey(applicationId, result.Id);
                await _cacheService.Set(cacheKey, result);
            }

            return result;
        }

        /// <summary>
        /// Works like FindByCodeAsync but also matches rows with IsDeleted set, and the found row
        /// is cached under its id whether or not it is deleted.
        /// </summary>
        public virtual async Task<ModuleDefinitionEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code)
        {
            var result = await _dbContext.ModuleDefinitionEntities
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
            if (result != null)
            {
                var cacheKey = BuildCacheKey(applicationId, result.Id);
                await _cacheService.Set(cacheKey, result);
            }

            return result;
        }

        #endregion Get

        #region Save

        public virtual async Task<ModuleDefinitionEntity> SaveAsync(Guid applicationId, ModuleDefinitionEntity moduleDefinition, Guid actorId)
        {
            var result = await this.SaveAsync(applicationId, new[] { moduleDefinition }, actorId);
            return result.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleDefinitionEntity> moduleDefinitions, Guid actorId)
        {
            var updated = new List<ModuleDefinitionEntity>();
            foreach (var input in moduleDefinitions)
            {
                ModuleDefinitionEntity current = null;
                // A new definition gets an id derived from the application, the code and the
                // current time as text, so saving the same code at different times yields
                // different ids. A given id is looked up first.
                if (input.Id == Guid.Empty)
                {
                    input.Id = GuidUtils.GenerateGuidFromString(applicationId.ToString() + input.Code + DateTime.Now.ToString());
                }
                else
                {
                    current = await this.FindAsync(applicationId, input.Id);
                }

                // When the id is not found, including when it belongs to a deleted row that
                // FindAsync does not return, a non-deleted row with the same code is used instead.
                // Saving by code therefore updates that row and keeps its stored Id rather than
                // the input's.
                if (current == null && !string.IsNullOrEmpty(input.Code))
                {
                    current = await this.FindByCodeAsync(applicationId, input.Code);
                }

                // Inserts take the target application and fresh audit fields, and IsDeleted is
                // cleared so an input cannot be inserted as deleted.
                if (current == null)
                {
                    input.ApplicationId = applicationId;
                    input.CreatedOnDate = DateTime.Now;
                    input.CreatedByUserId = actorId;
                    input.LastModifiedOnDate = DateTime.Now;
                    input.LastModifiedByUserId = actorId;
                    input.IsDeleted = false;

                    await _dbContext.ModuleDefinitionEntities.AddAsync(input);

                    updated.Add(input);
                }
                else
                {
                    // Copies the editable fields onto the stored entity, which comes from an
                    // AsNoTracking query or from the cache, so Update attaches it. Code, Id,
                    // CreatedOnDate and CreatedByUserId keep their stored values.
                    current.ApplicationId = applicationId;
                    current.Type = input.Type;
                    current.Name = input.Name;
                    current.Title = input.Title;
                    current.ImageUrl = input.ImageUrl;
                    current.BinaryUrl = input.BinaryUrl;
                    current.Description = input.Description;
                    current.Order = input.Order;
                    current.Content = input.Content;
                    current.ComponentKey = input.ComponentKey;
                    current.ComponentPath = input.ComponentPath;
                    current.ComponentSrc = input.ComponentSrc;
                    current.LabelsObjs = input.LabelsObjs;
                    current.MetadataContentObj = input.MetadataContentObj;
                    current.MetaContentType = input.MetaContentType;
                    current.ACLObject = input.ACLObject;
                    current.IsDeleted = false;
                    current.LastModifiedOnDate = DateTime.Now;
                    current.LastModifiedByUserId = actorId;

                    _dbContext.ModuleDefinitionEntities.Update(current);

                    updated.Add(current);
                }
            }

            // One SaveChangesAsync writes the whole batch. Cache keys are removed only afterwards
            // and for the ids actually written; for a row matched by code, that is the stored id.
            await _dbContext.SaveChangesAsync();
            foreach (var modifiedId in updated.Select(x => x.Id))
            {
                this.InvalidCache(applicationId, modifiedId);
            }

            return updated;
        }
        #endregion Save

        #region Delete

        public virtual async Task<ModuleDefinitionEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            var lstDelete = await this.DeleteAsync(applicationId, new Guid[] { id }, actorId);
            this.InvalidCache(applicationId, id);

            return lstDelete.FirstOrDefault();
        }

        /// <summary>
        /// Every id must resolve to a non-deleted row. The first id that does not throws before
        /// SaveChangesAsync, so nothing in the batch is written to the database.
        /// </summary>
        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
        {
            var lstExist = new List<ModuleDefinitionEntity>();
            foreach (var id in deleteIds)
            {
                var m = await this.FindAsync(applicationId, id);
                if (m == null)
                {
                    throw new ArgumentException("ModuleDefinitionNotFound");
                }

                m.IsDeleted = true;
                _dbContext.ModuleDefinitionEntities.Update(m);
                lstExist.Add(m);
            }

            // Cache keys are removed only after the save, so a read in between cannot cache the
            // not yet deleted row again.
            await _dbContext.SaveChangesAsync();
            foreach (var id in deleteIds)
            {
                this.InvalidCache(applicationId, id);
            }

            return lstExist;
        }
        #endregion Delete

        #region helper

        private IQueryable<ModuleDefinitionEntity> BuildQuery(Guid applicationId, ModuleDefinitionQueryModel queryModel)
        {
            var query = _dbContext.ModuleDefinitionEntities.Where(x => x.ApplicationId == applicationId && !x.IsDeleted);

            // filter Id
            if (queryModel.Id.HasValue)
            {
                query = query.Where(x => x.Id == queryModel.Id.Value);
            }

            // filter ListId
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Search terms are OR-ed: a row matches when any term, lowercased, occurs in its
                // Name, Code, Title or Description. The combined predicate is then AND-ed with the
                // other filters.
                var textSearchPredicate = PredicateBuilder.New<ModuleDefinitionEntity>();
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    textSearchPredicate = textSearchPredicate.Or(p => p.Name.Contains(textSearch.ToLower()) ||
                                            p.Code.Contains(textSearch.ToLower()) ||
                                            p.Title.Contains(textSearch.ToLower()) ||
                                            p.Description.Contains(textSearch.ToLower()));
                }

                query = query.Where(textSearchPredicate);
            }

            // FullTextSearch checks only Name, Code and Title; Description is searched only
            // through ListTextSearch.
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                string textSearch = queryModel.FullTextSearch.ToLower();
                query = query.Where(x => x.Name.Contains(textSearch) || x.Code.Contains(textSearch) || x.Title.Contains(textSearch));
            }

            // The Name filter matches the lowercased text in either Name or Title.
            if (!string.IsNullOrWhiteSpace(queryModel.Name))
            {
                query = query.Where(x => x.Name.Contains(queryModel.Name.ToLower()) || x.Title.Contains(queryModel.Name.ToLower()));
            }

            return query;
        }

        private async Task<ModuleDefinitionEntity> FindWithoutCacheAsync(Guid applicationId, Guid moduleId)
        {
            return await this._dbContext.ModuleDefinitionEntities
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == moduleId && !x.IsDeleted);
        }

        /// <summary>
        /// Keys combine the prefix, the application and the id. Because the prefix already ends
        /// with a hyphen, a key looks like "GALREVAN-moduledef--{applicationId}-{moduleId}".
        /// </summary>
        private string BuildCacheKey(Guid applicationId, Guid moduleId)
        {
            return $"{CachePrefix}-{applicationId}-{moduleId}";
        }

        /// <summary>
        /// Removes the cached row for one application and id, so the next FindAsync for it reads
        /// the database again.
        /// </summary>
        public void InvalidCache(Guid applicationId, Guid moduleId)
        {
            var entityCacheKey = BuildCacheKey(applicationId, moduleId);
            this._cacheService.Remove(entityCacheKey);
        }

        #endregion helper
    }
}
