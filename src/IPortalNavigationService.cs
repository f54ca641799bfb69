/*
 * Declares the business operations for portal navigation and mirrors the repository's reads.
 * Writes identify the actor by a RequestUser instead of a bare Guid. It adds a code availability
 * check and a single-entity save, and declares only a single-id delete.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface IPortalNavigationService
    {
        Task<IEnumerable<PortalNavigationEntity>> ListAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel);

        Task<Pagination<PortalNavigationEntity>> GetAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel);

        /// <summary>
        /// Unlike the repository, there is no ignoreCache overload here, so service callers cannot
        /// request one.
        /// </summary>
        Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid id);

        Task<PortalNavigationEntity> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// navigationId is nullable, so the code check can be made with or without an existing
        /// navigation's id.
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? navigationId);

        Task<PortalNavigationEntity> SaveAsync(Guid applicationId, PortalNavigationEntity entity, RequestUser actor);

        Task<IEnumerable<PortalNavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<PortalNavigationEntity> entities, RequestUser actor);

        Task<PortalNavigationEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
    }
}
