/*
 * Declares data access for module contents, scoped by application id, working on
 * ModuleContentEntity directly instead of request models. Save and delete each come as a single
 * and a bulk overload, and the single save returns one entity rather than a collection.
 */
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business
{
    public interface IModuleContentRepository
    {
        Task<Pagination<ModuleContentEntity>> GetAllAsync(Guid applicationId, ModuleContentQueryModel queryModel);
        /// <summary>
        /// Fetches several module contents in one call from a set of ids, instead of one FindAsync
        /// per id.
        /// </summary>
        Task<IEnumerable<ModuleContentEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds);
        Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid moduleContentId);
        Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid moduleContentId, bool ignoreCache);
        Task<ModuleContentEntity> FindByCodeAsync(Guid applicationId, string code);
        Task<ModuleContentEntity> SaveAsync(Guid applicationId, ModuleContentEntity moduleContent, Guid actorId);
        Task<IEnumerable<ModuleContentEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleContentEntity> moduleContents, Guid actorId);
        Task<ModuleContentEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
        Task<IEnumerable<ModuleContentEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
    }
}
