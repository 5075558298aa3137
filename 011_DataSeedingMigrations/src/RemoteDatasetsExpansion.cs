/*
 * Adds an optional Connection text column of up to 1000 characters to dbo.UploadedDatasets, and
 * Down removes it again.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoteDatasetsExpansion : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UploadedDatasets", "Connection", c => c.String(maxLength: 1000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.UploadedDatasets", "Connection");
        }
    }
}
