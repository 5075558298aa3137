/*
 * An Entity Framework migration that creates the UploadedFiles table, linked to FileTypes by a
 * foreign key, and adds three optional string columns to ScheduledTasks. Down undoes each of these
 * changes in reverse order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UploadingFiles : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key. FileTypeId is nullable, so a file row may have no
            // type. ServerPath and Description are required, with caps of 250 and 3000 characters,
            // and ContentHash is a required 64-bit value.
            CreateTable(
                "dbo.UploadedFiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ServerPath = c.String(nullable: false, maxLength: 250),
                        FileTypeId = c.Int(),
                        UploadedBy = c.String(maxLength: 250),
                        UploadedDate = c.DateTime(nullable: false),
                        ProcessedDate = c.DateTime(),
                        Size = c.Int(),
                        Description = c.String(nullable: false, maxLength: 3000),
                        ContentHash = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.FileTypes", t => t.FileTypeId)
                .Index(t => t.FileTypeId);
            
            // These columns are nullable, so existing ScheduledTasks rows need no default value.
            AddColumn("dbo.ScheduledTasks", "TargetHFRCode", c => c.String(maxLength: 50));
            AddColumn("dbo.ScheduledTasks", "OriginalConnectionId", c => c.String(maxLength: 250));
            AddColumn("dbo.ScheduledTasks", "TargetConnectionId", c => c.String(maxLength: 250));
        }
        
        public override void Down()
        {
            // The foreign key and its index are removed before DropTable, reversing the order in
            // which Up built them.
            DropForeignKey("dbo.UploadedFiles", "FileTypeId", "dbo.FileTypes");
            DropIndex("dbo.UploadedFiles", new[] { "FileTypeId" });
            DropColumn("dbo.ScheduledTasks", "TargetConnectionId");
            DropColumn("dbo.ScheduledTasks", "OriginalConnectionId");
            DropColumn("dbo.ScheduledTasks", "TargetHFRCode");
            DropTable("dbo.UploadedFiles");
        }
    }
}
