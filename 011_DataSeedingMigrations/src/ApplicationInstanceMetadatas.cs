/*
 * An Entity Framework 6 code-first migration that adds three tables: application instances, data
 * sources, and metadata rows that tie each QuickCQIDatas record to the instance and data source it
 * came from, plus an optional RoutineTasks task. Up creates the two parent tables before the child
 * table that points at them. Down undoes the same schema in reverse dependency order. The partial
 * Designer class supplies the migration Id and the target model that EF reads to order and track
 * this migration.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ApplicationInstanceMetadatas : DbMigration
    {
        /// <summary>
        /// The parent tables are created first because the QuickCQIDataMetadatas foreign keys can
        /// only reference tables that already exist.
        /// </summary>
        public override void Up()
        {
            // The unique index on Guid makes the database reject a second instance row with the
            // same Guid. LastRunOnDateTime is required even though the last-run user and machine
            // may be null, so every insert must supply a date.
            CreateTable(
                "dbo.ApplicationInstances",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Guid = c.String(nullable: false, maxLength: 128),
                        CreatedOnDateTime = c.DateTime(nullable: false),
                        CreatedByUser = c.String(nullable: false, maxLength: 50),
                        CreatedByMachine = c.String(nullable: false, maxLength: 50),
                        LastRunByUser = c.String(maxLength: 50),
                        LastRunByMachine = c.String(maxLength: 50),
                        LastRunOnDateTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Guid, unique: true);
            
            // The unique index on Name rejects two data sources with the same name.
            CreateTable(
                "dbo.DataSources",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 3000),
                        Description = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // With cascadeDelete, deleting an application instance, data source or QuickCQIDatas
            // row also deletes its metadata rows. TaskId is nullable and has no cascade, so a task
            // that metadata rows still reference cannot be deleted. Each foreign key column gets
            // its own index.
            CreateTable(
                "dbo.QuickCQIDataMetadatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ApplicationInstanceId = c.Int(nullable: false),
                        DataSourceId = c.Int(nullable: false),
                        QuickCQIDataId = c.Int(nullable: false),
                        TaskId = c.Int(),
                        Partition = c.Int(nullable: false),
                        RowBatch = c.Int(nullable: false),
                        RowPosition = c.Int(nullable: false),
                        RecordsInBatch = c.Int(nullable: false),
                        RecordsInPartition = c.Int(nullable: false),
                        TransformDurationMS = c.Double(nullable: false),
                        TransformRecords = c.Int(nullable: false),
                        Result = c.String(nullable: false, maxLength: 250),
                        PreTransformTime = c.DateTime(nullable: false),
                        PostTransformTime = c.DateTime(nullable: false),
                        ArchivedDateTime = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ApplicationInstances", t => t.ApplicationInstanceId, cascadeDelete: true)
                .ForeignKey("dbo.DataSources", t => t.DataSourceId, cascadeDelete: true)
                .ForeignKey("dbo.QuickCQIDatas", t => t.QuickCQIDataId, cascadeDelete: true)
                .ForeignKey("dbo.RoutineTasks", t => t.TaskId)
                .Index(t => t.QuickCQIDataId)
                .Index(t => t.ApplicationInstanceId)
                .Index(t => t.DataSourceId)
                .Index(t => t.TaskId);
            
        }
        
        public override void Down()
        {
            // The foreign keys are dropped first so that no constraint still points at the parent
            // tables when they are dropped below.
            DropForeignKey("dbo.QuickCQIDataMetadatas", "TaskId", "dbo.RoutineTasks");
            DropForeignKey("dbo.QuickCQIDataMetadatas", "QuickCQIDataId", "dbo.QuickCQIDatas");
            DropForeignKey("dbo.QuickCQIDataMetadatas", "DataSourceId", "dbo.DataSources");
            DropForeignKey("dbo.QuickCQIDataMetadatas", "ApplicationInstanceId", "dbo.ApplicationInstances");
            DropIndex("dbo.QuickCQIDataMetadatas", new[] { "TaskId" });
            DropIndex("dbo.QuickCQIDataMetadatas", new[] { "DataSourceId" });
            DropIndex("dbo.QuickCQIDataMetadatas", new[] { "ApplicationInstanceId" });
            DropIndex("dbo.QuickCQIDataMetadatas", new[] { "QuickCQIDataId" });
            DropIndex("dbo.DataSources", new[] { "Name" });
            DropIndex("dbo.ApplicationInstances", new[] { "Guid" });
            // The child table is dropped before DataSources and ApplicationInstances, the reverse
            // of the order Up created them in.
            DropTable("dbo.QuickCQIDataMetadatas");
            DropTable("dbo.DataSources");
            DropTable("dbo.ApplicationInstances");
        }
    }
}
