/*
 * Declares the business operations for page content templates, which take request models and
 * return response models. FindToEntityAsync is the only method that returns the stored entity.
 * Besides reads, saves, partial updates, code checks and deletes, it manages a template's modules:
 * listing them, adding one or many, reading one by id, and updating one through a
 * PageModuleRequestModel. Every call is scoped by application id, and writes take the acting
 * RequestUser.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business.PageContentTemplates
{
    public interface IPageContentTemplateService
    {
        Task<Pagination<PageContentTemplateResponseModel>> GetAllAsync(Guid applicationId, PageContentTemplateQueryModel queryModel);

        Task<PageContentTemplateResponseModel> FindAsync(Guid applicationId, Guid pageTemplateId);

        Task<PageContentTemplateEntity> FindToEntityAsync(Guid applicationId, Guid pageTemplateId);

        Task<PageContentTemplateResponseModel> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// These two return parts of a page, a layout model and a sequence of module infos, rather
        /// than a whole response model.
        /// </summary>
        Task<BasePageContentLayoutModel> FindPageLayoutByPageAsync(Guid applicationId, Guid id);

        Task<IEnumerable<PageModuleInfo>> ListPageModulesByPageAsync(Guid applicationId, Guid id);
        
        Task<PageContentTemplateResponseModel> SaveAsync(Guid applicationId, PageContentTemplateRequestModel entity, RequestUser actor);

        Task<IEnumerable<PageContentTemplateResponseModel>> SaveAsync(Guid applicationId, IEnumerable<PageContentTemplateRequestModel> entities, RequestUser actor);

        Task<PageContentTemplateResponseModel> PatchUpdateAsync(Guid applicationId, Guid pageTemplateId, PageContentTemplateRequestModel entity, RequestUser actor);

        /// <summary>
        /// GetAllModuleAsync returns a concrete List, while GetModuleAsync returns a single module
        /// through the IPageModuleInfo interface.
        /// </summary>
        Task<List<PageModuleInfo>> GetAllModuleAsync(Guid applicationId, Guid pageTemplateId);

        /// <summary>
        /// Both AddModuleAsync overloads return the whole template response, not the added module.
        /// </summary>
        Task<PageContentTemplateResponseModel> AddModuleAsync(Guid applicationId, Guid pageTemplateId, PageModuleInfo pageTemplate, RequestUser actor);

        Task<PageContentTemplateResponseModel> AddModuleAsync(Guid applicationId, Guid pageTemplateId, IEnumerable<PageModuleInfo> pageTemplate, RequestUser actor);

        Task<IPageModuleInfo> GetModuleAsync(Guid applicationId, Guid pageTemplateId, Guid moduleId);

        Task<PageContentTemplateResponseModel> UpdateModuleAsync(Guid applicationId, Guid pageTemplateId, Guid moduleId, PageModuleRequestModel pageTemplate, RequestUser actor);

        Task<PageContentTemplateResponseModel> DeleteAsync(Guid applicationId, Guid pageTemplateId, RequestUser actor);

        /// <summary>
        /// The batch delete is named DeleteManyAsync instead of being a DeleteAsync overload as in
        /// the repository.
        /// </summary>
        Task<IEnumerable<PageContentTemplateResponseModel>> DeleteManyAsync(Guid applicationId, Guid[] pageTemplateId, RequestUser actor);

        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? pageTemplateId);
    }
}
