/*
 * Manages portal navigation entries for one application by forwarding reads and deletes to the
 * repository and preparing entries before saving. Before the repository stores entries, SaveAsync
 * gives each coded entry an Id derived from its code and fills in a missing application id. If any
 * entry in the batch still carries a different application id, such as an entry taken from another
 * application, every entry in the batch gets a new Id in the target application and its ParentId
 * links are rewritten. IsValidCode checks the code's format and uniqueness, and reports a failure
 * by throwing.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace GALREVAN.WidgetMng.Business
{
    public class PortalNavigationService : IPortalNavigationService
    {
        private readonly IPortalNavigationRepository _navigationRepository;

        public PortalNavigationService(IPortalNavigationRepository navigationRepository)
        {
            _navigationRepository = navigationRepository;
        }

        #region IPortalNavigationService

        public virtual async Task<IEnumerable<PortalNavigationEntity>> ListAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel)
        {
            return await _navigationRepository.ListAllAsync(applicationId, queryModel);
        }

        public virtual async Task<Pagination<PortalNavigationEntity>> GetAllAsync(Guid applicationId, PortalNavigationQueryModel queryModel)
        {
            return await _navigationRepository.GetAllAsync(applicationId, queryModel);
        }

        public virtual async Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid id)
        {
            return await _navigationRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<PortalNavigationEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _navigationRepository.FindByCodeAsync(applicationId, code);
        }

        /// <summary>
        /// Returns true when no entry in the application uses the code, or when the entry that does
        /// is the one being edited. For example, code "home" held by entry X is available for X but
        /// not for entry Y, a null Id or Guid.Empty.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? navigationId)
        {
            var navigation = await _navigationRepository.FindByCodeAsync(applicationId: applicationId, code: code);

            if (navigation == null) return true;

            return navigationId.HasValue
                   && navigationId != Guid.Empty
                   && navigation.Id == navigationId;
        }

        /// <summary>
        /// Wraps the entry in a one-item batch so it goes through the same preparation, then
        /// returns the first saved result.
        /// </summary>
        public virtual async Task<PortalNavigationEntity> SaveAsync(Guid applicationId, PortalNavigationEntity entity, RequestUser actor)
        {
            return (await SaveAsync(applicationId, new[] { entity }, actor)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<PortalNavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<PortalNavigationEntity> entities, RequestUser actor)
        {
            foreach (var entity in entities)
            {
                if (entity.Id == Guid.Empty && !string.IsNullOrEmpty(entity.Code))
                {
                    // The Id is derived from the type name, application id and code, so saving the
                    // same code in the same application always yields the same Id and repeated
                    // saves hit one record. An entry without a code gets a new Id on insert.
                    entity.Id = GuidUtils.GenerateGuidFromString($"{nameof(PortalNavigationEntity)}-{applicationId}-{entity.Code}");
                }

                if (entity.ApplicationId == Guid.Empty)
                {
                    entity.ApplicationId = applicationId;
                }

            }
            // Entries whose application id was empty were set to the target above, so only entries
            // with a different non-empty application id start the remapping.
            if(entities.Any(x=>x.ApplicationId!=applicationId))
            {
                await RecreateIdAndParentIdAsync(applicationId, entities);
            }

            // The actor's user id is passed on to the repository with the batch.
            return await _navigationRepository.SaveAsync(applicationId, entities, actor.UserId);
        }

        public virtual async Task<PortalNavigationEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            return await _navigationRepository.DeleteAsync(applicationId, id, actor.UserId);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Places the batch into the target application. An entry whose code already exists there
        /// takes the stored Id, so it updates that record. Otherwise a coded entry gets the derived
        /// Id, and an uncoded one gets a fresh Guid. Since every Id may change, ParentId values are
        /// then remapped.
        /// </summary>
        private async Task<IEnumerable<PortalNavigationEntity>> RecreateIdAndParentIdAsync(Guid applicationId, IEnumerable<PortalNavigationEntity> entities)
        {
            // Maps each old parent Id to the new Id of the entry that had it.
            var parentIdsDict = entities.Where(x => x.ParentId.HasValue).Select(x => x.ParentId).Distinct().ToDictionary(t => t, t => t);

            foreach (var entity in entities)
            {
                entity.ApplicationId = applicationId;
                var itemDb = await FindByCodeAsync(applicationId, entity.Code);
                var oldId = entity.Id;

                if (itemDb != null) 
                {
                    entity.Id = itemDb.Id;
                }
                else
                {
                    if (!string.IsNullOrEmpty(entity.Code))
                    {
                        entity.Id = GuidUtils.GenerateGuidFromString($"{nameof(PortalNavigationEntity)}-{applicationId}-{entity.Code}");
                    }
                    else
                    {
                        entity.Id = Guid.NewGuid();
                    }
                }

                // For example, if entry A had Id X, child B has ParentId X, and A now gets Id Y,
                // then X maps to Y and B's ParentId becomes Y below.
                if (parentIdsDict.ContainsKey(oldId))
                {
                    parentIdsDict[oldId] = entity.Id;
                }
            }

            // Children are rewritten only after all new Ids are known, so the order of parents and
            // children in the batch does not matter.
            foreach (var item in parentIdsDict)
            {
                var children = entities.Where(x => x.ParentId == item.Key);

                if (children != null && children.Any())
                {
                    children.ForEach(x => x.ParentId = item.Value);
                }
            }

            return entities;
        }

        
        /// <summary>
        /// 1. Check that the code is well formed
		/// 2. Check exist
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="navigation"></param>
        /// <exception cref="ArgumentException"></exception>
        protected virtual async Task IsValidCode(Guid applicationId, PortalNavigationEntity navigation)
        {
            // The whole code must consist of letters, digits, underscores or hyphens. A null code
            // makes Regex.IsMatch throw ArgumentNullException instead.
            if (!Regex.IsMatch(navigation.Code, @"^[\w-]+$"))// Checking allowed character characters only
            {
                throw new ArgumentException("NavigationCodeContainSpecialCharacter");
            }

            if (navigation.Code.Contains('/'))// Checking slash character
            {
                throw new ArgumentException("NavigationCodeContainSlashCharacter");
            }

            // The entry's own Id is passed so that saving an existing entry under its current code
            // does not count as a duplicate.
            if (!await IsCodeAvailable(applicationId, navigation.Code, navigation.Id))
            {
                throw new ArgumentException("NavigationCodeExist");
            }
        }


        #endregion
    }
}
