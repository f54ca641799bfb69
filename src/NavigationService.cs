/*
 * Applies business rules around the navigation repository. Reads pass straight through. Saving
 * first assigns ids and stamps the application id. When items come from another application, it
 * also remaps their ids and parent links before passing the batch to the repository with the
 * actor's user id. Code checks report whether a code is free for a given item, and IsValidCode
 * raises ArgumentException with a message key when a rule fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LinqKit;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;

namespace GALREVAN.WidgetMng.Business;

public class NavigationService : INavigationService
{
    private readonly INavigationRepository _navigationRepository;

    public NavigationService(INavigationRepository navigationRepository)
    {
        _navigationRepository = navigationRepository;
    }

    public virtual async Task<IEnumerable<NavigationEntity>> ListAllAsync(Guid applicationId, NavigationQueryModel queryModel)
    {
        return await _navigationRepository.ListAllAsync(applicationId, queryModel);
    }

    public virtual async Task<Pagination<NavigationEntity>> GetAllAsync(Guid applicationId, NavigationQueryModel queryModel)
    {
        return await _navigationRepository.GetAllAsync(applicationId, queryModel);
    }

    public virtual async Task<NavigationEntity> FindAsync(Guid applicationId, Guid id)
    {
        return await _navigationRepository.FindAsync(applicationId, id);
    }
    
    public virtual async Task<NavigationEntity> FindByCodeAsync(Guid applicationId, string code)
    {
        return await _navigationRepository.FindByCodeAsync(applicationId, code);
    }
    
    /// <summary>
    /// Example: if code "home" belongs to item A, it is available when editing A but not when
    /// navigationId is B, null or Guid.Empty (a new item).
    /// </summary>
    public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? navigationId)
    {
        var x = await _navigationRepository.FindByCodeAsync(applicationId, code);

        if (x == null)
        {
            return true;
        }
        
        if (navigationId == null || navigationId == Guid.Empty)
        {
            return false;
        }
        
        return x.Id == navigationId;
    }

    public virtual async Task<NavigationEntity> SaveAsync(Guid applicationId, NavigationEntity entity, RequestUser actor)
    {
        return (await SaveAsync(applicationId, new[] { entity }, actor)).FirstOrDefault();
    }

    /// <summary>
    /// Items are changed in place and enumerated several times, so entities must be a materialized
    /// collection for the assigned ids to reach the repository.
    /// </summary>
    public virtual async Task<IEnumerable<NavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<NavigationEntity> entities, RequestUser actor)
    {
        // recalculate id
        foreach (var x in entities)
        {
            if (x.Id == Guid.Empty && !string.IsNullOrEmpty(x.Code))
            {
                // The id is derived from the application id and the code, so the same code in the
                // same application always gives the same Guid; an item without a code gets a new
                // one on insert.
                x.Id = $"{nameof(NavigationEntity)}-{applicationId}-{x.Code}".GenerateGuidFromString();
            }
            if (x.ApplicationId == Guid.Empty)
            {
                x.ApplicationId = applicationId;
            }
        }
        // Empty application ids were just stamped, so only items carrying another application's
        // id, such as copied ones, trigger the remap, which then rewrites every item in the batch.
        if (entities.Any(x => x.ApplicationId != applicationId))
        {
            await this.RecreateIdAndParentIdAsync(applicationId, entities);
        }
        
        return await _navigationRepository.SaveAsync(applicationId, entities, actor.UserId);
    }

    public virtual async Task<NavigationEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
    {
        return await _navigationRepository.DeleteAsync(applicationId, id, actor.UserId);
    }

    private async Task<IEnumerable<NavigationEntity>> RecreateIdAndParentIdAsync(Guid applicationId, IEnumerable<NavigationEntity> entities)
    {
        // Each distinct parent id first maps to itself, so parents that are not in the batch keep
        // their old id.
        var parentIdsDict = entities.Where(x => x.ParentId != null).Select(x => x.ParentId).Distinct().ToDictionary(t => t, t => t);
        
        foreach (var entity in entities)
        {
            entity.ApplicationId = applicationId;
            var existEntity = string.IsNullOrEmpty(entity.Code) ? null : await FindByCodeAsync(applicationId, entity.Code);
            // The old id is kept so a parent's remap can be recorded after entity.Id is replaced.
            var id = entity.Id;
            // An item whose code already exists in the target application reuses that row's id;
            // otherwise it gets the code-derived id, or a random one if it has no code.
            if (existEntity != null)
            {
                entity.Id = existEntity.Id;
            }
            else
            {
                if (!string.IsNullOrEmpty(entity.Code))
                {
                    entity.Id = $"{nameof(NavigationEntity)}-{applicationId}-{entity.Code}".GenerateGuidFromString();
                }
                else
                {
                    entity.Id = Guid.NewGuid();
                }
            }
            if (parentIdsDict.ContainsKey(id))
            {
                parentIdsDict[id] = entity.Id;
            }
        }
        
        // handle parentId
        foreach (var item in parentIdsDict)
        {
            // Example: parent P moves from id A to B, so the dictionary holds A → B and every
            // child with ParentId A is rewritten to B.
            var childEntities = entities.Where(x => x.ParentId == item.Key);
            childEntities?.ForEach(x => x.ParentId = item.Value);
        }

        return entities;
    }
    protected virtual async Task IsValidCode(Guid applicationId, NavigationEntity navigation)
    {
        // The code must be one or more word characters or hyphens; a null code makes Regex.IsMatch
        // throw ArgumentNullException.
        if (!Regex.IsMatch(navigation.Code, @"^[\w-]+$"))
        {
            throw new ArgumentException("NavigationCodeContainSpecialCharacter");
        }
        if (navigation.Code.Contains('/'))
        {
            throw new ArgumentException("NavigationCodeContainSlashCharacter");
        }
        // Passing the item's own id lets an edit keep its current code.
        if (!await IsCodeAvailable(applicationId, navigation.Code, navigation.Id))
        {
            throw new ArgumentException("NavigationCodeExist");
        }
    }
}
