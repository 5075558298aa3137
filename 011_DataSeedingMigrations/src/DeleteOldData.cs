/*
 * Adds a required boolean DeleteOldData column to RoutineTaskQueries on upgrade and removes it on
 * downgrade.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DeleteOldData : DbMigration
    {
        public override void Up()
        {
            // The default of true gives existing rows a value, so the non-nullable column can be
            // added to a populated table.
            AddColumn("dbo.RoutineTaskQueries", "DeleteOldData", c => c.Boolean(nullable: false, defaultValue: true));
        }
        
        public override void Down()
        {
            DropColumn("dbo.RoutineTaskQueries", "DeleteOldData");
        }
    }
}
