/*
 * Removes the LatestData column added by ReportSubmissionFilePath. Down re-adds it as a
 * non-nullable int, but the dropped values are not restored.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class SubmissionLatestData : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.ReportSubmissions", "LatestData");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ReportSubmissions", "LatestData", c => c.Int(nullable: false));
        }
    }
}
