/*
 * Maps the job, privacy log and attachment entities onto existing dbo tables for Entity Framework
 * 6. A static constructor switches off database initialization once, and OnModelCreating names
 * each table, caps the subject length and ties each job to an optional detail row that shares its
 * key.
 */
using System.Data.Entity;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// The ELSTER job tables. The database exists already: no initializer runs.
    /// </summary>
    public class ElsterContext : DbContext
    {
        static ElsterContext()
        {
            // This runs once, before the first context is built, so no instance can fall back to
            // the default initializer that creates a missing database.
            Database.SetInitializer<ElsterContext>(null);
        }

        public ElsterContext(string connectionString)
            : base(connectionString)
        {
        }

        public DbSet<Auftrag> Aufträge { get; set; }

        public DbSet<DsgvoProtokollElster> DsgvoProtokollElster { get; set; }

        /// <summary>Only materialised through SqlQuery.</summary>
        public DbSet<eNachrichtenAnhang> eNachrichtenAnhaenge { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Auftrag>().ToTable("ElsterAuftrag", "dbo");
            modelBuilder.Entity<Auftrag>().Property(a => a.Betreff).HasMaxLength(255);

            // 1:1 over a shared key: ElsterAuftragDetail.Id is ElsterAuftrag.Id.
            modelBuilder.Entity<Auftrag>()
                .HasOptional(a => a.AuftragDetail)
                .WithRequired()
                .WillCascadeOnDelete(true);
            modelBuilder.Entity<AuftragDetail>().ToTable("ElsterAuftragDetail", "dbo");

            modelBuilder.Entity<DsgvoProtokollElster>().ToTable("DsgvoProtokollElster", "dbo");
            modelBuilder.Entity<eNachrichtenAnhang>().ToTable("eNachrichtDateianhang", "dbo");
        }
    }
}
