using GALREVAN.RoyaltyFundsMng.Example;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.RoyaltyFundsMng.Tests
{
    /// <summary>
    /// The example's host, on a SQLite file and a copy of the web root of its own
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public static readonly Guid ApplicationId = Guid.NewGuid();
        /// <summary>
        /// Each host gets its own folder, so hosts never share a database file or web root.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "royaltyfunds-" + Guid.NewGuid());

        public TestHost()
        {
            var webRoot = Path.Combine(_folder, "wwwroot");
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "wwwroot"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(webRoot, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "wwwroot"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            App = RoyaltyFundsHost.Build(new[] { $"--RoyaltyFundsDBSettings:ConnectionString=Data Source={Path.Combine(_folder, "royaltyfunds.db")}" }, webRoot);
        }

        public WebApplication App { get; }

        public string WebRoot => Path.Combine(_folder, "wwwroot");

        /// <summary>
        /// A service from a scope of its own, as the host gives each request
        /// </summary>
        public T Get<T>() => App.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        public void Dispose()
        {
            // Dispose is synchronous, so the async shutdown is waited on here.
            App.DisposeAsync().AsTask().Wait();
            // Pooled SQLite connections keep the database file open, so the pools are cleared
            // after the app is disposed and before the folder is deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }
    }
}
