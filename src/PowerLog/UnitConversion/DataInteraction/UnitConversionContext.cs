/*
 * Defines the Entity Framework context for the unit tables and how it connects to the SQLite file.
 * ContextFactory builds a SQLiteConnection from GetConnectionString and hands the context
 * ownership of that connection. OnModelCreating sets the relationships between systems, units,
 * linear conversions, plural units and their components. Deleting a parent row is configured not
 * to cascade to its dependents.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using UnitConversion.Models;

namespace UnitConversion.DataInteraction
{
    public class UnitConversionContext : DbContext
    {
        /// <summary>
        /// Uses the connection string named UnitConversionContext from configuration.
        /// ContextFactory does not use this constructor.
        /// </summary>
        public UnitConversionContext()
            : base("name=UnitConversionContext")
        {
        }

        public UnitConversionContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {

        }

        public static UnitConversionContext ContextFactory()
        {
            var connectionString = GetConnectionString();
            var conn = new SQLiteConnection { ConnectionString = connectionString };
            // Passing true makes the context own the connection, so disposing the context also
            // disposes the connection.
            return new UnitConversionContext(conn, true);
        }

        public static string GetConnectionString()
        {
            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code. In that case the directory of the assembly that contains this code
            // is used.
            var rootDir = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            // For an entry assembly in directory D, this gives "Data
            // Source=D\Files\UnitConversionDb.db;".
            return string.Format("Data Source={0};", Path.Combine(rootDir, "Files", "UnitConversionDb.db"));
        }

        public virtual DbSet<ConvertibleGroup> ConvertibleGroups { get; set; }
        public virtual DbSet<LinearConversion> LinearConversions { get; set; }
        public virtual DbSet<MeasurementSystem> MeasurementSystems { get; set; }
        public virtual DbSet<MeasurementUnit> MeasurementUnits { get; set; }
        public virtual DbSet<PluralUnit> PluralUnits { get; set; }
        public virtual DbSet<PluralUnitComponent> PluralUnitComponents { get; set; }

        /// <summary>
        /// Each relationship is one-to-many with a required parent and cascade delete turned off.
        /// Removing a parent therefore does not remove its dependent rows.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MeasurementSystem>()
                .HasMany(e => e.MeasurementUnits)
                .WithRequired(e => e.MeasurementSystem)
                .WillCascadeOnDelete(false);

            // Only this relationship names its foreign key property explicitly. The others rely on
            // Entity Framework's naming conventions.
            modelBuilder.Entity<LinearConversion>()
                .HasRequired(e => e.MeasurementUnit)
                .WithMany(t => t.LinearConversions)
                .HasForeignKey(t => t.MeasurementUnitId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<MeasurementUnit>()
                .HasMany(e => e.PluralUnits)
                .WithRequired(e => e.MeasurementUnit)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<MeasurementUnit>()
                .HasMany(e => e.PluralUnitComponents)
                .WithRequired(e => e.MeasurementUnit)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<PluralUnit>()
                .HasMany(e => e.PluralUnitComponents)
                .WithRequired(e => e.PluralUnit)
                .WillCascadeOnDelete(false);
        }
    }
}
