/*
 * Declares the module content service contract, which follows IModuleContentRepository closely but
 * takes a RequestUser actor instead of a Guid and adds IsCodeAvailable. Unlike the layout and page
 * services it passes ModuleContentEntity values through rather than response models, and its bulk
 * delete is named DeleteManyAsync where the repository overloads DeleteAsync.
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
    public interface IModuleContentService
    {
        Task<Pagination<ModuleContentEntity>> GetAllAsync(Guid applicationId, ModuleContentQueryModel queryModel);
        Task<IEnumerable<ModuleContentEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds);
        Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid id);
        Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid id, bool ignoreCache);
        Task<ModuleContentEntity> FindByCodeAsync(Guid applicationId, string code);
        /// <summary>
        /// moduleId is nullable, so a code can be checked without an existing module id.
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? moduleId);
        Task<ModuleContentEntity> SaveAsync(Guid applicationId, ModuleContentEntity moduleContent, RequestUser actor);

        Task<IEnumerable<ModuleContentEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleContentEntity> moduleContents, RequestUser actor);
        Task<ModuleContentEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<IEnumerable<ModuleContentEntity>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor);
    }
}
