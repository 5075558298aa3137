/*
 * Defines the schema change that adds two tables, one for uploaded dataset records and one for
 * dataset types, and the way to remove them again. Up builds both tables with their keys, foreign
 * keys and indexes. Down removes each of those objects, dropping constraints first so that no
 * table is dropped while a foreign key still refers to it.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoteDatasets : DbMigration
    {
        public override void Up()
        {
            // Each row links to the users table twice, once to a dataset type, and optionally to
            // another row of this same table through PreviousVersionId. A row with null there has
            // no predecessor, while row 7 may point at row 3. Every foreign key column also gets
            // its own index.
            CreateTable(
                "dbo.UploadedDatasets",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CreatedByUserId = c.String(nullable: false, maxLength: 128),
                        FileUrl = c.String(nullable: false, maxLength: 50),
                        HFRCode = c.String(nullable: false, maxLength: 50),
                        PreviousVersionId = c.Int(),
                        DatasetTypeId = c.Int(nullable: false),
                        Comment = c.String(maxLength: 2000),
                        Checksum = c.String(maxLength: 2000),
                        Hash = c.String(maxLength: 2000),
                        XmlMetaUrl = c.String(nullable: false, maxLength: 128),
                        CreatedOn = c.DateTime(nullable: false),
                        UpdatedByUserId = c.String(nullable: false, maxLength: 128),
                        UpdatedOn = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.CreatedByUserId)
                .ForeignKey("dbo.DatasetTypes", t => t.DatasetTypeId)
                .ForeignKey("dbo.UploadedDatasets", t => t.PreviousVersionId)
                .ForeignKey("dbo.AspNetUsers", t => t.UpdatedByUserId)
                .Index(t => t.DatasetTypeId)
                .Index(t => t.PreviousVersionId)
                .Index(t => t.CreatedByUserId)
                .Index(t => t.UpdatedByUserId);
            
            // The unique index on Name makes the database reject a second type with an existing
            // name.
            CreateTable(
                "dbo.DatasetTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128),
                        Description = c.String(maxLength: 3000),
                        FileUrlBase = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
        }
        
        public override void Down()
        {
            // All four foreign keys are dropped first, including the self-reference, so the later
            // index and table drops meet no remaining constraint.
            DropForeignKey("dbo.UploadedDatasets", "UpdatedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.UploadedDatasets", "PreviousVersionId", "dbo.UploadedDatasets");
            DropForeignKey("dbo.UploadedDatasets", "DatasetTypeId", "dbo.DatasetTypes");
            DropForeignKey("dbo.UploadedDatasets", "CreatedByUserId", "dbo.AspNetUsers");
            DropIndex("dbo.DatasetTypes", new[] { "Name" });
            DropIndex("dbo.UploadedDatasets", new[] { "UpdatedByUserId" });
            DropIndex("dbo.UploadedDatasets", new[] { "CreatedByUserId" });
            DropIndex("dbo.UploadedDatasets", new[] { "PreviousVersionId" });
            DropIndex("dbo.UploadedDatasets", new[] { "DatasetTypeId" });
            // With every constraint gone, neither table is still referenced, so these two drops do
            // not depend on each other's order.
            DropTable("dbo.DatasetTypes");
            DropTable("dbo.UploadedDatasets");
        }
    }
}
