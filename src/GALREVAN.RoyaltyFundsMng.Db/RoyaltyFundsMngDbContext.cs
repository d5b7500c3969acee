using GALREVAN.RoyaltyFundsMng.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.RoyaltyFundsMng.Db
{
    public class RoyaltyFundsMngDbContext : DbContext
    {
        public RoyaltyFundsMngDbContext(DbContextOptions<RoyaltyFundsMngDbContext> options) : base(options)
        {
        }

        public DbSet<RoyaltyFundEntity> RoyaltyFunds { get; set; }
        public DbSet<RoyaltyFundDetailEntity> RoyaltyFundDetail { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The author of a detail stands in its own columns, so that queries reach its fields
            modelBuilder.Entity<RoyaltyFundDetailEntity>().ComplexProperty(x => x.Author);
        }
    }
}
