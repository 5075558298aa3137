/*
 * Schema migration that adds three lookup tables and links Queries and QueryCategories to them
 * through required foreign key columns. Up creates the tables before any foreign key points at
 * them, then adds the columns, constraints and indexes. Down undoes each step in roughly reverse
 * order. The generated metadata half of this partial class supplies the migration Id.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class QueryGroups : DbMigration
    {
        /// <summary>
        /// Each lookup table has an identity key, a required Name of up to 250 characters, and an
        /// optional Description of up to 3000 characters. A unique index on Name makes an insert
        /// with a duplicate name fail.
        /// </summary>
        public override void Up()
        {
            CreateTable(
                "dbo.QueryCategoryGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Description = c.String(maxLength: 3000),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.TargetPlatforms",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Description = c.String(maxLength: 3000),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.QueryGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Description = c.String(maxLength: 3000),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // The two new id columns are non-nullable, so every Queries and QueryCategories row
            // must carry a value. Code is optional and holds up to 10 characters.
            AddColumn("dbo.Queries", "QueryGroupId", c => c.Int(nullable: false));
            AddColumn("dbo.Queries", "TargetPlatformId", c => c.Int(nullable: false));
            AddColumn("dbo.Queries", "Code", c => c.String(maxLength: 10));
            AddColumn("dbo.QueryCategories", "QueryCategoryGroupId", c => c.Int(nullable: false));
            AddColumn("dbo.QueryCategories", "TargetPlatformId", c => c.Int(nullable: false));
            // These foreign keys come after the CreateTable calls above because each one
            // references an Id column that must already exist.
            AddForeignKey("dbo.QueryCategories", "QueryCategoryGroupId", "dbo.QueryCategoryGroups", "Id");
            AddForeignKey("dbo.QueryCategories", "TargetPlatformId", "dbo.TargetPlatforms", "Id");
            AddForeignKey("dbo.Queries", "QueryGroupId", "dbo.QueryGroups", "Id");
            AddForeignKey("dbo.Queries", "TargetPlatformId", "dbo.TargetPlatforms", "Id");
            // These indexes cover the new foreign key columns, which are used to join child rows
            // to their lookup rows.
            CreateIndex("dbo.Queries", "QueryGroupId");
            CreateIndex("dbo.Queries", "TargetPlatformId");
            CreateIndex("dbo.QueryCategories", "QueryCategoryGroupId");
            CreateIndex("dbo.QueryCategories", "TargetPlatformId");
        }
        
        public override void Down()
        {
            // Constraints are dropped first because a column cannot be dropped while a foreign key
            // uses it, and a lookup table cannot be dropped while another table references it.
            DropForeignKey("dbo.Queries", "TargetPlatformId", "dbo.TargetPlatforms");
            DropForeignKey("dbo.Queries", "QueryGroupId", "dbo.QueryGroups");
            DropForeignKey("dbo.QueryCategories", "TargetPlatformId", "dbo.TargetPlatforms");
            DropForeignKey("dbo.QueryCategories", "QueryCategoryGroupId", "dbo.QueryCategoryGroups");
            DropIndex("dbo.QueryGroups", new[] { "Name" });
            DropIndex("dbo.TargetPlatforms", new[] { "Name" });
            DropIndex("dbo.QueryCategoryGroups", new[] { "Name" });
            DropIndex("dbo.QueryCategories", new[] { "TargetPlatformId" });
            DropIndex("dbo.QueryCategories", new[] { "QueryCategoryGroupId" });
            DropIndex("dbo.Queries", new[] { "TargetPlatformId" });
            DropIndex("dbo.Queries", new[] { "QueryGroupId" });
            // Columns are removed only after their indexes and keys are gone, and the lookup
            // tables are dropped last.
            DropColumn("dbo.QueryCategories", "TargetPlatformId");
            DropColumn("dbo.QueryCategories", "QueryCategoryGroupId");
            DropColumn("dbo.Queries", "Code");
            DropColumn("dbo.Queries", "TargetPlatformId");
            DropColumn("dbo.Queries", "QueryGroupId");
            DropTable("dbo.QueryGroups");
            DropTable("dbo.TargetPlatforms");
            DropTable("dbo.QueryCategoryGroups");
        }
    }
}
