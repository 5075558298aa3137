/*
 * Adds four nullable integer columns, a Num and Den pair for each of the 50 and 1000 suffixes, to
 * each of three tables: dbo.CQIDataSummarizedOutputs, dbo.QuickCQIDatas and
 * dbo.TaskResultsCQIDatas. Down removes all twelve in exactly the reverse of the order Up added
 * them.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class crude_resupression : DbMigration
    {
        public override void Up()
        {
            // c.Int() without nullable: false leaves the column nullable, so rows that existed
            // before the upgrade hold NULL here rather than a value such as 0.
            AddColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Num_50", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Den_50", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Num_1000", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Den_1000", c => c.Int());
            // The same four names and types are repeated for this table, so each of the three
            // tables ends up with identical Crude_Resupression columns.
            AddColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Num_50", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Den_50", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Num_1000", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Den_1000", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Num_50", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Den_50", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Num_1000", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Den_1000", c => c.Int());
        }
        
        public override void Down()
        {
            // Dropping a column discards its stored values, so rolling back and then running Up
            // again gives columns that are NULL on every row.
            DropColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Den_1000");
            DropColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Num_1000");
            DropColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Den_50");
            DropColumn("dbo.TaskResultsCQIDatas", "Crude_Resupression_Rate_Num_50");
            DropColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Den_1000");
            DropColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Num_1000");
            DropColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Den_50");
            DropColumn("dbo.QuickCQIDatas", "Crude_Resupression_Rate_Num_50");
            DropColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Den_1000");
            DropColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Num_1000");
            DropColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Den_50");
            DropColumn("dbo.CQIDataSummarizedOutputs", "Crude_Resupression_Rate_Num_50");
        }
    }
}
