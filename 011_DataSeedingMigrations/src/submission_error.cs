/*
 * Adds a nullable string column ErrorMessage to dbo.ReportSubmissions, separate from the three
 * error columns created with the table, and Down drops it.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class submission_error : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReportSubmissions", "ErrorMessage", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReportSubmissions", "ErrorMessage");
        }
    }
}
