/*
 * Up creates dbo.ReportSubmissions with an identity primary key, and Down drops it. Later
 * migrations here add and drop columns on this table, so it has to exist before they run.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReportSubmission : DbMigration
    {
        public override void Up()
        {
            // The database fills ID as an identity. The int and DateTime columns marked nullable:
            // false need a value on every insert, while the string columns accept null.
            CreateTable(
                "dbo.ReportSubmissions",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        ReportID = c.Int(nullable: false),
                        DomainName = c.String(),
                        NCESDataSourceID = c.String(),
                        State = c.String(),
                        Email = c.String(),
                        SubmissionComments = c.String(),
                        SubmissionDateTime = c.DateTime(nullable: false),
                        PortalUserID = c.String(),
                        SubmissionStatusID = c.Int(nullable: false),
                        DataValidationErrors = c.String(),
                        StagingErrors = c.String(),
                        ProcessingErrors = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
        }
        
        public override void Down()
        {
            // Drops the whole table along with all of its rows.
            DropTable("dbo.ReportSubmissions");
        }
    }
}
