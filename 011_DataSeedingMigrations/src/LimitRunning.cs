/*
 * Adds a nullable OnlyOnceAfter date-time column to RoutineTaskQueries, and Down drops it again.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LimitRunning : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing rows get null and need no default value.
            AddColumn("dbo.RoutineTaskQueries", "OnlyOnceAfter", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.RoutineTaskQueries", "OnlyOnceAfter");
        }
    }
}
