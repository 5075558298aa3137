/*
 * Replaces the single EAC_Initiation_Rate_Denom column with two columns, suffixed 50 and 1000, on
 * the three CQI tables CQIDataSummarizedOutputs, QuickCQIDatas and TaskResultsCQIDatas. Up adds
 * the new columns before dropping the old one, and Down undoes these steps in reverse order.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EACInitiationrateDenominator50and1000Added : DbMigration
    {
        public override void Up()
        {
            // The new int columns are non-nullable, so rows already in the table get the int
            // default 0.
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom_50", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom_1000", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom_50", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom_1000", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom_50", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom_1000", c => c.Int(nullable: false));
            // The old denominator values are dropped without being copied into the new columns.
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom");
        }
        
        public override void Down()
        {
            // The re-added column starts at 0 on every row, and the drops below discard the values
            // held in the 50 and 1000 columns.
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom", c => c.Int(nullable: false));
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom_1000");
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom_50");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom_1000");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom_50");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom_1000");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom_50");
        }
    }
}
