/*
 * An Entity Framework migration that adds progress, error and timing columns to ScheduledTasks. It
 * also makes the start and completion dates optional, and Down undoes both kinds of change.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UploadingFilesExt : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ScheduledTasks", "ProgressMessage", c => c.String(maxLength: 250));
            AddColumn("dbo.ScheduledTasks", "MoreDescription", c => c.String(maxLength: 3000));
            AddColumn("dbo.ScheduledTasks", "ErrorOccured", c => c.Boolean());
            AddColumn("dbo.ScheduledTasks", "ElapsedMilliseconds", c => c.Int());
            // After this change, DateStarted and DateCompleted accept nulls, so a row may leave
            // them unset.
            AlterColumn("dbo.ScheduledTasks", "DateStarted", c => c.DateTime());
            AlterColumn("dbo.ScheduledTasks", "DateCompleted", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Restoring NOT NULL fails if any row then holds a null in these date columns.
            AlterColumn("dbo.ScheduledTasks", "DateCompleted", c => c.DateTime(nullable: false));
            AlterColumn("dbo.ScheduledTasks", "DateStarted", c => c.DateTime(nullable: false));
            DropColumn("dbo.ScheduledTasks", "ElapsedMilliseconds");
            DropColumn("dbo.ScheduledTasks", "ErrorOccured");
            DropColumn("dbo.ScheduledTasks", "MoreDescription");
            DropColumn("dbo.ScheduledTasks", "ProgressMessage");
        }
    }
}
