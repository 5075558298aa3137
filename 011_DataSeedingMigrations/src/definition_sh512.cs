/*
 * Adds a nullable string column Definition_SHA512 to dbo.Queries, and Down drops it along with any
 * values it holds.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class definition_sh512 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Queries", "Definition_SHA512", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Queries", "Definition_SHA512");
        }
    }
}
