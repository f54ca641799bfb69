/*
 * Manages page content records for one application at a time: lookups map repository entities into
 * response models, and saves run each request through id, code and URI defaulting, a URI
 * uniqueness check and, for new pages, template defaults before the repository writes the batch.
 * After a save, every registered after-save interceptor is called in ascending Order for each
 * saved page, and is given the page's earlier stored state when there was one. Patch updates load
 * the stored page, overlay only the supplied fields and hand the result to the same save path.
 * Reading the published modules of a page walks its chain of base pages, merges their modules by
 * code, and keeps only published ones. Each kept module is filled from its module definition and,
 * when it references module content, from that published content.
 */
using AutoMapper;
using LinqKit;
using System.Data;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Business.PageContentTemplates;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Entities.Interfaces;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.PagesModels;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using GALREVAN.Framework.Cache;

namespace GALREVAN.WidgetMng.Business
{
    public class PageContentService : IPageContentService
    {
        private const string CachePrefix = "GALREVANPageContent";
        private readonly IPageContentRepository _pageContentRepository;
        private readonly ILayoutService _layoutService;
        private readonly IModuleDefinitionService _moduleDefinitionService;
        private readonly IModuleContentService _moduleContentService;
        private readonly IPageContentTemplateService _pageContentTemplateService;
        /// <summary>
        /// Run after every batch save, sorted by their Order value; each interceptor is called once
        /// per saved page.
        /// </summary>
        private readonly IEnumerable<IPageContentAfterSavedInterceptor> _pageContentAfterSavedInterceptors;
        private readonly ICacheService _cacheService;

        public PageContentService(
            IPageContentRepository pageContentRepository,
            ILayoutService layoutService,
            IModuleDefinitionService moduleDefinitionService,
            IModuleContentService moduleContentService,
            IPageContentTemplateService pageContentTemplateService,
            IEnumerable<IPageContentAfterSavedInterceptor> pageContentAfterSavedInterceptors,
            ICacheService cacheService
        )
        {
            _pageContentRepository = pageContentRepository;
            _layoutService = layoutService;
            _moduleDefinitionService = moduleDefinitionService;
            _pageContentTemplateService = pageContentTemplateService;
            _pageContentAfterSavedInterceptors = pageContentAfterSavedInterceptors;
            _cacheService = cacheService;
            _moduleContentService = moduleContentService;
        }

        /// <summary>
        /// Paging counts are copied as returned; Content is a deferred Select, so the mapping runs
        /// each time the caller enumerates it.
        /// </summary>
        public virtual async Task<Pagination<PageContentResponseModel>> GetAllAsync(Guid applicationId, PageContentQueryModel queryModel)
        {
            var rs = await _pageContentRepository.GetAllAsync(applicationId, queryModel);
            return new Pagination<PageContentResponseModel>
            {
                CurrentPage = rs.CurrentPage,
                PageSize = rs.PageSize,
                TotalPages = rs.TotalPages,
                NumberOfRecords = rs.NumberOfRecords,
                TotalRecords = rs.TotalRecords,
                Content = rs.Content.Select(x => x.AutoMap<PageContentEntity, PageContentResponseModel>())
            };
        }

        public virtual Task<PageContentResponseModel?> FindAsync(Guid applicationId, Guid id)
        {
            return FindAsync(applicationId, id, false);
        }

        /// <summary>
        /// Forwards ignoreCache to the repository lookup; the two-argument overload passes false.
        /// </summary>
        public virtual async Task<PageContentResponseModel?> FindAsync(Guid applicationId, Guid id, bool ignoreCache)
        {
            return (await _pageContentRepository.FindAsync(applicationId, id, ignoreCache)).AutoMap<PageContentEntity, PageContentResponseModel>();
        }

        public virtual async Task<PageContentResponseModel?> FindByCodeAsync(Guid applicationId, string code)
        {
            return (await _pageContentRepository.FindByCodeAsync(applicationId, code)).AutoMap<PageContentEntity, PageContentResponseModel>();
        }

