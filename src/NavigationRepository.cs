/*
 * Reads and writes navigation items through the Entity Framework Core context, filtering every
 * lookup and query by application id. Listing and paging share one private query builder that ANDs
 * together whichever filters the query model sets. Lookups run without change tracking, so
 * SaveAsync and DeleteAsync re-attach the rows they find with Update or Remove, and one
 * SaveChangesAsync then commits the whole batch. An incoming item is matched to a stored row by
 * code first and by id second; unmatched items are inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using GALREVAN.WidgetMng.Models.Navigation;

namespace GALREVAN.WidgetMng.Business;

public class NavigationRepository : INavigationRepository
{
    private readonly WidgetMngDataContext _dbContext;

    public NavigationRepository(WidgetMngDataContext dbContext)
    {
        _dbContext = dbContext;
    }

    public virtual async Task<IEnumerable<NavigationEntity>> ListAllAsync(Guid applicationId, NavigationQueryModel queryModel)
    {
        return await BuildQuery(applicationId, queryModel).ToListAsync();
    }

    /// <summary>
    /// Missing paging values are written back onto the caller's query model itself (page size 20,
    /// page 1), so the caller sees them after the call.
    /// </summary>
    public virtual async Task<Pagination<NavigationEntity>> GetAllAsync(Guid applicationId, NavigationQueryModel queryModel)
    {
        // Default value
        queryModel.PageSize ??= 20;
        queryModel.CurrentPage ??= 1;

        queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);

        var query = BuildQuery(applicationId, queryModel);

        var sort = string.Empty;
        // An empty sort or the default key orders newest-modified first in the query itself and
        // hands an empty sort string to the pager; any other formatted key is passed to the pager
        // unchanged.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
        {
            query = query.OrderByDescending(x => x.LastModifiedOnDate);
        }
        else
        {
            sort = queryModel.Sort;
        }

        return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
    }

    public virtual async Task<NavigationEntity> FindAsync(Guid applicationId, Guid id)
    {
        return await this._dbContext.NavigationEntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
    }

    public virtual async Task<NavigationEntity> FindByCodeAsync(Guid applicationId, string code)
    {
        return await this._dbContext.NavigationEntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
    }

    /// <summary>
    /// Results follow input order and hold the new item objects for inserts and the stored rows for
    /// updates.
    /// </summary>
    public virtual async Task<IEnumerable<NavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<NavigationEntity> entities, Guid actorId)
    {
        var updated = new List<NavigationEntity>();
        foreach (var e in entities)
        {
            NavigationEntity x = null;
            if (!string.IsNullOrEmpty(e.Code))
            {
                // A code match wins over any supplied id: the incoming item takes over the stored
                // row's id.
                x = await FindByCodeAsync(applicationId, e.Code);
                if (x != null)
                {
                    e.Id = x.Id;
                }
            }

            if (x == null)
            {
                // With no code match and no id this becomes a fresh row; an id not found in this
                // application also falls through to an insert under that same id.
                if (e.Id == Guid.Empty)
                {
                    e.Id = Guid.NewGuid();
                }
                else
                {
                    x = await FindAsync(applicationId, e.Id);
                }
            }

            if (x == null)
            {
                e.ApplicationId = applicationId;
                e.CreateTracking(actorId);
                e.UpdateTracking(actorId);
                await _dbContext.NavigationEntities.AddAsync(e);
                
                // to ref
                updated.Add(e);
            }
            else
            {
                // Only these content fields are copied, so the stored row keeps its own Id and
                // ApplicationId.
                x.Type = e.Type;
                x.Code = e.Code;
                x.Name = e.Name;
                x.Title = e.Title;
                x.ObjectType = e.ObjectType;
                x.ObjectId = e.ObjectId;
                x.ParentId = e.ParentId;
                x.LinkTypeObj = e.LinkTypeObj;
                x.UrlPath = e.UrlPath;
                x.IconClass = e.IconClass;
                x.IconColor = e.IconColor;
                x.Order = e.Order;
                x.LabelsObjs = e.LabelsObjs;
                x.IsPublish = e.IsPublish;
                x.PublishStartDate = e.PublishStartDate;
                x.HasChild = e.HasChild;

                x.UpdateTracking(actorId);
                // The row was read untracked, so Update attaches it and marks it modified; without
                // this call SaveChangesAsync would not write the copied values.
                _dbContext.NavigationEntities.Update(x);
                
                // to ref
                updated.Add(x);
            }
        }

        await _dbContext.SaveChangesAsync();

        return updated;
    }

    public virtual async Task<NavigationEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
    {
        // Returns null when the id does not exist in this application.
        return (await DeleteAsync(applicationId, new[] { id }, actorId)).FirstOrDefault();
    }

    public virtual async Task<IEnumerable<NavigationEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
    {
        var lstExist = new List<NavigationEntity>();

        // Ids missing from this application are skipped, so the result can be shorter than
        // deleteIds.
        foreach (var id in deleteIds)
        {
            var existed = await FindAsync(applicationId, id);

            if (existed != null)
            {
                // Remove attaches the untracked row and marks it deleted; the actual delete
                // happens at the shared SaveChangesAsync below.
                _dbContext.NavigationEntities.Remove(existed);

                lstExist.Add(existed);
            }
        }

        await _dbContext.SaveChangesAsync();

        return lstExist;
    }

    private IQueryable<NavigationEntity> BuildQuery(Guid applicationId, NavigationQueryModel queryModel)
    {
        var query = this._dbContext.NavigationEntities.Where(x => x.ApplicationId == applicationId);


        if (queryModel.Id != null)
        {
            query = query.Where(x => x.Id == queryModel.Id.Value);
        }

        // An empty ListId adds no filter instead of matching nothing.
        if (queryModel.ListId != null && queryModel.ListId.Any())
        {
            query = query.Where(x => queryModel.ListId.Contains(x.Id));
        }


        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            // Keywords are ORed together, each tested against Name, Code and Title; for example
            // ["Home", "Blog"] keeps rows where any of those fields contains "home" or "blog".
            // Only the search term is lowercased, while the columns are compared as stored.
            var predicateExpStarter = PredicateBuilder.New<NavigationEntity>();

            foreach (var keyword in queryModel.ListTextSearch)
            {
                predicateExpStarter = predicateExpStarter.Or(p => p.Name.Contains(keyword.ToLower()) || p.Code.Contains(keyword.ToLower()) || p.Title.Contains(keyword.ToLower()));
            }

            query = query.Where(predicateExpStarter);
        }

        // A single term tested against the same three fields and ANDed with all other filters,
        // including the keyword list.
        if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
        {
            var textSearch = queryModel.FullTextSearch.ToLower();
            query = query.Where(x => x.Name.Contains(textSearch) || x.Code.Contains(textSearch) || x.Title.Contains(textSearch));
        }

        if (!string.IsNullOrWhiteSpace(queryModel.Type))
        {
            query = query.Where(x => x.Type == queryModel.Type);
        }
        
        if (queryModel.ParentId != null)
        {
            query = query.Where(x => x.ParentId == queryModel.ParentId.Value);
        }

        return query;
    }
}
