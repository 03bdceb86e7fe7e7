/*
 * EF Core context over game data entries and their versions, mapping each to an explicit table.
 */
using Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Common.Data
{
    public class GameDataContext : DbContext
    {
        public DbSet<GameData> GameDatas { get; set; }

        public DbSet<GameDataVersion> GameDataVersions { get; set; }

        public GameDataContext(DbContextOptions<GameDataContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The composite key of Key and Version lets the same Key exist once per version, and a
            // duplicate pair fails on insert.
            modelBuilder.Entity<GameData>().HasKey(x => new {x.Key, x.Version});
            modelBuilder.Entity<GameData>().ToTable("GameDatas");
            modelBuilder.Entity<GameDataVersion>().ToTable("GameDataVersions");

            base.OnModelCreating(modelBuilder);
        }
    }
}
