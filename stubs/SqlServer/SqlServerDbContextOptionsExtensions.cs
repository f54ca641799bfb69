// Stand-in for the Microsoft.EntityFrameworkCore.SqlServer package: SQL Server does not run on these
// machines, so UseSqlServer hands the connection string on to SQLite. A SQL Server deployment
// references the real package in place of this project.
using System.Data;
using Dapper;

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
            return optionsBuilder.UseSqlite(connectionString);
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
