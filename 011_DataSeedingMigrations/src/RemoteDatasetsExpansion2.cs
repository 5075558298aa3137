/*
 * Adds a required OriginalFilename column and makes the existing Connection column required, both
 * at 1000 characters; Down reverses these in the opposite order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoteDatasetsExpansion2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UploadedDatasets", "OriginalFilename", c => c.String(nullable: false, maxLength: 1000));
            // Connection comes from the earlier migration, so only its nullability changes here
            // and its 1000-character limit stays.
            AlterColumn("dbo.UploadedDatasets", "Connection", c => c.String(nullable: false, maxLength: 1000));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.UploadedDatasets", "Connection", c => c.String(maxLength: 1000));
            DropColumn("dbo.UploadedDatasets", "OriginalFilename");
        }
    }
}
