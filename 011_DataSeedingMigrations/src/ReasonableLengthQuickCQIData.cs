/*
 * An Entity Framework 6 code-first migration that changes maximum string lengths on existing
 * columns without adding or dropping any. Up caps the QuickCQIDatas name columns at 250 and the
 * identifier and version columns at 50, and Down sets all of them back to 4000. The two
 * BuildConfigurations command columns are set to 4000 in both directions, so their length is the
 * same before and after.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReasonableLengthQuickCQIData : DbMigration
    {
        /// <summary>
        /// Each AlterColumn narrows a column in place, so rows already holding longer text than the
        /// new limit can make the migration fail when applied.
        /// </summary>
        public override void Up()
        {
            AlterColumn("dbo.BuildConfigurations", "PreBuildCommand", c => c.String(maxLength: 4000));
            AlterColumn("dbo.BuildConfigurations", "PostBuildCommand", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "Agency", c => c.String(maxLength: 250));
            AlterColumn("dbo.QuickCQIDatas", "Partner", c => c.String(maxLength: 250));
            AlterColumn("dbo.QuickCQIDatas", "Region", c => c.String(maxLength: 250));
            AlterColumn("dbo.QuickCQIDatas", "Council", c => c.String(maxLength: 250));
            AlterColumn("dbo.QuickCQIDatas", "Facility", c => c.String(maxLength: 250));
            // Uid and version columns get the tighter 50-character limit, against 250 for the
            // organisation and location names above.
            AlterColumn("dbo.QuickCQIDatas", "MOH_Uid", c => c.String(maxLength: 50));
            AlterColumn("dbo.QuickCQIDatas", "DATIM_Uid", c => c.String(maxLength: 50));
            AlterColumn("dbo.QuickCQIDatas", "AnalyticsVersion", c => c.String(maxLength: 50));
            AlterColumn("dbo.QuickCQIDatas", "DACVersion", c => c.String(maxLength: 50));
            AlterColumn("dbo.QuickCQIDatas", "TELBEZO2Version", c => c.String(maxLength: 50));
        }
        
        /// <summary>
        /// Undoes Up in reverse order, widening every column back to 4000, which keeps any stored
        /// values intact.
        /// </summary>
        public override void Down()
        {
            AlterColumn("dbo.QuickCQIDatas", "TELBEZO2Version", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "DACVersion", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "AnalyticsVersion", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "DATIM_Uid", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "MOH_Uid", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "Facility", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "Council", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "Region", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "Partner", c => c.String(maxLength: 4000));
            AlterColumn("dbo.QuickCQIDatas", "Agency", c => c.String(maxLength: 4000));
            AlterColumn("dbo.BuildConfigurations", "PostBuildCommand", c => c.String(maxLength: 4000));
            AlterColumn("dbo.BuildConfigurations", "PreBuildCommand", c => c.String(maxLength: 4000));
        }
    }
}
