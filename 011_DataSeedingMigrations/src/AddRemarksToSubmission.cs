/*
 * Adds an optional Remarks text column to ReportSubmissions; Down drops it, losing any stored
 * remarks.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRemarksToSubmission : DbMigration
    {
        public override void Up()
        {
            // String() leaves the column nullable, so existing rows get NULL.
            AddColumn("dbo.ReportSubmissions", "Remarks", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReportSubmissions", "Remarks");
        }
    }
}
