/*
 * Adds EAC initiation rate numerator and denominator int columns to the three CQI tables; Down
 * drops them in reverse order. The EAC Initiation rate Denominator 50 and 1000 migration later
 * replaces the Denom column added here with two columns.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Pendings : DbMigration
    {
        public override void Up()
        {
            // The columns are non-nullable ints, so existing rows receive 0 for both numerator and
            // denominator.
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Dropping deletes any stored values; running Up again does not bring them back.
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Denom");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num");
        }
    }
}
