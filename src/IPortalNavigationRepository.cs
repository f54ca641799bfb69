/*
 * Declares data access for portal navigation entities, with every call scoped by an application
 * id. Reads return a full list, a paged result, or a single entity found by id or code. Writes
 * take a batch of entities and the acting user's Guid, and deletes take either one id or an array
 * of ids.
 */
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface IPortalNavigationRepository
    {
        Task<IEnumerable<PortalNavigationEntity>> ListAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel);

        Task<Pagination<PortalNavigationEntity>> GetAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel);

        Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// This overload adds an ignoreCache flag so a caller can ask for a lookup that skips any
        /// cache.
        /// </summary>
        Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid id, bool ignoreCache);

        Task<PortalNavigationEntity> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Saving is batch-only at this layer, while the service declares a single-entity overload.
        /// </summary>
        Task<IEnumerable<PortalNavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<PortalNavigationEntity> entities, Guid actorId);

        Task<PortalNavigationEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);

        Task<IEnumerable<PortalNavigationEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
    }
}
