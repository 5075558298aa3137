/*
 * Adds a nullable string column of up to 50 characters to the uploaded files table; downgrade
 * drops it along with its data.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UploadedFileExt : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UploadedFiles", "HFRCode", c => c.String(maxLength: 50));
        }
        
        public override void Down()
        {
            DropColumn("dbo.UploadedFiles", "HFRCode");
        }
    }
}
