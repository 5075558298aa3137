/*
 * Renames EAC_Initiation_Rate_Num to EAC_Initiation_Rate_Num_50 in three CQI tables, keeping its
 * data, and adds an empty EAC_Initiation_Rate_Num_1000 column beside it. The rename is done as
 * add, copy, drop, so Up and Down must keep that order: the UPDATE statements need both columns
 * present, and dropping first would lose the values.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EACNum_50_Renamed_And_EACNum1000_Added : DbMigration
    {
        /// <summary>
        /// All new columns are nullable ints, so existing rows get NULL until the UPDATE statements
        /// below fill the _50 column.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num_50", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num_1000", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num_50", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num_1000", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num_50", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num_1000", c => c.Int());
            // Copies each row's old value into _50; rows where the old value is NULL stay NULL,
            // and _1000 is never filled for existing rows.
            Sql("UPDATE dbo.CQIDataSummarizedOutputs SET EAC_Initiation_Rate_Num_50 = EAC_Initiation_Rate_Num");
            Sql("UPDATE dbo.QuickCQIDatas SET EAC_Initiation_Rate_Num_50 = EAC_Initiation_Rate_Num");
            Sql("UPDATE dbo.TaskResultsCQIDatas SET EAC_Initiation_Rate_Num_50 = EAC_Initiation_Rate_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num");
        }
        
        public override void Down()
        {
            AddColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num", c => c.Int());
            // The old column is restored from _50 only, so any values stored in _1000 are
            // discarded when that column is dropped below.
            Sql("UPDATE dbo.TaskResultsCQIDatas SET EAC_Initiation_Rate_Num = EAC_Initiation_Rate_Num_50");
            Sql("UPDATE dbo.QuickCQIDatas SET EAC_Initiation_Rate_Num = EAC_Initiation_Rate_Num_50");
            Sql("UPDATE dbo.CQIDataSummarizedOutputs SET EAC_Initiation_Rate_Num = EAC_Initiation_Rate_Num_50");
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num_1000");
            DropColumn("dbo.TaskResultsCQIDatas", "EAC_Initiation_Rate_Num_50");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num_1000");
            DropColumn("dbo.QuickCQIDatas", "EAC_Initiation_Rate_Num_50");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num_1000");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EAC_Initiation_Rate_Num_50");
        }
    }
}
