/*
 * Provides the Entity Framework Core context for the analytics tables, exposing seven sets and
 * shaping four of them in OnModelCreating. Most of that mapping sets each column name to the
 * property's own spelling, so those columns keep exactly that mixed-case name even if a naming
 * convention is added. The remaining settings add keys, a named index, NOT NULL constraints and
 * PostgreSQL default expressions.
 */
namespace Common.SingularContext
{
    using Common.Data.Entities.SingularContext;
    using Microsoft.EntityFrameworkCore;

    public class AnalyticsContext : DbContext
    {
        public AnalyticsContext(DbContextOptions<AnalyticsContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// A protected constructor that takes untyped options, so a derived context can pass its
        /// own DbContextOptions up to this base.
        /// </summary>
        protected AnalyticsContext(DbContextOptions options) : base(options)
        {
        }

        public DbSet<GeneralAnalyticsEvent> GeneralAnalyticsEvents { get; set; }

        public DbSet<AdRevenueTransaction> AdRevenueTransactions { get; set; }

        public DbSet<SingularEvent> SingularEvents { get; set; }

        public DbSet<SingularNetworkReportLogs> SingularNetworkReportsLogs { get; set; }

        public DbSet<NetworkDataReport> NetworkDataReports { get; set; }

        public DbSet<GameEvent> GameEvents { get; set; }

        public DbSet<SingularJsonEvent> SingularJsonEvents { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<GeneralAnalyticsEvent>(entity =>
            {
                // EventUUID is the primary key, so the database rejects a second row with the same
                // UUID.
                entity.HasKey(e => e.EventUUID);

                // A composite index with an explicit name; queries filtering on UserID, or on
                // UserID and EventName, can use its leading columns.
                entity.HasIndex(e => new { e.UserID, e.EventName, e.ClientVersion }, "generalanalyticsevents_userid_idx");

                entity.Property(e => e.EventUUID)
                    .HasColumnName("EventUUID");

                // Required makes the column NOT NULL, so saving an event whose EventName is null
                // fails in the database.
                entity.Property(e => e.EventName)
                    .IsRequired();

                entity.Property(e => e.SessionID)
                    .HasColumnName("SessionID");

                entity.Property(e => e.UnityInstallationID).HasColumnName("UnityInstallationID");

                entity.Property(e => e.UnityPlayerID).HasColumnName("UnityPlayerID");

                entity.Property(e => e.UserID)
                    .IsRequired()
                    .HasColumnName("UserID");

                entity.Property(e => e.VerkoUserID).HasColumnName("VerkoUserID");
            });

            // Only column names are set here; NetworkDataReport gets its Id key from the [Key]
            // attribute.
            modelBuilder.Entity<NetworkDataReport>(entity =>
            {
                entity.Property(e => e.Adn_campaign_id)
                    .HasColumnName("Adn_campaign_id");

                entity.Property(e => e.Adn_campaign_name)
                    .HasColumnName("Adn_campaign_name");

                entity.Property(e => e.Adn_clicks)
                    .HasColumnName("Adn_clicks");

                entity.Property(e => e.Adn_cost)
                    .HasColumnName("Adn_cost");

                entity.Property(e => e.Adn_impressions)
                    .HasColumnName("Adn_impressions");

                entity.Property(e => e.Adn_installs)
                    .HasColumnName("Adn_installs");

                entity.Property(e => e.Adn_original_cost)
                    .HasColumnName("Adn_original_cost");

                entity.Property(e => e.Adn_sub_campaign_id)
                    .HasColumnName("Adn_sub_campaign_id");

                entity.Property(e => e.Adn_sub_campaign_name)
                    .HasColumnName("Adn_sub_campaign_name");

                entity.Property(e => e.Data_connector_timestamp_utc)
                    .HasColumnName("Data_connector_timestamp_utc");

                entity.Property(e => e.Report_Id)
                    .HasColumnName("Report_Id");
            });

            modelBuilder.Entity<SingularEvent>(entity =>
            {
                // Required, with a PostgreSQL default of empty text that fills the column when an
                // insert supplies no value for it.
                entity.Property(e => e.EventName)
                    .IsRequired()
                    .HasDefaultValueSql("''::text");

                // The PostgreSQL '-infinity' timestamp is the database default, so rows inserted
                // without a time sort before every real timestamp.
                entity.Property(e => e.EventTimestampUtc)
                    .HasDefaultValueSql("'-infinity'::timestamp with time zone");

                entity.Property(e => e.FB_ad_id)
                    .HasColumnName("FB_ad_id");

                entity.Property(e => e.FB_ad_name)
                    .HasColumnName("FB_ad_name");

                entity.Property(e => e.FB_adset_id)
                    .HasColumnName("FB_adset_id");

                entity.Property(e => e.FB_adset_name)
                    .HasColumnName("FB_adset_name");

                entity.Property(e => e.FB_campaign_id)
                    .HasColumnName("FB_campaign_id");

                entity.Property(e => e.FB_campaign_name)
                    .HasColumnName("FB_campaign_name");

                entity.Property(e => e.Tracker_campaign_id).HasColumnName("Tracker_campaign_id");

                entity.Property(e => e.Tracker_campaign_name)
                    .HasColumnName("Tracker_campaign_name");

                entity.Property(e => e.Tracker_creative_id)
                    .HasColumnName("Tracker_creative_id");

                entity.Property(e => e.Tracker_creative_name)
                    .HasColumnName("Tracker_creative_name");

                entity.Property(e => e.UnityUserID).HasColumnName("UnityUserID");
            });

            // Report_Id is NOT NULL, so every report log row must name its report.
            modelBuilder.Entity<SingularNetworkReportLogs>(entity =>
            {
                entity.Property(e => e.Report_Id)
                    .IsRequired()
                    .HasColumnName("Report_Id");
            });
        }
    }
}
