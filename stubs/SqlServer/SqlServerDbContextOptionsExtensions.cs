// Stand-in for the Microsoft.EntityFrameworkCore.SqlServer package: SQL Server does not run on these
// machines, so UseSqlServer hands the connection string on to SQLite. As SQL Server's default
// collation does, text search ignores case: each connection EF Core opens gets an `instr` (what
// EF Core runs for string Contains) that compares without case. A SQL Server deployment
// references the real package in place of this project.
using System.Data;
using System.Data.Common;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            // EF Core keeps a Guid in SQLite as upper-case text; Dapper reads and writes it the same way.
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
            SqlMapper.AddTypeHandler(new GuidAsTextHandler());
            return optionsBuilder.UseSqlite(connectionString).AddInterceptors(new CaseInsensitiveInstr());
        }

        private class CaseInsensitiveInstr : DbConnectionInterceptor
        {
            public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
            {
                ((SqliteConnection)connection).CreateFunction("instr", (string text, string part) =>
                    text == null || part == null ? (int?)null : text.IndexOf(part, StringComparison.OrdinalIgnoreCase) + 1,
                    isDeterministic: true);
            }

            public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
            {
                ConnectionOpened(connection, eventData);
                return Task.CompletedTask;
            }
        }

        private class GuidAsTextHandler : SqlMapper.TypeHandler<Guid>
        {
            public override void SetValue(IDbDataParameter parameter, Guid value)
            {
                parameter.DbType = DbType.String;
                parameter.Value = value.ToString().ToUpperInvariant();
            }

            public override Guid Parse(object value)
            {
                return Guid.Parse((string)value);
            }
        }
    }
}