        public virtual async Task<PageContentResponseModel?> FindByUriAsync(Guid applicationId, string uri)
        {
            return (await _pageContentRepository.FindByUriAsync(applicationId, uri)).AutoMap<PageContentEntity, PageContentResponseModel>();
        }

        public virtual Task<BasePageContentLayoutModel?> FindPageLayoutByPageAsync(Guid applicationId, Guid id)
        {
            return FindPageLayoutByPageAsync(applicationId, id, false);
        }

        /// <summary>
        /// Returns null when the page is missing, names no layout at all, or its layout cannot be
        /// found. A layout code, when present, takes precedence over the layout id: a page with
        /// both a LayoutId and the LayoutCode "main" is resolved by code, and ignoreCache only
        /// reaches the lookup by id.
        /// </summary>
        public virtual async Task<BasePageContentLayoutModel?> FindPageLayoutByPageAsync(Guid applicationId, Guid id, bool ignoreCache)
        {
            var res = await FindAsync(applicationId, id, ignoreCache);
            if (res == null || (res.LayoutId == Guid.Empty && string.IsNullOrEmpty(res.LayoutCode)))
            {
                return null;
            }
            LayoutResponseModel? layout;

            if (string.IsNullOrEmpty(res.LayoutCode))
            {
                layout = await _layoutService.FindAsync(applicationId, res.LayoutId, ignoreCache);
            }
            else
            {
                layout = await _layoutService.FindByCodeAsync(applicationId, res.LayoutCode);
            }

            if (layout == null)
            {
                return null;
            }

            // The result pairs the page id with the resolved layout's own id, code, name, path,
            // content and panes, not the copies stored on the page.
            return new BasePageContentLayoutModel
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
        /// Returns the page's own module entries only, with no base pages, publish filtering or
        /// definition lookup; null when the page is not found.
        /// </summary>
        public virtual async Task<IEnumerable<PageModuleInfo>?> ListPageModulesByPageAsync(Guid applicationId, Guid id)
        {
            return (await _pageContentRepository.FindAsync(applicationId, id))?.PageModulesInfo;
        }

        public virtual Task<IEnumerable<PageModuleInfo>?> ListPublishedPageModulesByPageAsync(Guid applicationId, Guid pageId)
        {
            return ListPublishedPageModulesByPageAsync(applicationId, pageId, false);
        }

        /// <summary>
        /// Builds the modules to render: the page's own entries first, then entries from base pages
        /// whose code is not already present, then publish filtering, then enrichment from module
        /// definitions and content. Entries whose module code matches no returned definition are
        /// left out, as are entries whose referenced content is missing or outside its publish
        /// window.
        /// </summary>
        public virtual async Task<IEnumerable<PageModuleInfo>?> ListPublishedPageModulesByPageAsync(Guid applicationId, Guid pageId, bool ignoreCache)
        {
            var page = await _pageContentRepository.FindAsync(applicationId, pageId, ignoreCache);
            // A missing page or a page with no module list starts from an empty list, so base
            // pages can still supply modules.
            var pageModulesInfos = page?.PageModulesInfo ?? new List<PageModuleInfo>();
            var basePages = new List<PageContentResponseModel>();
            // basePages is filled nearest-first along the InheritFromPageId chain, so a page's own
            // module wins over a base page's module with the same code, and a nearer base page
            // wins over a farther one.
            await GetBasePages(applicationId, basePages, page, ignoreCache);
            if (basePages.Any())
            {
                foreach (var basePage in basePages)
                {
                    var basePageModulesInfos = basePage?.PageModulesInfo;
                    if (basePageModulesInfos != null && basePageModulesInfos.Any())
                    {
                        // codes is a deferred query over the growing list, so entries added from
                        // one base page also block the same code from later base pages.
                        var codes = pageModulesInfos.Select(x => x.Code);
                        pageModulesInfos.AddRange(basePageModulesInfos.Where(x => !codes.Contains(x.Code)));
                    }
                }
            }
            if(pageModulesInfos == null)
            {
                return null;
            }
            // One timestamp serves the publish query and every content window check below, so all
            // entries are judged against the same moment.
            var now = DateTime.Now;
            var publishInfosQueryModel = new PageContentQueryModel
            {
                IsPublish = true,
                PublishStartDate = now,
                PublishEndDate = now
            };

            // The shared publish query gets a model flagged as published, with the current moment
            // as both window bounds.
            pageModulesInfos = PublishQueryExtensions.BuildPublishInfoQuery(publishInfosQueryModel, pageModulesInfos.AsQueryable()).ToList();
            // Each entry contributes its ModuleId or, when that is empty, an id that
            // GenerateGuidFromString derives from the application id, the definition entity name
            // and the module code. Entries with neither give Guid.Empty. Distinct removes repeats
            // before the single batched definition lookup.
            var moduleIds = pageModulesInfos
                .Select(x =>
                {
                    if (x.ModuleId != Guid.Empty)
                    {
                        return x.ModuleId;
                    }
                    else
                    {
                        return !string.IsNullOrEmpty(x.ModuleCode) ? $"{applicationId}-{nameof(ModuleDefinitionEntity)}-{x.ModuleCode}".GenerateGuidFromString() : Guid.Empty;
                    }
                })
            .Distinct();
            // Null results from the batch lookup are dropped so the code match below can read
            // x.Code.
            var publishedModuleDefinitions = (await _moduleDefinitionService.ListByIdsAsync(applicationId, moduleIds, ignoreCache)).Where(x => x != null).ToList();

            var result = new List<PageModuleInfo>();
            foreach (var pageModulesInfo in pageModulesInfos)
            {
                // Definitions are matched back by code, not by id, so an entry whose ModuleCode is
                // empty finds no definition and is skipped.
                var moduleDefinition = publishedModuleDefinitions.FirstOrDefault(x => x.Code == pageModulesInfo.ModuleCode);
                if (moduleDefinition != null)
                {
                    // The entry is updated in place with the definition's module id, type and
                    // component details, replacing what was stored on the page.
                    pageModulesInfo.ModuleId = moduleDefinition.Id;
                    pageModulesInfo.ModuleCode = moduleDefinition.Code;
                    pageModulesInfo.Type = moduleDefinition.Type;
                    pageModulesInfo.BinaryUrl = moduleDefinition.BinaryUrl;
                    pageModulesInfo.ComponentKey = moduleDefinition.ComponentKey;
                    pageModulesInfo.ComponentPath = moduleDefinition.ComponentPath;
                    pageModulesInfo.ComponentSrc = moduleDefinition.ComponentSrc;
                    pageModulesInfo.Content = moduleDefinition.Content;

                    // Only entries that reference module content go through these checks; an entry
                    // without a reference is added with the definition's content alone.
                    if (pageModulesInfo.ModuleContentReferenceId != null && pageModulesInfo.ModuleContentReferenceId != Guid.Empty)
                    {
                        var moduleContent = await _moduleContentService.FindAsync(applicationId, pageModulesInfo.ModuleContentReferenceId.Value, ignoreCache);
                        if (moduleContent == null)
                        {
                            continue;
                        }
                        // A null IsPublish counts as unpublished, while a missing start or end
                        // date leaves that side of the window open. Example: a start one hour ago
                        // with no end date keeps the entry, and an end date of yesterday skips it.
                        if (moduleContent.IsPublish == null || moduleContent.IsPublish == false)
                        {
                            continue;
                        }
                        if (moduleContent.PublishStartDate != null && moduleContent.PublishStartDate > now)
                        {
                            continue;
                        }
                        if (moduleContent.PublishEndDate != null && moduleContent.PublishEndDate < now)
                        {
                            continue;
                        }
                        // Published content overrides the definition's values, and both Content
                        // and Description take the content's Description.
                        pageModulesInfo.MetadataContentObj = moduleContent.MetadataContentObj;
                        pageModulesInfo.Title = moduleContent.Title;
                        pageModulesInfo.ImageUrl = moduleContent.ImageUrl;
                        pageModulesInfo.Content = moduleContent.Description;
                        pageModulesInfo.Description = moduleContent.Description;
                    }

                    result.Add(pageModulesInfo);
                }
            }
            return result;

        }

        /// <summary>
        /// Wraps the single request in an array and returns the first saved result, or null when
        /// the batch returns nothing.
        /// </summary>
        public virtual async Task<PageContentResponseModel?> SaveAsync(Guid applicationId, PageContentRequestModel entity, RequestUser actor)
        {
            return (await SaveAsync(applicationId, new[] { entity }, actor)).FirstOrDefault();
        }

        /// <summary>
        /// Requests are prepared one at a time and nothing is written until all of them have
        /// passed. A URI conflict on any request throws ArgumentException, so none of the batch is
        /// saved. Each request object is changed in place by the defaulting steps below.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentResponseModel?>> SaveAsync(Guid applicationId, IEnumerable<PageContentRequestModel> entities, RequestUser actor)
        {
            var oldEntities = new List<PageContentEntity>();
            var pageContentEntities = new List<PageContentEntity>();
            foreach (var entity in entities)
            {
                PageContentEntity? exist = null;
                // A request without an application id is taken to belong to the calling
                // application.
                if (entity.ApplicationId == Guid.Empty)
                {
                    entity.ApplicationId = applicationId;
                }
                // An id takes precedence over a code for finding the stored page; with neither,
                // the id stays Guid.Empty and no lookup is made.
                if (entity.Id != Guid.Empty)
                {
                    exist = await _pageContentRepository.FindAsync(applicationId, entity.Id);
                }
                else if (!string.IsNullOrEmpty(entity.Code))
                {
                    exist = await _pageContentRepository.FindByCodeAsync(applicationId, entity.Code);
                    // When only a code is given, the page holding that code keeps its id; otherwise
                    // an id is derived from the application, the code and the current time.
                    entity.Id = exist?.Id ?? $"{applicationId}-{entity.Code}-{DateTime.Now}".GenerateGuidFromString();
                }

                // Code falls back to the name in URL form, and Uri falls back to SeoUri and then
                // to the code in URL form. This runs after the code lookup above, so a code
                // derived from the name is not used to find an existing page.
                if (string.IsNullOrEmpty(entity.Code) && !string.IsNullOrEmpty(entity.Name))
                {
                    entity.Code = entity.Name.ConvertToUrl();
                }
                if (string.IsNullOrEmpty(entity.Uri))
                {
                    if (!string.IsNullOrEmpty(entity.SeoUri))
                    {
                        entity.Uri = entity.SeoUri;
                    }
                    else
                    {
                        entity.Uri = entity.Code.ConvertToUrl();
                    }
                }
                // Base pages skip the URI check; other pages need a URI that is unused or already
                // belongs to the same id. A request with no id and no code reaches this check with
                // Guid.Empty, so any page already holding the URI makes it fail.
                if (!entity.IsBasePage)
                {
                    if (await IsUriAvailable(applicationId, entity.Uri, entity.Id) == false)
                    {
                        throw new ArgumentException("PageContentUriNotAvailable");
                    }
                }

                var pageContentEntity = AutoMapperUtils.GetIgnoreNullMapper<PageContentRequestModel, PageContentEntity>().Map<PageContentRequestModel, PageContentEntity>(entity);

                // The stored version is handed to the interceptors after saving, matched to the
                // saved page by id.
                if (exist != null)
                {
                    oldEntities.Add(exist);
                }
                if (exist == null)
                {
                    // Template values are applied only to new pages and after mapping, so wherever
                    // the template has a value it replaces the request's value.
                    if (pageContentEntity.PageTemplateId.HasValue)
                    {
                        var pageTemplate = await _pageContentTemplateService.FindAsync(applicationId, pageContentEntity.PageTemplateId.Value);
                        if (pageTemplate != null)
                        {
                            SetInfoFromTemplate(pageTemplate, pageContentEntity);
                        }
                    }
                }

                pageContentEntities.Add(pageContentEntity);
            }

            // If any entity in the batch has an application id other than the target, ids and
            // parent links are reassigned for the whole batch.
            if (pageContentEntities.Any(x => x.ApplicationId != applicationId))
            {
                await RecreateIdAndParentIdAsync(applicationId, pageContentEntities);
            }

            var res = await _pageContentRepository.SaveAsync(applicationId, pageContentEntities, actor.UserId);

            // Interceptors run in ascending Order, and each one sees every saved page before the
            // next interceptor starts; old is null for pages that had no stored version.
            foreach (var interceptor in _pageContentAfterSavedInterceptors.OrderBy(x => x.Order))
            {
                foreach (var item in res)
                {
                    var old = oldEntities.FirstOrDefault(x => x.Id == item.Id);
                    await interceptor.Intercept(applicationId, old, item, actor);
                }
            }

            return res.Select(x => x.AutoMap<PageContentEntity, PageContentResponseModel>());
        }

        public virtual async Task<PageContentResponseModel?> PatchUpdateAsync(Guid applicationId, PageContentPatchUpdateRequestModel entity, RequestUser actor)
        {
            return (await PatchUpdateAsync(applicationId, new[] { entity }, actor)).FirstOrDefault();
        }

        /// <summary>
        /// Builds a full request from each stored page, overlays only the supplied fields, and
        /// sends the batch through SaveAsync, so defaulting, the URI check and the interceptors all
        /// apply. A missing id throws PageContentNotFound before anything is saved.
        /// </summary>
        public virtual async Task<IEnumerable<PageContentResponseModel?>> PatchUpdateAsync(Guid applicationId, IEnumerable<PageContentPatchUpdateRequestModel> entities, RequestUser actor)
        {
            var pageContentRequestModels = new List<PageContentRequestModel>();
            foreach (var entity in entities)
            {
                var exist = await _pageContentRepository.FindAsync(applicationId, entity.Id);
                if (exist == null)
                {
                    throw new ArgumentException("PageContentNotFound");
                }
                var eAsRequestModel = AutoMapperUtils.GetIgnoreNullMapper<PageContentEntity, PageContentRequestModel>().Map<PageContentEntity, PageContentRequestModel>(exist);
                // Blank or whitespace strings and null values leave the stored value unchanged, so
                // this path cannot set a string field to empty.
                if (string.IsNullOrWhiteSpace(entity.Uri) == false)
                {
                    eAsRequestModel.Uri = entity.Uri;
                }
                if (string.IsNullOrWhiteSpace(entity.Code) == false)
                {
                    eAsRequestModel.Code = entity.Code;
                }
                if (string.IsNullOrWhiteSpace(entity.Name) == false)
                {
                    eAsRequestModel.Name = entity.Name;
                }
                if (string.IsNullOrWhiteSpace(entity.Title) == false)
                {
                    eAsRequestModel.Title = entity.Title;
                }
                if (string.IsNullOrWhiteSpace(entity.Description) == false)
                {
                    eAsRequestModel.Description = entity.Description;
                }
                if (string.IsNullOrWhiteSpace(entity.Owners) == false)
                {
                    eAsRequestModel.Owners = entity.Owners;
                }
                if (string.IsNullOrWhiteSpace(entity.SeoUri) == false)
                {
                    eAsRequestModel.SeoUri = entity.SeoUri;
                }
                if (string.IsNullOrWhiteSpace(entity.SeoTitle) == false)
                {
                    eAsRequestModel.SeoTitle = entity.SeoTitle;
                }
                if (string.IsNullOrWhiteSpace(entity.SeoDescription) == false)
                {
                    eAsRequestModel.SeoDescription = entity.SeoDescription;
                }
                if (string.IsNullOrWhiteSpace(entity.SeoKeywords) == false)
                {
                    eAsRequestModel.SeoKeywords = entity.SeoKeywords;
                }
                if (entity.IsPublish != null)
                {
                    eAsRequestModel.IsPublish = entity.IsPublish;
                }
                if (entity.Order != null)
                {
                    eAsRequestModel.Order = entity.Order;
                }
                if (entity.PageTemplateId != null)
                {
                    eAsRequestModel.PageTemplateId = entity.PageTemplateId;
                }
                if (entity.PageContentTypeObj != null)
                {
                    eAsRequestModel.PageContentTypeObj = entity.PageContentTypeObj.Value;
                }
                if (string.IsNullOrWhiteSpace(entity.ImageUrl) == false)
                {
                    eAsRequestModel.ImageUrl = entity.ImageUrl;
                }
                // For LayoutId, Guid.Empty means not supplied.
                if (entity.LayoutId != Guid.Empty)
                {
                    eAsRequestModel.LayoutId = entity.LayoutId;
                }
                if (string.IsNullOrWhiteSpace(entity.LayoutCode) == false)
                {
                    eAsRequestModel.LayoutCode = entity.LayoutCode;
                }
                if (string.IsNullOrWhiteSpace(entity.LayoutName) == false)
                {
                    eAsRequestModel.LayoutName = entity.LayoutName;
                }
                if (string.IsNullOrWhiteSpace(entity.LayoutPath) == false)
                {
                    eAsRequestModel.LayoutPath = entity.LayoutPath;
                }
                if (string.IsNullOrWhiteSpace(entity.LayoutContent) == false)
                {
                    eAsRequestModel.LayoutContent = entity.LayoutContent;
                }
                if (entity.LayoutPanes != null)
                {
                    eAsRequestModel.LayoutPanes = entity.LayoutPanes;
                }
                if (entity.PageModulesInfo != null)
                {
                    eAsRequestModel.PageModulesInfo = entity.PageModulesInfo;
                }
                if (entity.LabelsObjs != null)
                {
                    eAsRequestModel.LabelsObjs = entity.LabelsObjs;
                }
                if (entity.MetadataContentObj != null)
                {
                    eAsRequestModel.MetadataContentObj = entity.MetadataContentObj;
                }
                if (entity.PublishOnDate != null)
                {
                    eAsRequestModel.PublishOnDate = entity.PublishOnDate;
                }
                if (entity.PublishStartDate != null)
                {
                    eAsRequestModel.PublishStartDate = entity.PublishStartDate;
                }
                if (entity.PublishEndDate != null)
                {
                    eAsRequestModel.PublishEndDate = entity.PublishEndDate;
                }
                if (entity.IsBasePage != null)
                {
                    eAsRequestModel.IsBasePage = entity.IsBasePage.Value;
                }

                // The NullPageInherit constant is the only value that clears inheritance: it sets
                // the field to null, while an empty value leaves the stored one as it is.
                if (!string.IsNullOrEmpty(entity.InheritFromPageId) && entity.InheritFromPageId != PageContentConstants.NullPageInherit)
                {
                    eAsRequestModel.InheritFromPageId = entity.InheritFromPageId;
                }
                else if (entity.InheritFromPageId == PageContentConstants.NullPageInherit)
                {
                    eAsRequestModel.InheritFromPageId = null;
                }
                if (!string.IsNullOrEmpty(entity.InheritFromPageCode) && entity.InheritFromPageCode != PageContentConstants.NullPageInherit)
                {
                    eAsRequestModel.InheritFromPageCode = entity.InheritFromPageCode;
                }
                else if (entity.InheritFromPageCode == PageContentConstants.NullPageInherit)
                {
                    eAsRequestModel.InheritFromPageCode = null;
                }

                pageContentRequestModels.Add(eAsRequestModel);
            }

            return await SaveAsync(applicationId, pageContentRequestModels, actor);
        }

        public virtual async Task<PageContentResponseModel?> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            return (await _pageContentRepository.DeleteAsync(applicationId, id, actor.UserId)).AutoMap<PageContentEntity, PageContentResponseModel>();
        }

