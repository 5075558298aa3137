using System;
using System.Data.Entity.Migrations;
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
        // and the periods the reports need are then written through DACDbContext.
        [Fact]
        public void LocalDatabaseIsMadeFromNothingUpToTheLastMigrationAndSeeded()
        {
            using (var db = GenericTools.GetLocalDatabase("100000-1"))
            {
                new DbMigrator(new Configuration(), db).Update();

                var migrator = new DbMigrator(new Configuration(), db);
                Assert.Empty(migrator.GetPendingMigrations());
                Assert.Equal(76, new System.Collections.Generic.List<string>(migrator.GetDatabaseMigrations()).Count);

                var monthly = GenericTools.GetPeriodType(db, "MONTHLY");
                var period = GenericTools.GetPeriod(db, new DateTime(2024, 1, 1), monthly);
                Assert.True(period.Id > 0);
                Assert.Equal(period.Id, GenericTools.GetPeriod(db, new DateTime(2024, 1, 1), monthly).Id);
                Assert.Equal(new DateTime(2024, 1, 31), period.EndDate.Date);
            }
        }
    }
}
