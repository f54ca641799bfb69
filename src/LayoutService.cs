/*
 * Maps layout requests and results between API models and LayoutEntity rows, and leaves storage
 * and caching to the layout repository. The single-item save, patch and delete methods wrap their
 * item in a one-element array, call the batch overload and return its first result. Before the
 * repository call, saves fill in missing Ids and application ids. Patches first check any supplied
 * code for format and uniqueness, so one bad code stops the whole batch.
 */
using AutoMapper;
using LinqKit;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;

namespace GALREVAN.WidgetMng.Business
{
    public class LayoutService: ILayoutService
    {
        private const string CachePrefix = "Layout-";

        private readonly ILayoutRepository _layoutRepository;
        private readonly ICacheService _cacheService;

        public LayoutService(
            ILayoutRepository layoutRepository,
            ICacheService cacheService)
        {
            _layoutRepository = layoutRepository;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<LayoutResponseModel>> GetAllAsync(Guid applicationId, LayoutQueryModel queryModel)
        {
            var entities = await _layoutRepository.GetAllAsync(applicationId, queryModel);
            // Paging figures are copied from the repository result unchanged. Only Content is
            // mapped, through a deferred Select, so each enumeration of Content maps the entities
            // again.
            return new Pagination<LayoutResponseModel>
            {
                CurrentPage = entities.CurrentPage,
                PageSize = entities.PageSize,
                TotalPages = entities.TotalPages,
                TotalRecords = entities.TotalRecords,
                NumberOfRecords = entities.NumberOfRecords,
                Content = entities.Content.Select(x => x.AutoMap<LayoutEntity, LayoutResponseModel>())
            };
        }

        public virtual Task<LayoutResponseModel> FindAsync(Guid applicationId, Guid id)
        {
            return FindAsync(applicationId, id, false);
        }
        public virtual async Task<LayoutResponseModel> FindAsync(Guid applicationId, Guid id, bool ignoreCache)
        {
            return (await _layoutRepository.FindAsync(applicationId, id, ignoreCache)).AutoMap<LayoutEntity, LayoutResponseModel>();
        }

        public virtual async Task<LayoutResponseModel> FindByCodeAsync(Guid applicationId, string code)
        {
            return (await _layoutRepository.FindByCodeAsync(applicationId, code)).AutoMap<LayoutEntity, LayoutResponseModel>();
        }

        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id)
        {
            var layout = await _layoutRepository.FindByCodeAsync(applicationId, code);
            if (layout == null) return true;

            // A code that is found is still available when it belongs to the layout being edited.
            // If layout X holds "home", asking with id X gives true, asking with another id gives
            // false, and asking with no id or Guid.Empty gives false.
            if (id.HasValue && id != Guid.Empty) return layout.Id == id;
            return false;
        }

        public virtual async Task<LayoutResponseModel> SaveAsync(Guid applicationId, LayoutRequestModel entity, RequestUser actor)
        {
            return (await SaveAsync(applicationId, new LayoutRequestModel[] { entity }, actor)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<LayoutResponseModel>> SaveAsync(Guid applicationId, IEnumerable<LayoutRequestModel> entities, RequestUser actor)
        {
            foreach (var layout in entities)
            {
                // Missing Ids are filled in here so the repository gets an Id on every item. With
                // a code, the Id comes from a string of the entity name, the target application
                // and the code, e.g. "LayoutEntity-{applicationId}-home". Without a code, a random
                // Guid is used.
                if(layout.Id == Guid.Empty) 
                {
                    if (!string.IsNullOrEmpty(layout.Code))
                    {
                        layout.Id = GuidUtils.GenerateGuidFromString($"{nameof(LayoutEntity)}-{applicationId}-{layout.Code}");
                    }
                    else
                    {
                        layout.Id = Guid.NewGuid();
                    }

                }

                if (layout.ApplicationId == Guid.Empty)
                {
                    layout.ApplicationId = applicationId;
                }
            }

            // If any item names a different application, every item in the batch gets a new random
            // Id, not just that item. This replaces Ids supplied by the caller or derived above.
            if (entities.Any(x => x.ApplicationId != applicationId))
            {
                entities.ForEach(x => x.Id = Guid.NewGuid());
            }

            var data = await _layoutRepository.SaveAsync(applicationId, entities, actor.UserId);
            return data.Select(x => x.AutoMap<LayoutEntity, LayoutResponseModel>());
        }

        public virtual async Task<LayoutResponseModel> PatchUpdateAsync(Guid applicationId, LayoutPatchUpdateRequestModel entity, RequestUser actor)
        {
            return (await PatchUpdateAsync(applicationId, new LayoutPatchUpdateRequestModel[] { entity }, actor)).FirstOrDefault();
        }
        public virtual async Task<IEnumerable<LayoutResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<LayoutPatchUpdateRequestModel> entities, RequestUser actor)
        {
            // Only items that carry a code are checked. IsValidCode throws ArgumentException on
            // the first failure, before the repository is called, so this call patches no item of
            // the batch.
            foreach (var item in entities)
            {
                if (!string.IsNullOrEmpty(item.Code))
                {
                    await IsValidCode(applicationId, item);
                }
            }

            var data = await _layoutRepository.PatchUpdateAsync(applicationId, entities, actor.UserId);

            return data.Select(x => x.AutoMap<LayoutEntity, LayoutResponseModel>());
        }

        public virtual async Task<LayoutResponseModel> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            return (await DeleteAsync(applicationId, new Guid[] { id }, actor)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<LayoutResponseModel>> DeleteAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor)
        {
            var data = await _layoutRepository.DeleteAsync(applicationId, deleteIds, actor.UserId);
            return data.Select(x => x.AutoMap<LayoutEntity, LayoutResponseModel>());
        }

        #region Private method
        /// <summary>
        /// Runs three checks in order and throws an ArgumentException whose message is a key. The
        /// code must hold only word characters and hyphens, must not contain '/', and must not be
        /// held by another layout in the application. Passing layout.Id lets a layout keep its own
        /// code.
        /// </summary>
        public virtual async Task IsValidCode(Guid applicationId, LayoutPatchUpdateRequestModel layout)
        {
            if (!Regex.IsMatch(layout.Code, "^[\\w-]+$")) throw new ArgumentException("LayoutCodeContainSpecialCharacter");
            if (layout.Code.Contains('/')) throw new ArgumentException("LayoutCodeContainSlashCharacter");
            bool isAvailable = await IsCodeAvailable(applicationId, layout.Code, layout.Id);
            if (!isAvailable) throw new ArgumentException("LayoutCodeExist");
        }

        /// <summary>
        /// Returns the stored entity as it is, without mapping it to a response model.
        /// </summary>
        public async Task<LayoutEntity> FindToEntityAsync(Guid applicationId, Guid id)
        {
            return await _layoutRepository.FindAsync(applicationId, id);
        }
        #endregion
    }
}