        /// <summary>
        /// True when no page has the code; when one does, true only if it is the page identified by
        /// pageId. Example: a code held by page A gives true for pageId A, and false for pageId B
        /// or a null pageId.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? pageId)
        {
            var page = await _pageContentRepository.FindByCodeAsync(applicationId, code);
            if (page == null)
            {
                return true;
            }
            if (pageId != null && pageId != Guid.Empty)
            {
                return page.Id == pageId;
            }
            return false;
        }

        /// <summary>
        /// Same rule as IsCodeAvailable applied to the URI; SaveAsync uses it to keep URIs unique
        /// among non-base pages.
        /// </summary>
        public virtual async Task<bool> IsUriAvailable(Guid applicationId, string uri, Guid? pageId)
        {
            var page = await _pageContentRepository.FindByUriAsync(applicationId, uri);
            if (page == null)
            {
                return true;
            }
            if (pageId != null && pageId != Guid.Empty)
            {
                return page.Id == pageId;
            }
            return false;
        }

        protected virtual Task GetBasePages(Guid applicationId, List<PageContentResponseModel> basePages, PageContentEntity? currentPage)
        {
            return GetBasePages(applicationId, basePages, currentPage, false);
        }

        /// <summary>
        /// Follows InheritFromPageId recursively, appending each base page to basePages. The walk
        /// stops at a missing or non-Guid parent id, a parent that cannot be found, or a parent
        /// whose code is already collected. That last check ends a cycle such as A inheriting from
        /// B inheriting from A.
        /// </summary>
        protected virtual async Task GetBasePages(Guid applicationId, List<PageContentResponseModel> basePages, PageContentEntity? currentPage, bool ignoreCache)
        {
            if (currentPage != null && !string.IsNullOrEmpty(currentPage.InheritFromPageId) && currentPage.InheritFromPageId.IsGuid())
            {
                var basePage = await FindAsync(applicationId, Guid.Parse(currentPage.InheritFromPageId), ignoreCache);
                if (basePage == null)
                {
                    return;
                }

                if (basePages.Any(x => x.Code == basePage.Code))
                {
                    return;
                }

                basePages.Add(basePage);
                // The recursion takes an entity, so the base page is loaded again from the
                // repository by its id.
                var basePageEntity = await _pageContentRepository.FindAsync(applicationId, basePage.Id, ignoreCache);
                await GetBasePages(applicationId, basePages, basePageEntity, ignoreCache);
            }
        }

