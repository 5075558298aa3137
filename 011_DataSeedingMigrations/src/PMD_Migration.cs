/*
 * Adds a nullable string column Param to dbo.RoutineTaskQueries on upgrade, and drops it with its
 * data on downgrade.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PMD_Migration : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.RoutineTaskQueries", "Param", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.RoutineTaskQueries", "Param");
        }
    }
}
