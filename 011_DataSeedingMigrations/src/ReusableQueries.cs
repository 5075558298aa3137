/*
 * Adds two columns to Queries: an optional LinkageName string with no length limit, and a required
 * HasAssociatedQuery flag that defaults to false for existing rows. Down removes both columns.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReusableQueries : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Queries", "LinkageName", c => c.String());
            AddColumn("dbo.Queries", "HasAssociatedQuery", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Queries", "HasAssociatedQuery");
            DropColumn("dbo.Queries", "LinkageName");
        }
    }
}
