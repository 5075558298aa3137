/*
 * Adds a nullable date-time column to the facility mode configuration table on upgrade; downgrade
 * drops it, discarding any stored values.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MostRecentVersionInstallationDate : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.FacilityModeConfigurations", "MostRecentDACUpdateDate", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.FacilityModeConfigurations", "MostRecentDACUpdateDate");
        }
    }
}
