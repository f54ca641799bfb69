/*
 * Stores the page templates of one application. Single templates are read by id through a cache
 * keyed by application and id; everything else comes straight from the database. Saves and deletes
 * work in batches: rows are loaded, marked in the context and saved with one SaveChangesAsync, and
 * only then are their cache entries removed. PatchUpdateAsync instead edits one template field by
 * field and saves at once. Unlike pages, the list query has no publish filter.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.PagesModels;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.WidgetMng.Business.PageContentTemplates
{
    /// <summary>
    /// Page template storage for one application, with a per-template cache keyed by application
    /// and id; only live templates (IsDeleted false) are found, except by
    /// FindByCodeIncludeIsDeletedAsync.
    /// </summary>
    public class PageContentTemplateRepository : IPageContentTemplateRepository
    {
        /// <summary>
        /// Differs from the page prefix, so a template and a page with the same ids never collide
        /// in the cache.
        /// </summary>
        private const string CachePrefix = "GALREVAN-pagetemplate-";
        private readonly WidgetMngDataContext _dbContext;
        private readonly ICacheService _cacheService;

        public PageContentTemplateRepository(WidgetMngDataContext dbContext, ICacheService cacheService)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Defaults to page 1 of 20; no sort, or "-LastModifiedOnDate", orders newest modified first.
        /// </summary>
        public virtual async Task<Pagination<PageContentTemplateEntity>> GetAllAsync(Guid applicationId, PageContentTemplateQueryModel queryModel)
        {
            // Defaults are written back into the caller's query model, as in the page repository.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            queryModel.Sort = queryModel.Sort.FormatSortInput();
            var query = BuildQuery(applicationId, queryModel);
            var orderBy = string.Empty;
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                // This ordering applies only when orderBy stays empty; any other sort text is
                // handed to GetPagedOrderAsync.
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                orderBy = queryModel.Sort;
            }
            return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
        }

        public virtual async Task<PageContentTemplateEntity> FindAsync(Guid applicationId, Guid id)
        {
            // Every read by id goes through the cache and there is no overload that bypasses it,
            // so a row changed outside this class shows here only after InvalidCache.
            return await _cacheService.GetOrCreate(BuildCacheKey(applicationId, id), async () =>
                await _dbContext.PageContentTemplateEntities.AsNoTracking()
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id && !x.IsDeleted));
        }

        public virtual async Task<PageContentTemplateEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            // Deleted templates are excluded.
            return await _dbContext.PageContentTemplateEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code && !x.IsDeleted);
        }

        public virtual async Task<PageContentTemplateEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code)
        {
            // SaveAsync uses this so that a code held by a soft-deleted template is still matched.
            return await _dbContext.PageContentTemplateEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }

        /// <summary>
        /// Each template is matched by id, then by code, deleted ones included, so a template that
        /// takes over a deleted one's code writes over that row; a match is replaced by the given
        /// template, keeping its id and creation tracking, and anything else is inserted.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentTemplateEntity>> SaveAsync(Guid applicationId, IEnumerable<PageContentTemplateEntity> entities, Guid actorId)
        {
            var updated = new List<PageContentTemplateEntity>();
            foreach (var e in entities)
            {
                PageContentTemplateEntity x = null;
                // An empty id gets a new Guid, but the code lookup below still runs and can
                // replace it.
                if (e.Id == Guid.Empty)
                {
                    e.Id = Guid.NewGuid();
                }
                else
                {
                    // Cache-backed and live only, so a deleted template with this id is missed
                    // here, though the code lookup can still find it.
                    x = await FindAsync(applicationId, e.Id);
                }
                if (x == null && !string.IsNullOrEmpty(e.Code))
                {
                    // Example: template "home" was soft-deleted with id A. Saving a new "home"
                    // with no id first gets a fresh Guid, then matches A by code. It takes id A
                    // and A's creation fields, and IsDeleted false below brings A back with the
                    // new content.
                    x = await FindByCodeIncludeIsDeletedAsync(applicationId, e.Code);
                }

                e.ApplicationId = applicationId;
                // Set on every save, which is what revives a deleted row matched by code.
                e.IsDeleted = false;
                e.UpdateTracking(actorId);
                if (x == null)
                {
                    e.CreateTracking(actorId);
                    _dbContext.PageContentTemplateEntities.Add(e);
                }
                else
                {
                    e.Id = x.Id;
                    e.CreatedByUserId = x.CreatedByUserId;
                    e.CreatedOnDate = x.CreatedOnDate;
                    // Update marks every column as modified, so values the caller left null
                    // replace the stored ones; only the id and creation tracking carry over.
                    _dbContext.PageContentTemplateEntities.Update(e);
                }
                updated.Add(e);
            }
            // One save for the whole batch; if it throws, no cache entry is removed.
            await _dbContext.SaveChangesAsync();
            foreach (var e in updated)
            {
                // After a revival, the next FindAsync rereads the row from the database.
                InvalidCache(applicationId, e.Id);
            }
            return updated;
        }

        /// <summary>
        /// Applies the fields that the given template sets (text not empty, values not null, a
        /// layout id not empty), its modules included, to the stored template with the given id.
        /// </summary>
        public virtual async Task<PageContentTemplateEntity> PatchUpdateAsync(Guid applicationId, Guid id, PageContentTemplateEntity entity, RequestUser actor)
        {
            var x = await FindAsync(applicationId, id);
            if (x == null)
            {
                // FindAsync misses deleted templates, so patching a deleted one throws as well.
                throw new ArgumentException("PageTemplateNotFound");
            }
            // IsNullOrEmpty means an empty string leaves the stored text, so this method cannot
            // clear a text field.
            if (!string.IsNullOrEmpty(entity.Code))
            {
                x.Code = entity.Code;
            }
            if (!string.IsNullOrEmpty(entity.Name))
            {
                x.Name = entity.Name;
            }
            if (!string.IsNullOrEmpty(entity.Title))
            {
                x.Title = entity.Title;
            }
            if (!string.IsNullOrEmpty(entity.Description))
            {
                x.Description = entity.Description;
            }
            if (!string.IsNullOrEmpty(entity.Type))
            {
                x.Type = entity.Type;
            }
            if (!string.IsNullOrEmpty(entity.LayoutContent))
            {
                x.LayoutContent = entity.LayoutContent;
            }
            if (!string.IsNullOrEmpty(entity.ImageUrl))
            {
                x.ImageUrl = entity.ImageUrl;
            }
            if (entity.LayoutId != Guid.Empty)
            {
                x.LayoutId = entity.LayoutId;
            }
            // Null keeps the stored value, so Order and ParentId can be changed here but not reset
            // to null.
            x.Order = entity.Order ?? x.Order;
            x.ParentId = entity.ParentId ?? x.ParentId;
            x.PageContentTypeObj = entity.PageContentTypeObj ?? x.PageContentTypeObj;
            // Replaced as a whole, not merged: a patch with one module leaves the template with
            // only that module, while a null list keeps every stored one.
            x.PageModulesInfo = entity.PageModulesInfo ?? x.PageModulesInfo;
            x.LabelsObjs = entity.LabelsObjs ?? x.LabelsObjs;
            x.MetadataContentObj = entity.MetadataContentObj ?? x.MetadataContentObj;
            x.ACLObject = entity.ACLObject ?? x.ACLObject;
            // Tracking takes the RequestUser's UserId, whereas the batch methods take an actor id.
            x.UpdateTracking(actor.UserId);

            _dbContext.PageContentTemplateEntities.Update(x);
            await _dbContext.SaveChangesAsync();
            // Only this template's entry is removed, after the save.
            InvalidCache(applicationId, x.Id);
            return x;
        }

        public virtual async Task<PageContentTemplateEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // Null when the id is unknown or already deleted.
            return (await DeleteAsync(applicationId, new[] { id }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Soft delete; ids that are missing or already deleted are skipped.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentTemplateEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
        {
            var lstExist = new List<PageContentTemplateEntity>();
            foreach (var id in deleteIds)
            {
                // Deleted templates are not found, so they are skipped.
                var x = await FindAsync(applicationId, id);
                if (x != null)
                {
                    // The row stays, and a later SaveAsync with the same code revives it through
                    // the code lookup.
                    x.IsDeleted = true;
                    x.UpdateTracking(actorId);
                    _dbContext.PageContentTemplateEntities.Update(x);
                    lstExist.Add(x);
                }
            }
            await _dbContext.SaveChangesAsync();
            foreach (var x in lstExist)
            {
                InvalidCache(applicationId, x.Id);
            }
            return lstExist;
        }

        private IQueryable<PageContentTemplateEntity> BuildQuery(Guid applicationId, PageContentTemplateQueryModel queryModel)
        {
            // Starts from live templates of this application only.
            var query = _dbContext.PageContentTemplateEntities.Where(x => x.ApplicationId == applicationId && !x.IsDeleted);
            if (queryModel.Id.HasValue)
            {
                query = query.Where(x => x.Id == queryModel.Id.Value);
            }
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                // Only the search text is lower-cased, so case matching depends on the database's
                // text comparison.
                var searchText = queryModel.FullTextSearch.ToLower();
                query = query.Where(x => x.Name.Contains(searchText) || x.Code.Contains(searchText));
            }
            // No publish filter is applied here, unlike the page query.
            return query;
        }

        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            // The prefix ends in a dash, so the key reads
            // "GALREVAN-pagetemplate--{applicationId}-{id}".
            return $"{CachePrefix}-{applicationId}-{id}";
        }

        public void InvalidCache(Guid applicationId, Guid id)
        {
            // Drops one template's entry; the next FindAsync for it reads the database.
            _cacheService.Remove(BuildCacheKey(applicationId, id));
        }
    }
}
