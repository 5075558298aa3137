/*
 * Adds a nullable boolean column to the facility mode configuration table on upgrade and drops it
 * again on downgrade.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class FacilityModeRegistrationComfirmation : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing rows simply hold NULL.
            AddColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationAutoDetected", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationAutoDetected");
        }
    }
}
