/*
 * Builds a facility's local database from nothing with DbMigrator and reads back the migration
 * counts and a monthly period written through GenericTools. The work runs in the domain that
 * SqlServerFixture.Run makes, and its results come back as domain data, so each stored value is an
 * int or a string.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using DAC.Tests.StandIns;
using DataSeeding.Migrations;
using UIComponents.HelperClasses;
using Xunit;

namespace DAC.Tests.DataSeeding
{
    [Collection("SQL Server stand-in")]
    public class MigratorOnServerTests
    {
        // The service's migration step (RoutineTaskBasedReportGeneratorManager.MigrateDatabase) on a
        // facility's local database that does not exist yet: every migration and the Seed are applied,
        // and the period the reports need is then written through DACDbContext.
        private static void MigrateAndWritePeriod()
        {
            var domain = AppDomain.CurrentDomain;
            using (var db = GenericTools.GetLocalDatabase("100000-1"))
            {
                new DbMigrator(new Configuration(), db).Update();

                // A second migrator reads the state after Update, so no migration should be
                // pending and the whole chain should be applied.
                var migrator = new DbMigrator(new Configuration(), db);
                domain.SetData("pending", migrator.GetPendingMigrations().Count());
                domain.SetData("applied", migrator.GetDatabaseMigrations().Count());
                var monthly = GenericTools.GetPeriodType(db, "MONTHLY");
                var period = GenericTools.GetPeriod(db, new DateTime(2024, 1, 1), monthly);
                domain.SetData("period", period.Id + " " + period.EndDate.ToString("yyyy-MM-dd"));
                // Asking again for the same start date and type must find the period already
                // written and return the same Id, 1.
                domain.SetData("found", GenericTools.GetPeriod(db, new DateTime(2024, 1, 1), monthly).Id);
            }
        }

        [Fact]
        public void LocalDatabaseIsMadeFromNothingUpToTheLastMigrationAndSeeded()
        {
            var domain = SqlServerFixture.Run("Migrator", MigrateAndWritePeriod);
            try
            {
                Assert.Equal(0, domain.GetData("pending"));
                // 76 is the number of migrations in the chain, so adding a migration means
                // changing this count.
                Assert.Equal(76, domain.GetData("applied"));
                Assert.Equal("1 2024-01-31", domain.GetData("period"));
                Assert.Equal(1, domain.GetData("found"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
