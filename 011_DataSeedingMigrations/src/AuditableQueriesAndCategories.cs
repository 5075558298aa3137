/*
 * Adds audit columns to the Queries and QueryCategories tables that record who created and last
 * updated each row and when, and renames the UserRole1 table to RoleUsers. Up adds the columns
 * first, then indexes the user-id columns, then links them to AspNetUsers.Id. Down undoes these
 * steps in reverse order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AuditableQueriesAndCategories : DbMigration
    {
        public override void Up()
        {
            RenameTable(name: "dbo.UserRole1", newName: "RoleUsers");
            // User ids are strings of at most 128 characters and are nullable, so a row with no
            // known user still satisfies the foreign keys added below.
            AddColumn("dbo.Queries", "CreatedByUserId", c => c.String(maxLength: 128));
            AddColumn("dbo.Queries", "UpdatedByUserId", c => c.String(maxLength: 128));
            // DateCreated is required, while DateUpdated is nullable, so a row that was never
            // edited has no update time.
            AddColumn("dbo.Queries", "DateCreated", c => c.DateTime(nullable: false));
            AddColumn("dbo.Queries", "DateUpdated", c => c.DateTime());
            AddColumn("dbo.QueryCategories", "CreatedByUserId", c => c.String(maxLength: 128));
            AddColumn("dbo.QueryCategories", "UpdatedByUserId", c => c.String(maxLength: 128));
            AddColumn("dbo.QueryCategories", "DateCreated", c => c.DateTime(nullable: false));
            AddColumn("dbo.QueryCategories", "DateUpdated", c => c.DateTime());
            CreateIndex("dbo.Queries", "CreatedByUserId");
            CreateIndex("dbo.Queries", "UpdatedByUserId");
            CreateIndex("dbo.QueryCategories", "CreatedByUserId");
            CreateIndex("dbo.QueryCategories", "UpdatedByUserId");
            AddForeignKey("dbo.Queries", "CreatedByUserId", "dbo.AspNetUsers", "Id");
            AddForeignKey("dbo.QueryCategories", "CreatedByUserId", "dbo.AspNetUsers", "Id");
            AddForeignKey("dbo.QueryCategories", "UpdatedByUserId", "dbo.AspNetUsers", "Id");
            AddForeignKey("dbo.Queries", "UpdatedByUserId", "dbo.AspNetUsers", "Id");
        }
        
        public override void Down()
        {
            // Foreign keys go first, then indexes, then columns, because the database will not
            // drop a column that a constraint or index still uses.
            DropForeignKey("dbo.Queries", "UpdatedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.QueryCategories", "UpdatedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.QueryCategories", "CreatedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.Queries", "CreatedByUserId", "dbo.AspNetUsers");
            DropIndex("dbo.QueryCategories", new[] { "UpdatedByUserId" });
            DropIndex("dbo.QueryCategories", new[] { "CreatedByUserId" });
            DropIndex("dbo.Queries", new[] { "UpdatedByUserId" });
            DropIndex("dbo.Queries", new[] { "CreatedByUserId" });
            DropColumn("dbo.QueryCategories", "DateUpdated");
            DropColumn("dbo.QueryCategories", "DateCreated");
            DropColumn("dbo.QueryCategories", "UpdatedByUserId");
            DropColumn("dbo.QueryCategories", "CreatedByUserId");
            DropColumn("dbo.Queries", "DateUpdated");
            DropColumn("dbo.Queries", "DateCreated");
            DropColumn("dbo.Queries", "UpdatedByUserId");
            DropColumn("dbo.Queries", "CreatedByUserId");
            // The rename is undone last, which restores the table name used before Up.
            RenameTable(name: "dbo.RoleUsers", newName: "UserRole1");
        }
    }
}
