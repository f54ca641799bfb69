/*
 * Declares the layout service contract that sits above the repository: methods take a RequestUser
 * instead of a bare actor Guid and return response models, except FindToEntityAsync, which returns
 * the entity itself. Single-item save, patch and delete return one response model, whereas the
 * repository's single-item save and patch return collections.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface ILayoutService
    {
        Task<Pagination<LayoutResponseModel>> GetAllAsync(Guid applicationId, LayoutQueryModel queryModel);
        Task<LayoutResponseModel> FindAsync(Guid applicationId, Guid id);
        Task<LayoutResponseModel> FindAsync(Guid applicationId, Guid id, bool ignoreCache);
        Task<LayoutEntity> FindToEntityAsync(Guid applicationId, Guid id);
        Task<LayoutResponseModel> FindByCodeAsync(Guid applicationId, string code);
        /// <summary>
        /// The id is nullable, so the check can run without an existing layout id.
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id);
        Task<LayoutResponseModel> SaveAsync(Guid applicationId, LayoutRequestModel entity, RequestUser actor);
        Task<IEnumerable<LayoutResponseModel>> SaveAsync(Guid applicationId, IEnumerable<LayoutRequestModel> entities, RequestUser actor);
        Task<LayoutResponseModel> PatchUpdateAsync(Guid applicationId, LayoutPatchUpdateRequestModel entity, RequestUser actor);
        Task<IEnumerable<LayoutResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<LayoutPatchUpdateRequestModel> entities, RequestUser actor);
        Task<LayoutResponseModel> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<IEnumerable<LayoutResponseModel>> DeleteAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor);
        /// <summary>
        /// Returns a bare Task, so its outcome reaches the caller only through the task completing
        /// or faulting.
        /// </summary>
        Task IsValidCode(Guid applicationId, LayoutPatchUpdateRequestModel layout);
    }
}
