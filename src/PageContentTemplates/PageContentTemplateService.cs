/*
 * Manages page content templates for an application by turning request models into template
 * entities, checking their codes, stamping tracking data and passing reads and writes to the
 * template repository. Stored entities are mapped back to response models. Single-item save,
 * delete and add-module calls wrap their argument in an array and reuse the batch versions. Saves
 * validate each code and look it up including soft-deleted rows before writing the whole batch in
 * one repository call. Module operations load the template entity, change its module list in
 * memory and patch the whole template back, while layout details come from the layout service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;

namespace GALREVAN.WidgetMng.Business.PageContentTemplates
{
    public class PageContentTemplateService : IPageContentTemplateService
    {
        private const string CachePrefix = "GALREVANPageContent";

        private readonly IPageContentTemplateRepository _pageContentTemplateRepository;
        private readonly ILayoutService _layoutService;
        private readonly IModuleDefinitionService _moduleDefinitionService;
        private readonly ICacheService _cacheService;

        public PageContentTemplateService(IPageContentTemplateRepository pageContentTemplateRepository, ILayoutService layoutService, IModuleDefinitionService moduleDefinitionService, ICacheService cacheService)
        {
            _pageContentTemplateRepository = pageContentTemplateRepository;
            _layoutService = layoutService;
            _moduleDefinitionService = moduleDefinitionService;
            _cacheService = cacheService;
        }

        #region Search

        /// <summary>
        /// Only the page items are mapped; the paging numbers are copied unchanged from the
        /// repository result. Content is a deferred Select, so the mapping runs again each time the
        /// caller enumerates it.
        /// </summary>
        public virtual async Task<Pagination<PageContentTemplateResponseModel>> GetAllAsync(Guid applicationId, PageContentTemplateQueryModel queryModel)
        {
            var pageEntityPagination = await _pageContentTemplateRepository.GetAllAsync(applicationId, queryModel);
            return new Pagination<PageContentTemplateResponseModel>
            {
                CurrentPage = pageEntityPagination.CurrentPage,
                PageSize = pageEntityPagination.PageSize,
                TotalPages = pageEntityPagination.TotalPages,
                NumberOfRecords = pageEntityPagination.NumberOfRecords,
                TotalRecords = pageEntityPagination.TotalRecords,
                Content = pageEntityPagination.Content.Select(x => x.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>())
            };
        }

        public virtual async Task<PageContentTemplateResponseModel> FindAsync(Guid applicationId, Guid pageTemplateId)
        {
            var entity = await _pageContentTemplateRepository.FindAsync(applicationId, pageTemplateId);
            return entity.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>();
        }

        public virtual async Task<PageContentTemplateResponseModel> FindByCodeAsync(Guid applicationId, string code)
        {
            var entity = await _pageContentTemplateRepository.FindByCodeAsync(applicationId, code);
            return entity.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>();
        }

        public virtual async Task<BasePageContentLayoutModel> FindPageLayoutByPageAsync(Guid applicationId, Guid id)
        {
            var res = await FindAsync(applicationId, id);
            // A template with no layout id yields null rather than a layout lookup. The layout is
            // looked up by the template's layout id, the one value that a saved template holds; a
            // layout no longer found yields null too.
            if (res == null || res.LayoutId == Guid.Empty)
            {
                return null;
            }

            var layout = await _layoutService.FindAsync(applicationId, res.LayoutId);
            if (layout == null)
            {
                return null;
            }

            // Id is the template's own id, while LayoutId and the remaining fields come from the
            // layout record found for it.
            return new BasePageContentLayoutModel()
            {
                Id = res.Id,
                LayoutId = layout.Id,
                LayoutCode = layout.Code,
                LayoutName = layout.Name,
                LayoutPath = layout.LayoutPath,
                LayoutContent = layout.Content,
                LayoutPanes = layout.Panes
            };
        }

        /// <summary>
        /// Reads the stored entity directly rather than the mapped response, and returns null when
        /// no template matches instead of throwing as GetAllModuleAsync does.
        /// </summary>
        public virtual async Task<IEnumerable<PageModuleInfo>> ListPageModulesByPageAsync(Guid applicationId, Guid id)
    {
        var page = await _pageContentTemplateRepository.FindAsync(applicationId, id);
        return page?.PageModulesInfo;
    }

        #endregion

        #region Save

        /// <summary>
        /// Returns the first saved result, or null if the batch save returns nothing.
        /// </summary>
        public virtual async Task<PageContentTemplateResponseModel> SaveAsync(Guid applicationId, PageContentTemplateRequestModel entity, RequestUser actor)
        {
    var result = await SaveAsync(applicationId, new[] { entity }, actor);
    return result.FirstOrDefault();
}

public virtual async Task<IEnumerable<PageContentTemplateResponseModel>> SaveAsync(Guid applicationId, IEnumerable<PageContentTemplateRequestModel> entities, RequestUser actor)
{
    var models = new List<PageContentTemplateEntity>();

    foreach (var entity in entities)
    {
        // Filling in an empty ApplicationId here keeps such requests from counting as foreign when
        // the copy check runs after the loop.
        if (entity.ApplicationId == Guid.Empty)
        {
            entity.ApplicationId = applicationId;
        }

        // Validation runs per request before anything is written, so one bad code aborts the whole
        // batch.
        await IsValidCode(applicationId, entity);

        // Mapping gives the model a fresh id when the request had none, so a new request reaches
        // the duplicate check below with a random id.
        var model = MapRequestToEntity(applicationId, entity, actor);
        // The lookup includes soft-deleted rows so that a deleted template's code can be detected
        // and reused.
        var existing = await _pageContentTemplateRepository.FindByCodeIncludeIsDeletedAsync(applicationId, model.Code);

        if (existing != null)
        {
            // A soft-deleted template with the same code is reused: its id is taken, so saving the
            // code again updates that row instead of inserting a duplicate code; the repository
            // clears the deleted mark as it writes.
            if (existing.IsDeleted)
            {
                model.Id = existing.Id;
                model.IsDeleted = true;
            }
            else
            {
                // Example: a new request with an empty Id is mapped to a fresh id. If a live
                // template already holds its code, that id differs from existing.Id and the save
                // throws ModuleCodeExist. Only a request carrying the existing template's id may
                // save over that code.
                if (model.Id == Guid.Empty)
                {
                    throw new ArgumentException("ModuleCodeExist");
                }

                if (existing.Id != model.Id)
                {
                    throw new ArgumentException("ModuleCodeExist");
                }
            }
        }

        models.Add(model);
    }

    // When any request names another application, every model in the batch is treated as a copy
    // into applicationId, including those that already matched it.
    if (entities.Any(x => x.ApplicationId != applicationId))
    {
        foreach (var model in models)
        {
            // A copy gets a new template id and loses its layout link. Each of its modules gets a
            // new id, points at the new template id, loses its module definition link and is
            // assigned to the target application.
            model.Id = Guid.NewGuid();
            model.LayoutId = Guid.Empty;

            foreach (var pageModuleInfo in model.PageModulesInfo ?? new List<PageModuleInfo>())
            {
                pageModuleInfo.Id = Guid.NewGuid();
                pageModuleInfo.PageId = model.Id;
                pageModuleInfo.ModuleId = Guid.Empty;
                pageModuleInfo.ApplicationId = applicationId;
            }
        }
    }

    // The whole batch goes to the repository in a single call, with the actor's user id as the
    // writer.
    return (await _pageContentTemplateRepository.SaveAsync(applicationId, models, actor.UserId))
        .Select(x => x.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>());
}
        #endregion

        #region PatchUpdate

        public virtual async Task<PageContentTemplateResponseModel> PatchUpdateAsync(Guid applicationId, Guid pageTemplateId, PageContentTemplateRequestModel entity, RequestUser actor)
        {
            // The code is checked only when the patch supplies one. The temporary request carries
            // just Id and Code because those are what IsValidCode reads.
            if (!string.IsNullOrEmpty(entity.Code))
            {            
                await IsValidCode(applicationId, new PageContentTemplateRequestModel 
                {
                    Id = entity.Id, 
                    Code = entity.Code
                });
            }

            // The patch body is mapped the same way as a save, which gives it a new id if it has
            // none and fresh tracking stamps. The template to change is named separately by
            // pageTemplateId.
            var pageContentTemplateEntity = MapRequestToEntity(applicationId, entity, actor);
            var result =
                await _pageContentTemplateRepository.PatchUpdateAsync(applicationId, pageTemplateId, pageContentTemplateEntity, actor);
            return result.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>();
        }

        #endregion

        #region Delete

        public virtual async Task<PageContentTemplateResponseModel> DeleteAsync(Guid applicationId, Guid pageTemplateId, RequestUser actor)
        {
            // Returns the first deleted result, or null when the repository reports none.
            var result = await DeleteManyAsync(applicationId, new[] { pageTemplateId }, actor);
            return result.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<PageContentTemplateResponseModel>> DeleteManyAsync(Guid applicationId, Guid[] pageTemplateIds, RequestUser actor)
        {
            var result = await _pageContentTemplateRepository.DeleteAsync(applicationId, pageTemplateIds, actor.UserId);
            return result.Select(x => x.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>());
        }

        #endregion

        #region Module

        public virtual async Task<List<PageModuleInfo>> GetAllModuleAsync(Guid applicationId, Guid pageTemplateId)
        {
            // The modules are read from the mapped response model, and a missing template is
            // reported as an exception rather than null.
            var pageTemplate = await FindAsync(applicationId, pageTemplateId);
            if (pageTemplate == null)
            {
                throw new ArgumentException("PageTemplateNotFound");
            }

            return pageTemplate.PageModulesInfo;
        }

        public virtual async Task<IPageModuleInfo> GetModuleAsync(Guid applicationId, Guid pageTemplateId, Guid moduleId)
        {
            // Yields null both when the template is missing and when none of its modules has the
            // given id.
            var pageTemplate = await FindAsync(applicationId, pageTemplateId);
            IPageModuleInfo module = null;
            if (pageTemplate != null)
            {
                module = pageTemplate.PageModulesInfo.FirstOrDefault(item => item.Id.Equals(moduleId));
            }

            return module;
        }

        public virtual Task<PageContentTemplateResponseModel> AddModuleAsync(Guid applicationId, Guid pageTemplateId, PageModuleInfo module, RequestUser actor)
        {
            return AddModuleAsync(applicationId, pageTemplateId, new[] { module }, actor);
        }

        /// <summary>
        /// The given modules get tracking stamps and are added to the loaded template's modules
        /// before it is patched.
        /// </summary>
        public virtual async Task<PageContentTemplateResponseModel> AddModuleAsync(Guid applicationId, Guid pageTemplateId, IEnumerable<PageModuleInfo> modules, RequestUser actor)
        {
            var pageTemplate = await _pageContentTemplateRepository.FindAsync(applicationId, pageTemplateId);
            if (pageTemplate == null)
            {
                throw new ArgumentException("PageTemplateNotFound");
            }

            // Each added module gets both create and update stamps for the actor, whatever
            // tracking data it already carried.
            foreach (var module in modules)
            {
                module.CreateTracking(actor.UserId);
                module.UpdateTracking(actor.UserId);
            }
            // A template with no module list gets an empty one first, so the append also works for
            // its first module.
            pageTemplate.PageModulesInfo ??= new List<PageModuleInfo>();
            pageTemplate.PageModulesInfo.AddRange(modules);

            // The whole loaded entity, existing modules included, is sent as the patch, so the
            // stored list becomes the old modules plus the new ones.
            var result =
                await _pageContentTemplateRepository.PatchUpdateAsync(applicationId, pageTemplateId, pageTemplate, actor);
            return result.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>();
        }

        public virtual async Task<PageContentTemplateResponseModel> UpdateModuleAsync(Guid applicationId, Guid pageTemplateId,
            Guid moduleId, PageModuleRequestModel module, RequestUser actor)
        {
            var pageTemplate = await _pageContentTemplateRepository.FindAsync(applicationId, pageTemplateId);
            if (pageTemplate == null)
            {
                throw new ArgumentException("PageTemplateNotFound");
            }

            var moduleInfo = pageTemplate.PageModulesInfo?.FirstOrDefault(item => item.Id.Equals(moduleId));
            if (moduleInfo == null)
            {
                throw new ArgumentException("PageTemplateModuleNotFound");
            }

            // The matched module keeps its ModuleId, the module definition it shows.
            moduleInfo.PageId = pageTemplateId;
            // Every listed field is replaced with the request's value, including empty ones, so
            // callers must send the full module state rather than only the changed fields.
            moduleInfo.Title = module.Title;
            moduleInfo.Description = module.Description;
            moduleInfo.ImageUrl = module.ImageUrl;
            moduleInfo.ContainerKey = module.ContainerKey;
            moduleInfo.ContainerPath = module.ContainerPath;
            moduleInfo.ContainerSrc = module.ContainerSrc;
            moduleInfo.ComponentKey = module.ComponentKey;
            moduleInfo.ComponentPath = module.ComponentPath;
            moduleInfo.ComponentSrc = module.ComponentSrc;
            moduleInfo.PositionX = module.PositionX;
            moduleInfo.PositionY = module.PositionY;
            moduleInfo.Pane = module.Pane;
            moduleInfo.Width = module.Width;
            moduleInfo.Height = module.Height;
            moduleInfo.Order = module.Order;
            moduleInfo.IsPublish = module.IsPublish;
            moduleInfo.MetadataContentObj = module.MetadataContentObj;
            // Only the update stamp is refreshed; the module's creation data stays as loaded.
            moduleInfo.UpdateTracking(actor.UserId);

            var result =
                await _pageContentTemplateRepository.PatchUpdateAsync(applicationId, pageTemplateId, pageTemplate, actor);
            return result.AutoMap<PageContentTemplateEntity, PageContentTemplateResponseModel>();
        }

        #endregion

        #region Helper

        /// <summary>
        /// Example: if code "home" belongs to template A, passing A's id gives true, passing
        /// another template's id gives false, and passing null or an empty id gives false. A code
        /// no live template holds gives true for any id.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? pageTemplateId)
        {
            var page = await _pageContentTemplateRepository.FindByCodeAsync(applicationId, code);
            if (page == null)
            {
                return true;
            }

            if (pageTemplateId == Guid.Empty || pageTemplateId == null)
            {
                return false;
            }

            if (page.Id == pageTemplateId)
            {
                return true;
            }

            return false;
        }

        protected virtual async Task IsValidCode(Guid applicationId, PageContentTemplateRequestModel pageTemplate)
        {
            // The pattern accepts one or more letters, digits, underscores or hyphens. For
            // example, "home-page_1" passes, while "about us" and an empty string fail. A null
            // code makes Regex.IsMatch throw ArgumentNullException.
            if (Regex.IsMatch(pageTemplate.Code, @"^[\w-]+$") == false)

            {
                throw new ArgumentException("PageContentTemplateCodeContainSpecialCharacter");
            }

            if(pageTemplate.Code.Contains('/'))
            {
                throw new ArgumentException("PageContentTemplateCodeContainSlashCharacter");
            }
        }
        #endregion

        #region Helper

        /// <summary>
        /// Copies the request fields into a new entity. The id is kept when one is supplied and
        /// generated otherwise, and the actor's user id is stamped on the template and its modules.
        /// </summary>
        private PageContentTemplateEntity MapRequestToEntity(Guid applicationId, PageContentTemplateRequestModel entity, RequestUser actor)
        {
            var model = new PageContentTemplateEntity
            {
                Code = entity.Code,
                Name = entity.Name,
                Title = entity.Title,
                Description = entity.Description,
                Order = entity.Order,
                Type = entity.Type,
                LayoutId = entity.LayoutId,
                LayoutContent = entity.LayoutContent,
                ImageUrl = entity.ImageUrl,
                ParentId = entity.ParentId,
                LabelsObjs = entity.LabelsObjs,
                PageContentTypeObj = entity.PageContentTypeObj,
                MetadataContentObj = entity.MetadataContentObj,
                ACLObject = entity.ACLObject,
                PageModulesInfo = entity.PageModulesInfo,
                Id = entity.Id
            };
            if (model.Id == Guid.Empty)
            {
                model.Id = Guid.NewGuid();
            }

            
            // A module that already has a creator keeps it and only gets a new update stamp, while
            // a module with no creator gets both stamps.
            if (entity.PageModulesInfo != null && entity.PageModulesInfo.Any())
            {
                foreach (var module in entity.PageModulesInfo)
                {
                    if (module.CreatedByUserId == Guid.Empty)
                    {
                        module.CreateTracking(actor.UserId);
                    }
                    module.UpdateTracking(actor.UserId);
                }
            }

            // The template itself receives both update and create stamps for the actor on every
            // mapping.
            model.UpdateTracking(actor.UserId);
            model.CreateTracking(actor.UserId);

            return model;
            
        }

        /// <summary>
        /// Returns the repository entity without mapping, for callers that need the stored form
        /// rather than the response model.
        /// </summary>
        public async Task<PageContentTemplateEntity> FindToEntityAsync(Guid applicationId, Guid pageTemplateId)
        {
            return await _pageContentTemplateRepository.FindAsync(applicationId, pageTemplateId);
        }

        #endregion
    }
}
