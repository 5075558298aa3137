/*
 * Reworks CQIDataSummarizedOutputs so that a row can link to a TaskResultsCQIDatas row, a
 * QuickCQIDatas row, or neither. Up makes the existing link nullable and non-unique and adds a
 * second nullable link. Down restores a required, unique link that deletes in cascade.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class QuickReportsCompatibility : DbMigration
    {
        public override void Up()
        {
            // The foreign key and the index on TaskResultsCQIDataId are dropped first, because the
            // column cannot be altered while they depend on it.
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.TaskResultsCQIDatas");
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "TaskResultsCQIDataId" });
            AddColumn("dbo.CQIDataSummarizedOutputs", "QuickCQIDataId", c => c.Int());
            AlterColumn("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", c => c.Int());
            // This index is recreated without unique, so several outputs may share one task
            // result.
            CreateIndex("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId");
            CreateIndex("dbo.CQIDataSummarizedOutputs", "QuickCQIDataId");
            AddForeignKey("dbo.CQIDataSummarizedOutputs", "QuickCQIDataId", "dbo.QuickCQIDatas", "Id");
            AddForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.TaskResultsCQIDatas", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.TaskResultsCQIDatas");
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "QuickCQIDataId", "dbo.QuickCQIDatas");
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "QuickCQIDataId" });
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "TaskResultsCQIDataId" });
            // Any row whose TaskResultsCQIDataId is null makes this step fail, and duplicate
            // values make the unique index below fail.
            AlterColumn("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", c => c.Int(nullable: false));
            DropColumn("dbo.CQIDataSummarizedOutputs", "QuickCQIDataId");
            CreateIndex("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", unique: true);
            AddForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.TaskResultsCQIDatas", "Id", cascadeDelete: true);
        }
    }
}
