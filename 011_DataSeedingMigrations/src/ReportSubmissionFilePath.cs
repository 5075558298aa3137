/*
 * Adds the FilePath and LatestData columns to dbo.ReportSubmissions, and Down drops them in
 * reverse order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReportSubmissionFilePath : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReportSubmissions", "FilePath", c => c.String());
            // This column is non-nullable, so rows already in the table need a value when it is
            // added.
            AddColumn("dbo.ReportSubmissions", "LatestData", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReportSubmissions", "LatestData");
            DropColumn("dbo.ReportSubmissions", "FilePath");
        }
    }
}
