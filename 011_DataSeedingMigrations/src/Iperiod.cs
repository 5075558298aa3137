/*
 * Adds a nullable IsPeriodic flag to RoutineTasks and a TableName string of at most 50 characters
 * to RoutineTaskQueries; Down removes both.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Iperiod : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.RoutineTasks", "IsPeriodic", c => c.Boolean());
            AddColumn("dbo.RoutineTaskQueries", "TableName", c => c.String(maxLength: 50));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of their creation in Up.
            DropColumn("dbo.RoutineTaskQueries", "TableName");
            DropColumn("dbo.RoutineTasks", "IsPeriodic");
        }
    }
}
