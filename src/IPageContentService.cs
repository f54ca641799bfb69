/*
 * Declares the page content service contract above IPageContentRepository, returning response
 * models and taking a RequestUser actor. Beyond the repository's lookups it adds reads of a page's
 * layout and of its modules, listed either in full or as published ones, plus code and URI
 * availability checks. Unlike the repository it declares no bulk delete.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface IPageContentService
    {
        Task<Pagination<PageContentResponseModel>> GetAllAsync(Guid applicationId, PageContentQueryModel queryModel);
        Task<PageContentResponseModel> FindAsync(Guid applicationId, Guid id);
        Task<PageContentResponseModel> FindAsync(Guid applicationId, Guid id, bool ignoreCache);
        Task<PageContentResponseModel> FindByCodeAsync(Guid applicationId, string code);
        Task<PageContentResponseModel> FindByUriAsync(Guid applicationId, string uri);
        Task<BasePageContentLayoutModel> FindPageLayoutByPageAsync(Guid applicationId, Guid id);
        Task<BasePageContentLayoutModel> FindPageLayoutByPageAsync(Guid applicationId, Guid id, bool ignoreCache);
        /// <summary>
        /// This full module listing has no ignoreCache overload, whereas the published listing and
        /// the layout lookup have one.
        /// </summary>
        Task<IEnumerable<PageModuleInfo>> ListPageModulesByPageAsync(Guid applicationId, Guid id);
        Task<IEnumerable<PageModuleInfo>> ListPublishedPageModulesByPageAsync(Guid applicationId, Guid pageId);
        Task<IEnumerable<PageModuleInfo>> ListPublishedPageModulesByPageAsync(Guid applicationId, Guid pageId, bool ignoreCache);
            Task<PageContentResponseModel> SaveAsync(Guid applicationId, PageContentRequestModel entity, RequestUser actor);
        Task<IEnumerable<PageContentResponseModel>> SaveAsync(Guid applicationId, IEnumerable<PageContentRequestModel> entities, RequestUser actor);
        Task<PageContentResponseModel> PatchUpdateAsync(Guid applicationId, PageContentPatchUpdateRequestModel entity, RequestUser actor);
        Task<IEnumerable<PageContentResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<PageContentPatchUpdateRequestModel> entities, RequestUser actor);
        Task<PageContentResponseModel> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? pageId);
        /// <summary>
        /// Both availability checks take a nullable page id, so they can run for a page that has no
        /// id yet.
        /// </summary>
        Task<bool> IsUriAvailable(Guid applicationId, string uri, Guid? pageId);
    }
}
