/*
 * Stores the pages of one application and caches single pages under a key built from application
 * and page id. Reads by id go through FindAsync and the cache, while reads by code or uri and the
 * paged list query the database without tracking. Each write loads its rows through FindAsync and
 * marks them in the context. It then saves the whole batch with one SaveChangesAsync and only
 * afterwards removes each touched page's cache entry, so the next read by id reloads it.
 * Single-item overloads wrap a one-element batch and return its first result or null.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.PagesModels;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.WidgetMng.Business
{
    /// <summary>
    /// Page storage for one application, with a per-page cache keyed by application and id; only
    /// live pages (IsDeleted false) are found, except by FindByCodeIncludeIsDeletedAsync.
    /// </summary>
    public class PageContentRepository : IPageContentRepository
    {
        /// <summary>
        /// The template repository uses a different prefix, so page and template entries never
        /// share a key.
        /// </summary>
        private const string CachePrefix = "GALREVAN-pagecontent-";
        private readonly WidgetMngDataContext _dbContext;
        private readonly ICacheService _cacheService;

        public PageContentRepository(WidgetMngDataContext dbContext, ICacheService cacheService)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Defaults to page 1 of 20; no sort, or "-LastModifiedOnDate", orders newest modified first.
        /// </summary>
        public virtual async Task<Pagination<PageContentEntity>> GetAllAsync(Guid applicationId, PageContentQueryModel queryModel)
        {
            // The defaults are written back into the caller's query model, so a caller that left
            // them null sees PageSize 20 and CurrentPage 1 afterwards.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            // Sort is formatted before the default check below, so that check compares the
            // formatted text.
            queryModel.Sort = queryModel.Sort.FormatSortInput();
            var query = BuildQuery(applicationId, queryModel);
            var orderBy = string.Empty;
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                // In this branch orderBy is passed on empty and the query carries the descending
                // order itself. Any other sort text goes to GetPagedOrderAsync instead, and this
                // ordering is not added.
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                orderBy = queryModel.Sort;
            }
            return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
        }

        public virtual Task<PageContentEntity> FindAsync(Guid applicationId, Guid pageId)
        {
            // The plain lookup reads through the cache.
            return FindAsync(applicationId, pageId, false);
        }

        public virtual async Task<PageContentEntity> FindAsync(Guid applicationId, Guid pageId, bool ignoreCache)
        {
            var cacheKey = BuildCacheKey(applicationId, pageId);
            // With ignoreCache the database is read directly, and the result, null included, is
            // handed to the cache under the same key, refreshing what later cached reads get.
            if (ignoreCache)
            {
                var res = await FindWithoutCacheAsync(applicationId, pageId);
                await _cacheService.Set(cacheKey, res);
                return res;
            }
            // GetOrCreate gets FindWithoutCacheAsync as the factory for this key, so only live
            // pages are ever loaded from here.
            return await _cacheService.GetOrCreate(cacheKey, () => FindWithoutCacheAsync(applicationId, pageId));
        }

        public virtual async Task<PageContentEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            // Code lookups skip the cache and exclude deleted pages, so a code held only by a
            // soft-deleted page reads as unknown here.
            return await _dbContext.PageContentEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code && !x.IsDeleted);
        }

        /// <summary>
        /// Also returns soft-deleted rows, so it finds a code still held by a deleted page.
        /// </summary>
        public virtual async Task<PageContentEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code)
        {
            return await _dbContext.PageContentEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }

        public virtual async Task<PageContentEntity> FindByUriAsync(Guid applicationId, string uri)
        {
            return await _dbContext.PageContentEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Uri == uri && !x.IsDeleted);
        }

        public virtual async Task<PageContentEntity> SaveAsync(Guid applicationId, PageContentEntity entity, Guid actorId)
        {
            // Returns the saved entity itself, the same object that was passed in, with its id and
            // tracking filled in.
            return (await SaveAsync(applicationId, new[] { entity }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Each page is matched by id, then by code; a match is replaced by the given page, keeping
        /// its id and creation tracking, and anything else is inserted. All are saved at once.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentEntity>> SaveAsync(Guid applicationId, IEnumerable<PageContentEntity> entities, Guid actorId)
        {
            var updated = new List<PageContentEntity>();
            foreach (var e in entities)
            {
                PageContentEntity x = null;
                // An empty id gets a new Guid and skips the id lookup. The code lookup below still
                // runs, and a code match then replaces this new Guid with the stored id.
                if (e.Id == Guid.Empty)
                {
                    e.Id = Guid.NewGuid();
                }
                else
                {
                    // Lookup by id uses the cache and finds only live pages. A given id with no
                    // live page falls through to the code lookup and, failing that, is inserted
                    // under that same id.
                    x = await FindAsync(applicationId, e.Id);
                }
                if (x == null && !string.IsNullOrEmpty(e.Code))
                {
                    // Only live pages match by code, so a page reusing a soft-deleted page's code
                    // gets a new row instead of reviving the old one, unlike the template
                    // repository.
                    x = await FindByCodeAsync(applicationId, e.Code);
                }

                // Whatever the caller put in ApplicationId and IsDeleted is overwritten, and the
                // modification tracking is stamped before either branch.
                e.ApplicationId = applicationId;
                e.IsDeleted = false;
                e.UpdateTracking(actorId);
                if (x == null)
                {
                    // Only new rows get creation tracking from the actor.
                    e.CreateTracking(actorId);
                    _dbContext.PageContentEntities.Add(e);
                }
                else
                {
                    // The stored id and creation fields move onto the incoming entity, which then
                    // replaces the whole row. Update marks every column as modified, so fields the
                    // caller left null are written as null, unlike in PatchUpdateAsync.
                    e.Id = x.Id;
                    e.CreatedByUserId = x.CreatedByUserId;
                    e.CreatedOnDate = x.CreatedOnDate;
                    _dbContext.PageContentEntities.Update(e);
                }
                updated.Add(e);
            }
            // One SaveChangesAsync covers the batch, and if it throws, no cache entry is removed.
            await _dbContext.SaveChangesAsync();
            foreach (var e in updated)
            {
                // Removing the entries after the save makes the next FindAsync for each page
                // reread the database.
                InvalidCache(applicationId, e.Id);
            }
            return updated;
        }

        public virtual async Task<PageContentEntity> PatchUpdateAsync(Guid applicationId, PageContentPatchUpdateRequestModel entity, Guid actorId)
        {
            return (await PatchUpdateAsync(applicationId, new[] { entity }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Applies the fields that each patch sets (not null) to the stored page with its id; an unknown
        /// id throws before anything is saved.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<PageContentPatchUpdateRequestModel> entities, Guid actorId)
        {
            var result = new List<PageContentEntity>();
            foreach (var entity in entities)
            {
                // Patches also load through the cache; the loaded page is changed in place and
                // then marked for update.
                var x = await FindAsync(applicationId, entity.Id);
                if (x == null)
                {
                    throw new ArgumentException("PageContentNotFound");
                }
                // Kept aside because the mapper would otherwise copy an empty LayoutId from the
                // patch over the stored one. Example: a patch with only Name "About" and an empty
                // LayoutId changes the name and keeps the layout.
                var layoutId = x.LayoutId;
                AutoMapperUtils.GetIgnoreNullMapper<PageContentPatchUpdateRequestModel, PageContentEntity>().Map(entity, x);
                // An empty layout id leaves the layout as it is.
                if (entity.LayoutId == Guid.Empty)
                {
                    x.LayoutId = layoutId;
                }
                x.UpdateTracking(actorId);
                _dbContext.PageContentEntities.Update(x);
                result.Add(x);
            }
            await _dbContext.SaveChangesAsync();
            foreach (var x in result)
            {
                InvalidCache(applicationId, x.Id);
            }
            return result;
        }

        public virtual async Task<PageContentEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // Null when the id is unknown or already deleted.
            return (await DeleteAsync(applicationId, new[] { id }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Soft delete; ids that are missing or already deleted are skipped.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
        {
            var lstExist = new List<PageContentEntity>();
            foreach (var id in deleteIds)
            {
                // FindAsync excludes deleted pages, so deleting the same id twice skips it the
                // second time and returns an empty list.
                var x = await FindAsync(applicationId, id);
                if (x != null)
                {
                    // The row stays in the table, so FindByCodeIncludeIsDeletedAsync still finds
                    // it.
                    x.IsDeleted = true;
                    x.UpdateTracking(actorId);
                    _dbContext.PageContentEntities.Update(x);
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

        private IQueryable<PageContentEntity> BuildQuery(Guid applicationId, PageContentQueryModel queryModel)
        {
            // Lists start from this application's live pages, and each filter below narrows the
            // result further.
            var query = _dbContext.PageContentEntities.Where(x => x.ApplicationId == applicationId && !x.IsDeleted);
            if (queryModel.Id.HasValue)
            {
                // Id and ListId both apply when both are given, so an Id outside ListId yields no
                // rows.
                query = query.Where(x => x.Id == queryModel.Id.Value);
            }
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                // EF Core turns Contains over this in-memory list into an IN filter on Id.
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                // Only the search text is lower-cased, not Name or Code, so whether "news" matches
                // "News" depends on how the database compares text.
                var searchText = queryModel.FullTextSearch.ToLower();
                query = query.Where(x => x.Name.Contains(searchText) || x.Code.Contains(searchText));
            }
            // A query model with no publish values adds no publish filter.
            return PublishQueryExtensions.BuildPublishInfoQuery(queryModel, query);
        }

        private async Task<PageContentEntity> FindWithoutCacheAsync(Guid applicationId, Guid pageId)
        {
            // Same conditions as FindByCodeAsync but on id; this is the only database read behind
            // FindAsync.
            return await _dbContext.PageContentEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == pageId && !x.IsDeleted);
        }

        private string BuildCacheKey(Guid applicationId, Guid pageId)
        {
            // The prefix already ends in a dash, so the key reads
            // "GALREVAN-pagecontent--{applicationId}-{pageId}".
            return $"{CachePrefix}-{applicationId}-{pageId}";
        }

        public void InvalidCache(Guid applicationId, Guid pageId)
        {
            // Removes only the entry for this application and page; list results are not cached
            // here, so nothing else needs removing.
            _cacheService.Remove(BuildCacheKey(applicationId, pageId));
        }
    }
}
