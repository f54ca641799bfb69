/*
 * Declares data access for module definitions, each call scoped by application id and taking the
 * actor as a Guid. Besides paging, code lookups and single or bulk save and delete, it offers
 * id-list and single lookups with an ignoreCache flag that the other overloads of the same name
 * leave out.
 */
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface IModuleDefinitionRepository
    {
        Task<Pagination<ModuleDefinitionEntity>> GetAllAsync(Guid applicationId, ModuleDefinitionQueryModel queryModel);
        Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds);
        /// <summary>
        /// Same id-list lookup as the overload above, with the cache choice made explicit by the
        /// caller.
        /// </summary>
        Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds, bool ignoreCache);
        Task<ModuleDefinitionEntity> FindAsync(Guid applicationId, Guid moduleId);
        Task<ModuleDefinitionEntity> FindAsync(Guid applicationId, Guid moduleId, bool ignoreCache);
        Task<ModuleDefinitionEntity> FindByCodeAsync(Guid applicationId, string code);
        Task<ModuleDefinitionEntity> FindByCodeIncludeIsDeletedAsync(Guid applicationId, string code);
        Task<ModuleDefinitionEntity> SaveAsync(Guid applicationId, ModuleDefinitionEntity moduleDefinition, Guid actorId);
        Task<IEnumerable<ModuleDefinitionEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleDefinitionEntity> moduleDefinitions, Guid actorId);
        Task<ModuleDefinitionEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
        Task<IEnumerable<ModuleDefinitionEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
    }
}
