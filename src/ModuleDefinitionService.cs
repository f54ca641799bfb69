using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;

using GALREVAN.WidgetMng.Models;
using GALREVAN.WidgetMng.Entities;

namespace GALREVAN.WidgetMng.Business
{
    /// <summary>
    /// The service of module definitions
    /// </summary>
    public class ModuleDefinitionService : IModuleDefinitionService
    {
        /// <summary>
        /// Per-application module definitions are kept and read through this repository. This
        /// service only adds id generation and code validation on top.
        /// </summary>
        private readonly IModuleDefinitionRepository _moduleDefinitionRepository;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="moduleDefinitionRepository"></param>
        public ModuleDefinitionService(IModuleDefinitionRepository moduleDefinitionRepository)
        {
            _moduleDefinitionRepository = moduleDefinitionRepository;
        }

        /// <summary>
        /// Get all with paging
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public virtual async Task<Pagination<ModuleDefinitionEntity>> GetAllAsync(Guid applicationId, ModuleDefinitionQueryModel queryModel)
        {
            return await _moduleDefinitionRepository.GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Get all by ids
        /// </summary>
        /// <param name="moduleIds"></param>
        /// <returns></returns>
        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds)
        {
            return await ListByIdsAsync(applicationId, moduleIds, false);
        }

        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds, bool ignoreCache)
        {
            // With ignoreCache true, the repository is asked to skip its cached copy.
            return await _moduleDefinitionRepository.ListByIdsAsync(applicationId, moduleIds, ignoreCache);
        }

        /// <summary>
        /// Find a module definition
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<ModuleDefinitionEntity> FindAsync(Guid applicationId, Guid id)
        {
            return await _moduleDefinitionRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<ModuleDefinitionEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _moduleDefinitionRepository.FindByCodeAsync(applicationId, code);
        }

        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? moduleId)
        {
            var entity = await _moduleDefinitionRepository.FindByCodeAsync(applicationId, code);
            if (entity == null)
            {
                return true;
            }

            // because is code available need to check id different with Null value
            // user to create new, find > different to continue existed code
            // user to update, find > same to allow duplication
            if (moduleId == null || moduleId == Guid.Empty)
            {
                // A code owned by an existing record is never available for a create (no id, or
                // Guid.Empty).
                return false;
            }

            // On an update, a taken code is available only when its owner is the module being
            // edited.
            return entity.Id == moduleId;
        }

        /// <summary>
        /// Save the module definition
        /// </summary>
        /// <param name="moduleDefinition"></param>
        /// <returns></returns>
        public virtual async Task<ModuleDefinitionEntity> SaveAsync(Guid applicationId, ModuleDefinitionEntity moduleDefinition, RequestUser actor)
        {
            // This wraps the batch overload, so single saves get the same id generation and
            // validation. The result is the first saved entity, or null if none.
            return (await SaveAsync(applicationId, new ModuleDefinitionEntity[] { moduleDefinition }, actor)).FirstOrDefault();
        }

        /// <summary>
        /// batch save the module definitions
        /// </summary>
        /// <param name="moduleDefinitions"></param>
        /// <returns></returns>
        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleDefinitionEntity> moduleDefinitions, RequestUser actor)
        {
            // This is computed once for the whole batch. If any item carries a different
            // ApplicationId, every item in the batch gets its id regenerated below, including
            // items already in this application. An empty ApplicationId is adopted, not a copy.
            var createInNewApp = moduleDefinitions.Any(x => x.ApplicationId != Guid.Empty && x.ApplicationId != applicationId);
            foreach (var moduleDefinition in moduleDefinitions)
            {
                if (moduleDefinition.ApplicationId == Guid.Empty)
                {
                    // Items with no application are adopted by the current one before ids are
                    // derived.
                    moduleDefinition.ApplicationId = applicationId;
                }

                /** Need to identify the created widget is existed or not
                 * by generate a unique id based on Code
                 */
                if (moduleDefinition.Id == Guid.Empty || createInNewApp)
                {
                    if (!string.IsNullOrEmpty(moduleDefinition.Code))
                    {
                        // The id is derived from application id, type name and code, so saving the
                        // same code in the same application always yields the same id. The same
                        // code in another application yields a different id.
                        moduleDefinition.Id = GuidUtils.GenerateGuidFromString($"{applicationId}-{nameof(ModuleDefinitionEntity)}-{moduleDefinition.Code}");
                    }
                    else
                    {
                        // in case of not having input code, generate a new Guid and it is allow duplication
                        moduleDefinition.Id = Guid.NewGuid();
                    }
                }

                // This runs after the id is set, so the duplicate check compares against the
                // derived id. It throws on the first bad item, before the repository save, so
                // nothing in the batch is stored.
                await IsValidCode(applicationId, moduleDefinition);
            }

            return await _moduleDefinitionRepository.SaveAsync(applicationId, moduleDefinitions, actor.UserId);
        }

        /// <summary>
        /// Delete a module definition
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<ModuleDefinitionEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            return await _moduleDefinitionRepository.DeleteAsync(applicationId, id, actor.UserId);
        }

        /// <summary>
        /// Deletes a range of moduleDefinition ids
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        public virtual async Task<IEnumerable<ModuleDefinitionEntity>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor)
        {
            return await _moduleDefinitionRepository.DeleteAsync(applicationId, deleteIds, actor.UserId);
        }

        /// <summary>
        /// This reports failure by throwing ArgumentException with a message key rather than
        /// returning a value. It may also change the module's Id and IsDeleted.
        /// </summary>
        protected virtual async Task IsValidCode(Guid applicationId, ModuleDefinitionEntity module)
        {
            // A module with no code was given a fresh id above, and duplicates are allowed.
            if (string.IsNullOrEmpty(module.Code))
            {
                return;
            }

            // => validate special character
            if (!Regex.IsMatch(module.Code, @"^[\w-]+$"))
            {
                // \w covers letters, digits and underscore, so a code like "my_mod-2" passes and
                // "my mod" fails.
                throw new ArgumentException("ModuleCodeContainSpecialCharacter");
            }

            // => validate slash
            if (module.Code.Contains('/'))
            {
                throw new ArgumentException("ModuleCodeContainSlashCharacter");
            }

            // Soft-deleted records are included so that a code once used can be taken over instead
            // of colliding.
            var entity = await _moduleDefinitionRepository.FindByCodeIncludeIsDeletedAsync(applicationId, module.Code);
            if (entity != null)
            {
                // found deleted record
                if (entity.IsDeleted)
                {
                    // The save reuses the deleted record's id and keeps it flagged deleted, so the
                    // repository writes over that row.
                    module.Id = entity.Id;
                    module.IsDeleted = true;
                }
                else
                {
                    // new record
                    if (module.Id == Guid.Empty)
                    {
                        // A record that is not deleted and already holds this code blocks a
                        // create.
                        throw new ArgumentException("ModuleCodeExist");
                    }

                    if (entity.Id != module.Id)
                    {
                        // An update may keep its own code but not take one held by another record.
                        throw new ArgumentException("ModuleCodeExist");
                    }
                }
            }
        }
    }
}
