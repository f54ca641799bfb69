/*
 * Declares the module definition service contract: it takes a RequestUser actor where the
 * repository takes a Guid, keeps ModuleDefinitionEntity as its result type, and adds
 * IsCodeAvailable. It exposes the ignoreCache choice only for ListByIdsAsync, not for FindAsync,
 * and names its bulk delete DeleteManyAsync.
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
    public interface IModuleDefinitionService
    {
        Task<Pagination<ModuleDefinitionEntity>> GetAllAsync(Guid applicationId, ModuleDefinitionQueryModel queryModel);
        Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds);
        Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds, bool ignoreCache);
        Task<ModuleDefinitionEntity> FindAsync(Guid applicationId, Guid id);
        Task<ModuleDefinitionEntity> FindByCodeAsync(Guid applicationId, string code);
        /// <summary>
        /// moduleId is nullable, so the check can run before a module definition has an id.
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? moduleId);
        Task<ModuleDefinitionEntity> SaveAsync(Guid applicationId, ModuleDefinitionEntity moduleDefinition, RequestUser actor);
        Task<IEnumerable<ModuleDefinitionEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleDefinitionEntity> moduleDefinitions, RequestUser actor);
        Task<ModuleDefinitionEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<IEnumerable<ModuleDefinitionEntity>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor);
    }
}
