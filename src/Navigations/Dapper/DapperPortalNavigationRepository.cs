/*
 * Stores portal navigation entries with Dapper SQL on the Entity Framework context's own database
 * connection, overriding the inherited lookups by id and by code and the bulk save. SaveAsync
 * resolves each entity against stored rows, first by code and then by id, and that decides between
 * an INSERT and an UPDATE; the lookups it calls are the overrides in this class. Only the table
 * name goes into the SQL text, and every value is passed as a parameter.
 */
using Dapper;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.WidgetMng.Db;
using GALREVAN.WidgetMng.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace GALREVAN.WidgetMng.Business.Navigations.Dapper
{
    public class DapperPortalNavigationRepository : PortalNavigationRepository, IPortalNavigationRepository
    {
        private readonly WidgetMngDataContext _dbContext;
        /// <summary>
        /// Interpolated into every statement here, so changing it retargets all reads and writes of
        /// this class.
        /// </summary>
        private readonly string _tableName = "PortalNavigations";

        public DapperPortalNavigationRepository(WidgetMngDataContext dbContext, ICacheService cacheService)
            : base(dbContext, cacheService)
        {
            _dbContext = dbContext;
        }

        public override async Task<PortalNavigationEntity> FindAsync(Guid applicationId, Guid id)
        {
            var conn = _dbContext.Database.GetDbConnection();
            // Filtering by application id as well as id means a row stored under another
            // application is not returned even if its id matches.
            string strDapperQuery = $" SELECT * FROM {_tableName} WHERE ApplicationId=@applicationId AND Id=@id; ";

            conn.OpenConnectionIfNeeded();

            var dapperArgs = new Dictionary<string, object>
        {
            { "@applicationId", applicationId },
            { "@id", id }
        };

            var gridReader = await conn.QueryMultipleAsync(strDapperQuery, dapperArgs, commandType: CommandType.Text);
            // The single SELECT yields one result set; ReadFirstOrDefaultAsync returns null when
            // no row matches, which SaveAsync treats as not yet stored.
            return await gridReader.ReadFirstOrDefaultAsync<PortalNavigationEntity>();
        }
        public override async Task<PortalNavigationEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            var conn = _dbContext.Database.GetDbConnection();
            string strDapperQuery = $" SELECT * FROM {_tableName} WHERE ApplicationId=@applicationId AND Code=@code; ";

            conn.OpenConnectionIfNeeded();

            var dapperArgs = new Dictionary<string, object>
        {
            { "@applicationId", applicationId },
            { "@code", code }
        };

            var gridReader = await conn.QueryMultipleAsync(strDapperQuery, dapperArgs, commandType: CommandType.Text);
            // Returns null when no row has this code; if several match, the first one read is
            // returned.
            return await gridReader.ReadFirstOrDefaultAsync<PortalNavigationEntity>();
        }

        /// <summary>
        /// Saves each entity in turn with one statement per entity and returns only the entities
        /// whose statement affected exactly one row. A non-empty Code matching a stored row wins
        /// and its Id overwrites entity.Id; otherwise an empty Id gets a new Guid and forces an
        /// INSERT, and a non-empty Id is looked up to choose between UPDATE and INSERT.
        /// </summary>
        public override async Task<IEnumerable<PortalNavigationEntity>> SaveAsync(Guid applicationId, IEnumerable<PortalNavigationEntity> entities, Guid actorId)
        {
            var updatedPortalNavigations = new List<PortalNavigationEntity>();

            var connection = _dbContext.Database.GetDbConnection();
            connection.OpenConnectionIfNeeded();

            string strDapperQuery = string.Empty;

            var dapperArgs = new Dictionary<string, object>();

            // Example: Code "home" matching a stored row with Id X becomes an UPDATE of X; no code
            // and an empty Id gets a fresh Guid and is inserted; no code and an Id Y absent from
            // the table is inserted under Y.
            foreach (var entity in entities)
            {
                PortalNavigationEntity exist = null;
                if (!string.IsNullOrEmpty(entity.Code))
                {
                    exist = await FindByCodeAsync(applicationId, entity.Code);
                    if (exist != null) entity.Id = exist.Id;
                }
                if (exist == null)
                {
                    if (entity.Id == Guid.Empty) entity.Id = Guid.NewGuid();
                    else exist = await FindAsync(applicationId, entity.Id);
                }

                // Rebuilt for each entity so parameters from the previous one never carry over;
                // LabelsObjs is stored as a JSON string, or NULL when absent.
                dapperArgs = new Dictionary<string, object>
            {
                {"@applicationId", applicationId },
                {"@type", entity.Type },
                {"@code", entity.Code},
                {"@name", entity.Name},
                {"@title", entity.Title},
                {"@objectType", entity.ObjectType},
                {"@objectId", entity.ObjectId},
                {"@parentId", entity.ParentId},
                {"@linkType", entity.LinkType},
                {"@urlPath", entity.UrlPath},
                {"@iconClass", entity.IconClass},
                {"@iconColor", entity.IconColor},
                {"@order", entity.Order},
                {"@labelsObjsJson", (entity.LabelsObjs != null ? JsonConvert.SerializeObject(entity.LabelsObjs) : null) },
                {"@isPublish", entity.IsPublish },
                {"@publishStartDate", entity.PublishStartDate },
                {"@hasChild", entity.HasChild },
                {"@lastModifiedOnDate", DateTime.UtcNow },
                {"@lastModifiedByUserId", actorId }
            };
                // The creation fields and the id parameter are added only on this path, so the
                // UPDATE below never changes creation data.
                if (exist == null)
                {
                    dapperArgs.Add("@createdOnDate", DateTime.UtcNow);
                    dapperArgs.Add("@createdByUserId", actorId);
                    dapperArgs.Add("@id", entity.Id);

                    // The caller's own entity object is stamped and returned, and its tracking
                    // values are set apart from the timestamps sent to the database.
                    entity.ApplicationId = applicationId;
                    entity.CreateTracking(actorId);
                    entity.UpdateTracking(actorId);
                    exist = entity;
                    strDapperQuery = $" INSERT INTO {_tableName} (ApplicationId, Id, Type, Code, Name, Title, ObjectType, ObjectId, ParentId, LinkType, UrlPath, IconClass, IconColor, [Order], LabelsObjsJson, IsPublish, PublishStartDate, HasChild, LastModifiedOnDate, LastModifiedByUserId, CreatedOnDate, CreatedByUserId) VALUES(@applicationId, @id, @type, @code, @name, @title, @objectType, @objectId, @parentId, @linkType, @urlPath, @iconClass, @iconColor, @order, @labelsObjsJson, @isPublish, @publishStartDate, @hasChild, @lastModifiedOnDate, @lastModifiedByUserId, @createdOnDate, @createdByUserId)";
                }
                else
                {
                    // The stored row's id; after a code match it already equals entity.Id.
                    dapperArgs["@id"] = exist.Id;
                    strDapperQuery = $" UPDATE {_tableName} SET ";
                    strDapperQuery += "ApplicationId=@applicationId,";
                    strDapperQuery += "Type=@type,";
                    strDapperQuery += "Code=@code,";
                    strDapperQuery += "Name=@name,";
                    strDapperQuery += "Title=@title,";
                    strDapperQuery += "ObjectType=@objectType,";
                    strDapperQuery += "ObjectId=@objectId,";
                    strDapperQuery += "ParentId=@parentId,";
                    strDapperQuery += "LinkType=@linkType,";
                    strDapperQuery += "UrlPath=@urlPath,";
                    strDapperQuery += "IconClass=@iconClass,";
                    strDapperQuery += "IconColor=@iconColor,";
                    // Order is a reserved SQL word, hence the brackets.
                    strDapperQuery += "[Order]=@order,";
                    strDapperQuery += "LabelsObjsJson=@labelsObjsJson,";
                    strDapperQuery += "IsPublish=@isPublish,";
                    strDapperQuery += "PublishStartDate=@publishStartDate,";
                    strDapperQuery += "HasChild=@hasChild,";
                    strDapperQuery += "LastModifiedOnDate=@lastModifiedOnDate,";
                    strDapperQuery += "LastModifiedByUserId=@lastModifiedByUserId";
                    // The row is matched by Id alone, and ApplicationId is set from the method's
                    // argument along with the other columns.
                    strDapperQuery += " WHERE Id=@id ";

                    // The fetched object is brought in line with the columns written, except
                    // ApplicationId, which is not copied back, and it is this object that gets
                    // returned.
                    exist.Type = entity.Type;
                    exist.Code = entity.Code;
                    exist.Name = entity.Name;
                    exist.Title = entity.Title;
                    exist.ObjectType = entity.ObjectType;
                    exist.ObjectId = entity.ObjectId;
                    exist.ParentId = entity.ParentId;
                    exist.LinkType = entity.LinkType;
                    exist.UrlPath = entity.UrlPath;
                    exist.IconClass = entity.IconClass;
                    exist.IconColor = entity.IconColor;
                    exist.LabelsObjs = entity.LabelsObjs;
                    exist.IsPublish = entity.IsPublish;
                    exist.PublishStartDate = entity.PublishStartDate;
                    exist.Order = entity.Order;
                    exist.HasChild = entity.HasChild;
                    exist.UpdateTracking(actorId);
                }

                var affectedRows = await connection.ExecuteAsync(strDapperQuery, dapperArgs, commandType: CommandType.Text);
                // A zero count, such as an UPDATE whose row vanished after the lookup, drops the
                // entity from the result without raising an error.
                if (affectedRows == 1) updatedPortalNavigations.Add(exist);
            }

            return updatedPortalNavigations;
        }
    }
}
