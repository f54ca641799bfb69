using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class DbExtensions
    {
        /// <summary>
        /// One page of the query. An empty orderBy keeps the query's order; else "Field", "+Field"
        /// or "-Field" (descending), comma separated.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedOrderAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string orderBy)
        {
            var first = true;
            foreach (var field in (orderBy ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var descending = field.StartsWith('-');
                var propertyName = field.TrimStart('+', '-');
                var property = typeof(T).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"Unknown sort field {propertyName}");
                var parameter = Expression.Parameter(typeof(T), "x");
                var keySelector = Expression.Lambda(Expression.Property(parameter, property), parameter);
                var method = (first ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty);
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(keySelector)));
                first = false;
            }

            var totalRecords = await query.CountAsync();
            var content = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T>
            {
                CurrentPage = currentPage,
                PageSize = pageSize,
                TotalRecords = totalRecords,
                TotalPages = (totalRecords + pageSize - 1) / pageSize,
                NumberOfRecords = content.Count,
                Content = content
            };
        }

        public static void OpenConnectionIfNeeded(this DbConnection connection)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }
    }
}
