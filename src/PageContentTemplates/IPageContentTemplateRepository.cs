/*
 * Declares storage access for page content templates, with every call scoped by application id. It
 * covers paged reads, lookups by id or code, a batch save, and single or batch deletes. It also
 * declares a partial update, which takes a whole RequestUser while the other writes take only an
 * actor Guid.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.PagesModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business.PageContentTemplates
{
    public interface IPageContentTemplateRepository
    {
        Task<Pagination<PageContentTemplateEntity>> GetAllAsync(Guid applicationId, PageContentTemplateQueryModel queryModel);

        Task<PageContentTemplateEntity> FindAsync(Guid applicationId, Guid id);

        Task<PageContentTemplateEntity> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Also matches deleted templates, so a code still held by a removed template can be seen.
        /// </summary>
        Task<PageContentTemplateEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code);

        /// <summary>
        /// Saving is batch-only here and returns an IEnumerable of the saved entities.
        /// </summary>
        Task<IEnumerable<PageContentTemplateEntity>> SaveAsync(Guid applicationId, IEnumerable<PageContentTemplateEntity> entities, Guid actorId);

        Task<PageContentTemplateEntity> PatchUpdateAsync(Guid applicationId, Guid id, PageContentTemplateEntity queryModel, RequestUser actor);

        Task<PageContentTemplateEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);

        Task<IEnumerable<PageContentTemplateEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
    }
}
