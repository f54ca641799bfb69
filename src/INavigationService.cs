/*
 * Declares the business-level contract for navigation items: the repository's read operations, a
 * code-availability check, and save and delete overloads that take a RequestUser instead of a raw
 * actor Guid, so the implementation can prepare ids before storage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;

namespace GALREVAN.WidgetMng.Business;

public interface INavigationService
{
    Task<IEnumerable<NavigationEntity>> ListAllAsync(Guid applicationId, NavigationQueryModel queryModel);
    Task<Pagination<NavigationEntity>> GetAllAsync(Guid applicationId, NavigationQueryModel queryModel);
    Task<NavigationEntity> FindAsync(Guid applicationId, Guid id);
    Task<NavigationEntity> FindByCodeAsync(Guid applicationId, string code);
    /// <summary>
    /// navigationId names the item being edited, so that item's own current code still counts as
    /// available.
    /// </summary>
    Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? navigationId);
    Task<NavigationEntity> SaveAsync(Guid applicationId, NavigationEntity entity, RequestUser actor);
    Task<IEnumerable<NavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<NavigationEntity> entities, RequestUser actor);
    Task<NavigationEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
}
