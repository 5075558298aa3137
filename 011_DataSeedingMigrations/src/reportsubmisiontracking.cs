/*
 * Adds three non-nullable DateTime columns, DateReceived, TimeStartedProcessing and
 * TimeEndedProcessing, to dbo.ReportSubmissions, and Down drops them in reverse order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class reportsubmisiontracking : DbMigration
    {
        public override void Up()
        {
            // None of the three columns allows null, so rows already in the table must get a value
            // for each one when it is added.
            AddColumn("dbo.ReportSubmissions", "DateReceived", c => c.DateTime(nullable: false));
            AddColumn("dbo.ReportSubmissions", "TimeStartedProcessing", c => c.DateTime(nullable: false));
            AddColumn("dbo.ReportSubmissions", "TimeEndedProcessing", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReportSubmissions", "TimeEndedProcessing");
            DropColumn("dbo.ReportSubmissions", "TimeStartedProcessing");
            DropColumn("dbo.ReportSubmissions", "DateReceived");
        }
    }
}