        /// <summary>
        /// Throws ArgumentException for a code containing anything other than word characters and
        /// hyphens, or for a code already used by another page. Regex.IsMatch throws
        /// ArgumentNullException when Code is null.
        /// </summary>
        protected virtual async Task IsValidCode(Guid applicationId, PageContentPatchUpdateRequestModel page)
        {
            if (Regex.IsMatch(page.Code, @"^[\w-]+$") == false)
            {
                throw new ArgumentException("PageContentCodeContainSpecialCharacter");
            }
            if (page.Code.Contains('/'))
            {
                throw new ArgumentException("PageContentCodeContainSlashCharacter");
            }
            if (await IsCodeAvailable(applicationId, page.Code, page.Id) == false)
            {
                throw new ArgumentException("PageContentCodeExist");
            }
        }

        /// <summary>
        /// Copies the template's layout, modules, ACL, metadata and labels onto the new page. Each
        /// part is copied only when the template has it; otherwise the page keeps its own value.
        /// </summary>
        private void SetInfoFromTemplate(PageContentTemplateResponseModel pageTemplate, PageContentEntity page)
        {
            SetLayoutFromTemplate(pageTemplate, page);
            if (pageTemplate.PageModulesInfo != null && pageTemplate.PageModulesInfo.Any())
            {
                page.PageModulesInfo = pageTemplate.PageModulesInfo;
            }

            if (pageTemplate.ACLObject != null)
            {
                page.ACLObject = pageTemplate.ACLObject;
            }
            if (pageTemplate.MetadataContentObj != null)
            {
                page.MetadataContentObj = pageTemplate.MetadataContentObj;
            }
            if (pageTemplate.LabelsObjs != null)
            {
                page.LabelsObjs = pageTemplate.LabelsObjs;
            }
        }

