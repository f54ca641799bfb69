/*
 * Holds each test's environment: one temporary SQLite database file and one service provider built
 * by RegisterWidgetMngComponents. It also holds a random application id and an acting user, which
 * the tests pass into service calls. The constructor creates the schema once; after that, Run and
 * ErrorOf serve each call, and Dispose removes the file.
 */
using GALREVAN.Framework.Business;
using GALREVAN.WidgetMng.Business;
using GALREVAN.WidgetMng.Db;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.WidgetMng.Business.Tests
{
    /// <summary>
    /// Joins the library as a web host does, on a SQLite file of its own; each call runs in its
    /// own scope, as a web request would.
    /// </summary>
    public sealed class WidgetMngHost : IDisposable
    {
        /// <summary>
        /// A unique file per host keeps tests from sharing a database.
        /// </summary>
        private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"widgetmng-{Guid.NewGuid():N}.db");
        private readonly ServiceProvider _provider;

        public Guid ApplicationId { get; } = Guid.NewGuid();
        public RequestUser Actor { get; } = new RequestUser { UserId = Guid.NewGuid() };

        public WidgetMngHost()
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["WidgetMngDbSettings:ConnectionString"] = $"Data Source={_databasePath}" })
                .Build();
            // The connection string reaches the library only through the in-memory configuration
            // key above.
            _provider = new ServiceCollection().RegisterWidgetMngComponents(configuration).BuildServiceProvider();
            // A constructor cannot await, so schema creation is blocked on here, through a scope
            // of its own like any other call.
            Run((WidgetMngDataContext db) => db.Database.EnsureCreatedAsync()).GetAwaiter().GetResult();
        }

        public async Task<T> Run<TService, T>(Func<TService, Task<T>> call)
        {
            // The scope is disposed only after the awaited call finishes, so scoped services such
            // as the data context live for exactly one call.
            using var scope = _provider.CreateScope();
            return await call(scope.ServiceProvider.GetRequiredService<TService>());
        }

        public async Task<string> ErrorOf<TService, T>(Func<TService, Task<T>> call)
        {
            // Assert.ThrowsAsync in xUnit demands exactly ArgumentException, not a derived type,
            // and fails the test if nothing is thrown; the message is returned for comparison.
            return (await Assert.ThrowsAsync<ArgumentException>(() => Run(call))).Message;
        }

        public void Dispose()
        {
            _provider.Dispose();
            // Pooled SQLite connections can keep the file open, so the pools are cleared after the
            // provider is disposed and before File.Delete runs.
            SqliteConnection.ClearAllPools();
            File.Delete(_databasePath);
        }
    }
}
