// Stand-in for SQL Server, which can't run here: UseSqlServer opens the connection string on SQLite, and makes text and
// Guid columns compare, and text searches match, without case, as under SQL Server's default collation.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        /// <summary>
        /// EF Core's UseSqlServer also takes an optional SQL Server options action; this one takes
        /// only the connection string.
        /// </summary>
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            return optionsBuilder.UseSqlite(connectionString)
                .ReplaceService<IModelCustomizer, CaseInsensitiveModelCustomizer>()
                .AddInterceptors(new CaseInsensitiveSearchInterceptor());
        }
    }

    internal class CaseInsensitiveModelCustomizer : RelationalModelCustomizer
    {
        public CaseInsensitiveModelCustomizer(ModelCustomizerDependencies dependencies) : base(dependencies)
        {
        }

        public override void Customize(ModelBuilder modelBuilder, DbContext context)
        {
            base.Customize(modelBuilder, context);
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(x => x.GetProperties()))
            {
                var type = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
                if (type == typeof(string) || type == typeof(Guid))
                {
                    property.SetCollation("NOCASE");
                }
            }
        }
    }

    /// <summary>
    /// SQLite's instr, which string.Contains becomes, ignores collations: each connection gets one that ignores case
    /// </summary>
    internal class CaseInsensitiveSearchInterceptor : DbConnectionInterceptor
    {
        public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
        {
            ((SqliteConnection)connection).CreateFunction("instr", (string text, string part) =>
                text == null || part == null ? (int?)null : text.IndexOf(part, StringComparison.OrdinalIgnoreCase) + 1, isDeterministic: true);
        }

        public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        {
            ConnectionOpened(connection, eventData);
            return Task.CompletedTask;
        }
    }
}
