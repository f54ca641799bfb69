/*
 * Declares the data-access contract for layouts, where every operation is scoped by an application
 * id and takes the acting user as a plain Guid. Reads return entities, paged lists or single
 * matches, while both save overloads and both patch overloads return a collection of entities even
 * when given one request model.
 */
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface ILayoutRepository
    {

        Task<Pagination<LayoutEntity>> GetAllAsync(Guid applicationId, LayoutQueryModel queryModel);
        Task<LayoutEntity> FindAsync(Guid applicationId, Guid layoutId);
        /// <summary>
        /// The ignoreCache flag is the only difference from the two-argument overload above.
        /// </summary>
        Task<LayoutEntity> FindAsync(Guid applicationId, Guid layoutId, bool ignoreCache);
        Task<LayoutEntity> FindByCodeAsync(Guid applicationId, string code);
        Task<LayoutEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code);
        Task<IEnumerable<LayoutEntity>> SaveAsync(Guid applicationId, LayoutRequestModel entity, Guid actorId);
        Task<IEnumerable<LayoutEntity>> SaveAsync(Guid applicationId, IEnumerable<LayoutRequestModel> entities, Guid actorId);
        Task<IEnumerable<LayoutEntity>> PatchUpdateAsync(Guid applicationId, LayoutPatchUpdateRequestModel entity, Guid actorId);
        Task<IEnumerable<LayoutEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<LayoutPatchUpdateRequestModel> entities, Guid actorId);
        Task<LayoutEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
        Task<IEnumerable<LayoutEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);

    }

}
