/*
 * Relaxes DeleteOldData on RoutineTaskQueries to allow nulls; Down makes the column required
 * again.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class cleandb : DbMigration
    {
        public override void Up()
        {
            // The column was added as required with a default of true by DeleteOldData, which has
            // an earlier Id.
            AlterColumn("dbo.RoutineTaskQueries", "DeleteOldData", c => c.Boolean());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.RoutineTaskQueries", "DeleteOldData", c => c.Boolean(nullable: false));
        }
    }
}
