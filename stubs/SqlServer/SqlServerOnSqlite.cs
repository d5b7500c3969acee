// Stand-in for SQL Server, which can't run here: UseSqlServer opens the connection string on SQLite, and makes text and
// Guid columns compare without case, as SQL Server's default collation compares them.
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            return optionsBuilder.UseSqlite(connectionString)
                .ReplaceService<IModelCustomizer, CaseInsensitiveModelCustomizer>();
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
}
