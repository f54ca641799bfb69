/*
 * Validates and normalises module content before handing it to the repository, which does all
 * reading, storing and deleting. Reads and deletes pass straight through. Saving is the only path
 * with logic: SaveAsync fills in each item's application and id, then runs IsValidCode, which asks
 * IsCodeAvailable to look up the code through the repository. Only when every item passes is the
 * whole batch sent to the repository in one call. The single-item SaveAsync and the two-argument
 * FindAsync delegate to their batch and cache-flag forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models;

namespace GALREVAN.WidgetMng.Business
{
    public class ModuleContentService : IModuleContentService
    {
        private readonly IModuleContentRepository _moduleContentRepository;

        public ModuleContentService(IModuleContentRepository moduleContentRepository)
        {
            _moduleContentRepository = moduleContentRepository;
        }

        #region Get

        public virtual async Task<Pagination<ModuleContentEntity>> GetAllAsync(Guid applicationId, ModuleContentQueryModel queryModel)
        {
            return await _moduleContentRepository.GetAllAsync(applicationId, queryModel);
        }

        public virtual async Task<IEnumerable<ModuleContentEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> moduleIds)
        {
            return await _moduleContentRepository.ListByIdsAsync(applicationId, moduleIds);
        }

        public virtual Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid id)
        {
            return FindAsync(applicationId, id, false);
        }

        public virtual async Task<ModuleContentEntity> FindAsync(Guid applicationId, Guid id, bool ignoreCache)
        {
            return await _moduleContentRepository.FindAsync(applicationId, id, ignoreCache);
        }

        public virtual async Task<ModuleContentEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _moduleContentRepository.FindByCodeAsync(applicationId, code);
        }

        /// <summary>
        /// A code is free when no stored content in the application has it, or when the stored
        /// owner is the item being checked. Example: code "intro" is held by id A; checking with
        /// moduleId A returns true, while id B, null or Guid.Empty return false.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? moduleId)
        {
            ModuleContentEntity existingCode = await _moduleContentRepository.FindByCodeAsync(applicationId, code);

            if (existingCode == null)
            {
                return true;
            }

            return moduleId != null && !moduleId.Equals(Guid.Empty) && existingCode.Id == moduleId;
        }

        #endregion Get

        #region Save

        public virtual async Task<ModuleContentEntity> SaveAsync(Guid applicationId, ModuleContentEntity moduleContent, RequestUser actor)
        {
            // Wraps the item in a one-element batch so it goes through the same id and code rules;
            // returns the first entity the repository gives back, or null if it returns none.
            var res = await SaveAsync(applicationId, new[] { moduleContent }, actor);
            return res.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ModuleContentEntity>> SaveAsync(Guid applicationId, IEnumerable<ModuleContentEntity> moduleContents, RequestUser actor)
        {
            // If any item belongs to a different application, every item in the batch gets a new
            // id, so copying contents into an application creates new rows. An item with no
            // application is adopted below and is no copy.
            bool createInNewApp = moduleContents.Any(x => x.ApplicationId != Guid.Empty && x.ApplicationId != applicationId);
            foreach (ModuleContentEntity m in moduleContents)
            {
                if (m.ApplicationId == Guid.Empty)
                {
                    m.ApplicationId = applicationId;
                }

                // Items with a code get an id derived from the application, the type name and the
                // code, for example from the text "{applicationId}-ModuleContentEntity-intro";
                // items without a code get a random id.
                if (m.Id == Guid.Empty || createInNewApp)
                {
                    if (!string.IsNullOrEmpty(m.Code))
                    {
                        m.Id = GuidUtils.GenerateGuidFromString($"{applicationId}-{nameof(ModuleContentEntity)}-{m.Code}");
                    }
                    else
                    {
                        m.Id = Guid.NewGuid();
                    }
                }

                // Validation runs inside the loop after the id is set, so IsCodeAvailable compares
                // against the final id. A throw stops the batch before the repository is called,
                // but items already visited keep their changed ApplicationId and Id. Codes are
                // looked up only among stored rows, not among other items of the same batch.
                await IsValidCode(applicationId, m);
            }

            return await _moduleContentRepository.SaveAsync(applicationId, moduleContents, actor.UserId);
        }

        #endregion Save

        #region Delete

        public virtual async Task<ModuleContentEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            return await this._moduleContentRepository.DeleteAsync(applicationId, id, actor.UserId);
        }

        public virtual async Task<IEnumerable<ModuleContentEntity>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor)
        {
            return await this._moduleContentRepository.DeleteAsync(applicationId, deleteIds, actor.UserId);
        }

        /// <summary>
        /// Throws ArgumentException with a message key; a content with no code has nothing to check.
        /// </summary>
        protected virtual async Task IsValidCode(Guid applicationId, ModuleContentEntity module)
        {
            if (string.IsNullOrEmpty(module.Code))
            {
                return;
            }

            // Only letters, digits, underscore and hyphen pass.
            if (!Regex.IsMatch(module.Code, @"^[\w-]+$"))
            {
                throw new ArgumentException("ModuleCodeContainSpecialCharacter");
            }

            if (module.Code.Contains('/'))
            {
                throw new ArgumentException("ModuleCodeContainSlashCharacter");
            }

            // Runs after the format checks and passes the item's own id, so a code that already
            // belongs to this item is accepted.
            if (!await this.IsCodeAvailable(applicationId, module.Code, module.Id))
            {
                throw new ArgumentException("ModuleCodeExist");
            }
        }

        #endregion Delete
    }
}