        /// <summary>
        /// Works on the IPageLayout shape shared by templates and pages; empty ids, empty strings
        /// and empty pane lists do not overwrite the destination.
        /// </summary>
        private void SetLayoutFromTemplate(IPageLayout src, IPageLayout des)
        {
            if (src.LayoutId != Guid.Empty)
            {
                des.LayoutId = src.LayoutId;
            }
            if (!string.IsNullOrEmpty(src.LayoutCode))
            {
                des.LayoutCode = src.LayoutCode;
            }
            if (!string.IsNullOrEmpty(src.LayoutName))
            {
                des.LayoutName = src.LayoutName;
            }
            if (!string.IsNullOrEmpty(src.LayoutPath))
            {
                des.LayoutPath = src.LayoutPath;
            }
            if (!string.IsNullOrEmpty(src.LayoutContent))
            {
                des.LayoutContent = src.LayoutContent;
            }
            if (src.LayoutPanes != null && src.LayoutPanes.Any())
            {
                des.LayoutPanes = src.LayoutPanes;
            }
        }

        /// <summary>
        /// Assigns ids for a batch being brought into applicationId and points InheritFromPageId
        /// links at the new ids. The entities are changed in place, which is how SaveAsync sees the
        /// result.
        /// </summary>
        private async Task<IEnumerable<PageContentEntity>> RecreateIdAndParentIdAsync(Guid applicationId, IEnumerable<PageContentEntity> entities)
        {
            // Maps each distinct parent id named in the batch to itself; the value is replaced
            // below when that parent is in the batch and gets a new id.
            var parentIdsDict = entities
                .Where(x => !string.IsNullOrEmpty(x.InheritFromPageId))
                .Select(x => x.InheritFromPageId)
                .Distinct()
                .ToDictionary(t => t, t => t);

            foreach (var entity in entities)
            {
                entity.ApplicationId = applicationId;

                // A page with the same code in the target application gives its id to the incoming
                // page. Otherwise the id is derived from the code and the current time, or is
                // random when there is no code.
                var exist = await FindByCodeAsync(applicationId, entity.Code);
                // The incoming id is captured before it is replaced, because parent links in the
                // batch refer to it.
                var id = entity.Id.ToString();
                if (exist != null)
                {
                    entity.Id = exist.Id;
                }
                else
                {
                    if (!string.IsNullOrEmpty(entity.Code))
                    {
                        entity.Id = $"{nameof(PageContentEntity)}-{applicationId}-{entity.Code}-{DateTime.Now}".GenerateGuidFromString();
                    }
                    else
                    {
                        entity.Id = Guid.NewGuid();
                    }
                }
                // The key is the id the page arrived with, so children that name that old id
                // as their parent can later be pointed at the page's id here.
                if (parentIdsDict.ContainsKey(id))
                {
                    parentIdsDict[id] = entity.Id.ToString();
                }

                entity.LayoutId = Guid.Empty; // cleared on import
                // Each module entry gets a fresh id and is tied to the page's new id and to the
                // target application.
                if (entity.PageModulesInfo != null && entity.PageModulesInfo.Any())
                {
                    foreach (var info in entity.PageModulesInfo)
                    {
                        info.Id = Guid.NewGuid();
                        info.PageId = entity.Id;
                        info.ModuleId = Guid.Empty; // cleared on import
                        info.ApplicationId = applicationId;
                    }
                }

            }

            // Example: child C names parent P by P's incoming id, and P was given id X above, so
            // C's InheritFromPageId becomes X and its InheritFromPageCode becomes P's code. Keys
            // are compared as strings, so a parent reference matches only when it is written the
            // way Guid.ToString formats it.
            foreach (var item in parentIdsDict)
            {
                var children = entities.Where(x => x.InheritFromPageId == item.Key);
                if (children != null && children.Any())
                {
                    // When the parent is not in the batch, the value is its unchanged old id, and
                    // a parent is found only if some entity now has that id. Children with no
                    // parent found keep their links. Guid.Parse throws FormatException when a
                    // parent id is not a Guid string.
                    var parent = entities.FirstOrDefault(x => x.Id == Guid.Parse(item.Value));
                    if (parent != null)
                    {
                        children.ForEach(x =>
                        {
                            x.InheritFromPageId = item.Value;
                            x.InheritFromPageCode = parent.Code;
                        });
                    }
                }
            }
            return entities;
        }
    }
}
