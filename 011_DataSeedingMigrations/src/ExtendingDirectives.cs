/*
 * Migration that removes the 3000-character limit on ScheduledTasks.Directives and restores the
 * limit on rollback.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ExtendingDirectives : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ScheduledTasks", "Directives", c => c.String());
        }
        
        public override void Down()
        {
            // Rollback may fail if any stored Directives value is longer than 3000 characters.
            AlterColumn("dbo.ScheduledTasks", "Directives", c => c.String(maxLength: 3000));
        }
    }
}
