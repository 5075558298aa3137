/*
 * Entity Framework code-first migration that adds a three-level ownership chain: each
 * UpdatableComponents row owns ComponentUpdates rows, and each of those owns FileUpdates rows,
 * linked by foreign keys with cascading delete. Up creates the tables with their keys and indexes,
 * and Down removes constraints, then indexes, then tables.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdatableComponents : DbMigration
    {
        public override void Up()
        {
            // Deleting a component cascades to its updates. ExecutedOn is the only nullable date
            // here, so it stays empty until the update runs, and the index on UpdatableComponentId
            // backs the foreign key.
            CreateTable(
                "dbo.ComponentUpdates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UpdatableComponentId = c.Int(nullable: false),
                        Version = c.String(maxLength: 50),
                        Notes = c.String(maxLength: 1000),
                        Required = c.Boolean(nullable: false),
                        SelfContained = c.Boolean(nullable: false),
                        Released = c.Boolean(nullable: false),
                        HasError = c.Boolean(nullable: false),
                        HasErrorReason = c.String(maxLength: 3000),
                        CreatedOn = c.DateTime(nullable: false),
                        ExecutedOn = c.DateTime(),
                        Executed = c.Boolean(nullable: false),
                        Enabled = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.UpdatableComponents", t => t.UpdatableComponentId, cascadeDelete: true)
                .Index(t => t.UpdatableComponentId);
            
            // Url, ExtractPath and LocalPath are required; SecondaryUrl and Checksum are optional.
            // Through two cascades, deleting one component removes its updates and then every file
            // row under them.
            CreateTable(
                "dbo.FileUpdates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ComponentUpdateId = c.Int(nullable: false),
                        Url = c.String(nullable: false, maxLength: 250),
                        SecondaryUrl = c.String(maxLength: 250),
                        ExtractPath = c.String(nullable: false, maxLength: 250),
                        Checksum = c.String(maxLength: 250),
                        Size = c.Long(nullable: false),
                        LocalPath = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComponentUpdates", t => t.ComponentUpdateId, cascadeDelete: true)
                .Index(t => t.ComponentUpdateId);
            
            // The unique index on Name lets no two components share a name, while Description is
            // the required text column.
            CreateTable(
                "dbo.UpdatableComponents",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 3000),
                        Description = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
        }
        
        public override void Down()
        {
            // Both foreign keys go first, because a table cannot be dropped while another table's
            // constraint still references it.
            DropForeignKey("dbo.ComponentUpdates", "UpdatableComponentId", "dbo.UpdatableComponents");
            DropForeignKey("dbo.FileUpdates", "ComponentUpdateId", "dbo.ComponentUpdates");
            DropIndex("dbo.UpdatableComponents", new[] { "Name" });
            DropIndex("dbo.FileUpdates", new[] { "ComponentUpdateId" });
            DropIndex("dbo.ComponentUpdates", new[] { "UpdatableComponentId" });
            // With every constraint and index already gone, no table references another, so these
            // drops can run in any order.
            DropTable("dbo.UpdatableComponents");
            DropTable("dbo.FileUpdates");
            DropTable("dbo.ComponentUpdates");
        }
    }
}
