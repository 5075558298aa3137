/*
 * Entity Framework 6 code-first migration that creates a table of build configurations, a table of
 * components, and a join table linking them many-to-many. Up creates the two entity tables before
 * the join table because the join table's foreign keys point at them, and Down undoes this in
 * reverse order. The migration's Id and its stored target model come from the metadata half of the
 * same partial class.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class BuildConfigurations : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key filled by the database; most string columns are
            // required, while CreationTS and the two type-name columns may be null.
            CreateTable(
                "dbo.BuildConfigurationComponents",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 50),
                        Description = c.String(nullable: false, maxLength: 250),
                        BuildConfigurationComponentType_Name = c.String(maxLength: 250),
                        Type = c.String(maxLength: 250),
                        Deleted = c.Boolean(nullable: false),
                        Content = c.String(nullable: false, maxLength: 250),
                        Version = c.Int(nullable: false),
                        CreationTS = c.DateTime(),
                        ApiLogDataGroup_Id = c.Long(nullable: false),
                        ApiLogDataGroup_ModifiedBy = c.String(maxLength: 3000),
                        ApiLogDataGroup_CreationUserName = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id);
            
            // The unique index on Name makes the database reject a second configuration with the
            // same name, so duplicate names fail on insert rather than in code.
            CreateTable(
                "dbo.BuildConfigurations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 50),
                        CreationTS = c.DateTime(),
                        ModificationTS = c.DateTime(),
                        Deleted = c.Boolean(nullable: false),
                        IsDefault = c.Boolean(nullable: false),
                        BuildResultArtifactsBasePath = c.String(maxLength: 4000),
                        CommandBuild = c.String(maxLength: 4000),
                        PreBuildCommand = c.String(maxLength: 4000),
                        PostBuildCommand = c.String(maxLength: 4000),
                        ApiLogDataGroup_ModifiedBy = c.String(maxLength: 3000),
                        ApiLogDataGroup_CreationUserName = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // The composite primary key allows each configuration-component pair only once, and
            // cascade delete removes link rows when either side's row is deleted.
            CreateTable(
                "dbo.BuildConfigurationBuildConfigurationComponents",
                c => new
                    {
                        BuildConfiguration_Id = c.Int(nullable: false),
                        BuildConfigurationComponent_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.BuildConfiguration_Id, t.BuildConfigurationComponent_Id })
                .ForeignKey("dbo.BuildConfigurations", t => t.BuildConfiguration_Id, cascadeDelete: true)
                .ForeignKey("dbo.BuildConfigurationComponents", t => t.BuildConfigurationComponent_Id, cascadeDelete: true)
                .Index(t => t.BuildConfiguration_Id)
                .Index(t => t.BuildConfigurationComponent_Id);
            
        }
        
        /// <summary>
        /// Runs when the database is rolled back past this migration and must leave no object
        /// created by Up.
        /// </summary>
        public override void Down()
        {
            // The foreign keys go first, because a referenced table cannot be dropped while a
            // constraint still points at it.
            DropForeignKey("dbo.BuildConfigurationBuildConfigurationComponents", "BuildConfigurationComponent_Id", "dbo.BuildConfigurationComponents");
            DropForeignKey("dbo.BuildConfigurationBuildConfigurationComponents", "BuildConfiguration_Id", "dbo.BuildConfigurations");
            DropIndex("dbo.BuildConfigurationBuildConfigurationComponents", new[] { "BuildConfigurationComponent_Id" });
            DropIndex("dbo.BuildConfigurationBuildConfigurationComponents", new[] { "BuildConfiguration_Id" });
            DropIndex("dbo.BuildConfigurations", new[] { "Name" });
            // The join table is dropped before the two tables its keys referenced.
            DropTable("dbo.BuildConfigurationBuildConfigurationComponents");
            DropTable("dbo.BuildConfigurations");
            DropTable("dbo.BuildConfigurationComponents");
        }
    }
}
