/*
 * Declares data access for page contents, scoped by application id with the actor passed as a
 * Guid. Pages can be found by id, by code or by URI; saves take entities, while patch updates take
 * PageContentPatchUpdateRequestModel values. Single save, patch and delete each return one entity,
 * and the bulk overloads return collections.
 */
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface IPageContentRepository
    {
        Task<Pagination<PageContentEntity>> GetAllAsync(Guid applicationId, PageContentQueryModel queryModel);
        Task<PageContentEntity> FindAsync(Guid applicationId, Guid pageId);
        Task<PageContentEntity> FindAsync(Guid applicationId, Guid pageId, bool ignoreCache);
        Task<PageContentEntity> FindByCodeAsync(Guid applicationId, string code);
        Task<PageContentEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code);
        /// <summary>
        /// The URI lookup has no include-deleted or ignoreCache variant, unlike the code and id
        /// lookups.
        /// </summary>
        Task<PageContentEntity> FindByUriAsync(Guid applicationId, string uri);
        Task<PageContentEntity> SaveAsync(Guid applicationId, PageContentEntity entity, Guid actorId);
        Task<IEnumerable<PageContentEntity>> SaveAsync(Guid applicationId, IEnumerable<PageContentEntity> entities, Guid actorId);
        Task<PageContentEntity> PatchUpdateAsync(Guid applicationId, PageContentPatchUpdateRequestModel entity, Guid actorId);
        Task<IEnumerable<PageContentEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<PageContentPatchUpdateRequestModel> entities, Guid actorId);
        Task<PageContentEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
        Task<IEnumerable<PageContentEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
    }
}
