/*
 * Makes the processing start and end timestamps on ReportSubmissions nullable; Down makes them
 * required again.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DateCanBeNul : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ReportSubmissions", "TimeStartedProcessing", c => c.DateTime());
            AlterColumn("dbo.ReportSubmissions", "TimeEndedProcessing", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Reverting fails if any row still holds NULL in these columns, so those rows must be
            // filled or removed first.
            AlterColumn("dbo.ReportSubmissions", "TimeEndedProcessing", c => c.DateTime(nullable: false));
            AlterColumn("dbo.ReportSubmissions", "TimeStartedProcessing", c => c.DateTime(nullable: false));
        }
    }
}
