/*
 * Extends the facility mode configuration table with two version strings and three dates, and
 * gives each of five query-related tables a Guid and a Checksum string column. Up adds all fifteen
 * columns and Down drops the same fifteen in reverse order, so running Down after Up restores the
 * earlier schema, though any data stored in these columns is lost.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class FacilityModeRegistrationConfirmationExt : DbMigration
    {
        public override void Up()
        {
            // Every column added here is nullable, so existing rows get NULL and no default value
            // is needed; the version strings are capped at 50 characters.
            AddColumn("dbo.FacilityModeConfigurations", "TELBEZO2Version", c => c.String(maxLength: 50));
            AddColumn("dbo.FacilityModeConfigurations", "DACVersion", c => c.String(maxLength: 50));
            AddColumn("dbo.FacilityModeConfigurations", "DACInstallationDate", c => c.DateTime());
            AddColumn("dbo.FacilityModeConfigurations", "FirstReportSubmissionDate", c => c.DateTime());
            AddColumn("dbo.FacilityModeConfigurations", "RegistrationDate", c => c.DateTime());
            // Each of the five tables gets the same pair: Guid of up to 250 characters and
            // Checksum of up to 256.
            AddColumn("dbo.Queries", "Guid", c => c.String(maxLength: 250));
            AddColumn("dbo.Queries", "Checksum", c => c.String(maxLength: 256));
            AddColumn("dbo.QueryCategories", "Guid", c => c.String(maxLength: 250));
            AddColumn("dbo.QueryCategories", "Checksum", c => c.String(maxLength: 256));
            AddColumn("dbo.QueryCategoryGroups", "Guid", c => c.String(maxLength: 250));
            AddColumn("dbo.QueryCategoryGroups", "Checksum", c => c.String(maxLength: 256));
            AddColumn("dbo.TargetPlatforms", "Guid", c => c.String(maxLength: 250));
            AddColumn("dbo.TargetPlatforms", "Checksum", c => c.String(maxLength: 256));
            AddColumn("dbo.QueryGroups", "Guid", c => c.String(maxLength: 250));
            AddColumn("dbo.QueryGroups", "Checksum", c => c.String(maxLength: 256));
        }
        
        public override void Down()
        {
            // Drops in the reverse of Up's order, last-added column first.
            DropColumn("dbo.QueryGroups", "Checksum");
            DropColumn("dbo.QueryGroups", "Guid");
            DropColumn("dbo.TargetPlatforms", "Checksum");
            DropColumn("dbo.TargetPlatforms", "Guid");
            DropColumn("dbo.QueryCategoryGroups", "Checksum");
            DropColumn("dbo.QueryCategoryGroups", "Guid");
            DropColumn("dbo.QueryCategories", "Checksum");
            DropColumn("dbo.QueryCategories", "Guid");
            DropColumn("dbo.Queries", "Checksum");
            DropColumn("dbo.Queries", "Guid");
            // The facility mode columns go last here, mirroring their being added first.
            DropColumn("dbo.FacilityModeConfigurations", "RegistrationDate");
            DropColumn("dbo.FacilityModeConfigurations", "FirstReportSubmissionDate");
            DropColumn("dbo.FacilityModeConfigurations", "DACInstallationDate");
            DropColumn("dbo.FacilityModeConfigurations", "DACVersion");
            DropColumn("dbo.FacilityModeConfigurations", "TELBEZO2Version");
        }
    }
}
