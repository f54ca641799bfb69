/*
 * Declares the storage contract for navigation items, each call scoped by an application id:
 * filtered listing, paging, lookup by id or by code, batch save, and single or batch delete, with
 * the acting user passed as a raw Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;

namespace GALREVAN.WidgetMng.Business;

public interface INavigationRepository
{
    Task<IEnumerable<NavigationEntity>> ListAllAsync(Guid applicationId, NavigationQueryModel queryModel);
    Task<Pagination<NavigationEntity>> GetAllAsync(Guid applicationId, NavigationQueryModel queryModel);
    Task<NavigationEntity> FindAsync(Guid applicationId, Guid id);
    Task<NavigationEntity> FindByCodeAsync(Guid applicationId, string code);
    /// <summary>
    /// Handles inserts and updates in one call and returns the items as stored.
    /// </summary>
    Task<IEnumerable<NavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<NavigationEntity> entities, Guid actorId);
    Task<NavigationEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
    Task<IEnumerable<NavigationEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
}
