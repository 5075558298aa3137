/*
 * Defines an Entity Framework 6 schema migration that adds routine task scheduling, sync tracking
 * and error logging tables to the database. Up creates four tables, adds nullable columns to two
 * existing tables and links uploaded files to routine tasks. Down undoes each of those changes in
 * reverse dependency order: foreign keys first, then indexes, columns and finally tables. This
 * partial class is paired with a generated half that supplies the migration Id and the target
 * model resource.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RoutineTasks : DbMigration
    {
        /// <summary>
        /// Table order matters: ExecutableQueryTypes must exist before RoutineTasks references it,
        /// and RoutineTasks must exist before UploadedFiles gets its foreign key at the end.
        /// dbo.Facilities, dbo.Periods and dbo.PeriodTypes are not created here, so they must
        /// already exist.
        /// </summary>
        public override void Up()
        {
            // The unique index on Name rejects a second query type with the same name. Statement
            // is optional and limited to 3000 characters.
            CreateTable(
                "dbo.ExecutableQueryTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Statement = c.String(maxLength: 3000),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // The composite unique index allows at most one pending sync per facility, period and
            // DateGenerated value, so a repeat insert with all three equal fails. Cascade delete
            // removes a facility's or period's pending syncs along with it. The index is named
            // explicitly so Down can drop it by that name.
            CreateTable(
                "dbo.PendingSyncs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        NationalClientId = c.String(maxLength: 250),
                        LocalServerUuid = c.String(maxLength: 250),
                        ServerVersion = c.String(maxLength: 250),
                        LocalServerVersion = c.String(maxLength: 250),
                        StatusCode = c.Int(nullable: false),
                        DateSubmitted = c.DateTime(),
                        ClientType = c.String(maxLength: 50),
                        FormType = c.String(maxLength: 50),
                        SyncStatus = c.String(maxLength: 50),
                        SyncType = c.String(maxLength: 50),
                        FacilityId = c.Int(nullable: false),
                        PeriodId = c.Int(nullable: false),
                        DateGenerated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .ForeignKey("dbo.Periods", t => t.PeriodId, cascadeDelete: true)
                .Index(t => new { t.FacilityId, t.PeriodId, t.DateGenerated }, unique: true, name: "IX_DateGenerated_FacilityId_PeriodId");
            
            // Error rows have no foreign keys or secondary indexes, so they remain after the
            // routine task they name is removed. StackTrace is the only text column here with no
            // length limit.
            CreateTable(
                "dbo.RoutineTaskErrors",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Status = c.String(maxLength: 50),
                        ErrorType = c.String(maxLength: 50),
                        ErrorSource = c.String(maxLength: 50),
                        ExecutionResult = c.String(maxLength: 50),
                        RetryDate = c.DateTime(),
                        ProcessedDate = c.DateTime(nullable: false),
                        RoutineTaskName = c.String(maxLength: 250),
                        Message = c.String(maxLength: 3000),
                        InnerException = c.Boolean(),
                        InnerExceptionMessage = c.Boolean(),
                        StackTrace = c.String(),
                        TaskResult = c.String(maxLength: 3000),
                        RunParameters = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id);
            
            // PeriodTypes is referenced twice. PeriodTypeId is required and cascades on delete.
            // GenerationGapPeriodTypeId is nullable and has no cascade, so deleting a period type
            // that a task uses as its gap type is refused rather than removing the task.
            // FacilityTypeCodes is required but has no length limit.
            CreateTable(
                "dbo.RoutineTasks",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DisplayName = c.String(maxLength: 250),
                        ExecutionResult = c.String(maxLength: 50),
                        ExecutableQueryTypeId = c.Int(nullable: false),
                        LastRunDate = c.DateTime(),
                        NextRunTime = c.DateTime(),
                        PeriodTypeId = c.Int(nullable: false),
                        FacilityTypeCodes = c.String(nullable: false),
                        FacilityCodes = c.String(maxLength: 1000),
                        NumberOfPreviousPeriods = c.Int(nullable: false),
                        GenerationGapPeriodTypeId = c.Int(),
                        NumberOfMonthsBefore = c.Int(),
                        LastRunEndDate = c.DateTime(),
                        LastRunBy = c.String(maxLength: 256),
                        LastRunParameters = c.String(maxLength: 3000),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ExecutableQueryTypes", t => t.ExecutableQueryTypeId, cascadeDelete: true)
                .ForeignKey("dbo.PeriodTypes", t => t.GenerationGapPeriodTypeId)
                .ForeignKey("dbo.PeriodTypes", t => t.PeriodTypeId, cascadeDelete: true)
                .Index(t => t.PeriodTypeId)
                .Index(t => t.ExecutableQueryTypeId)
                .Index(t => t.GenerationGapPeriodTypeId)
                .Index(t => t.Name, unique: true);
            
            // All added columns are nullable, so rows already in these tables need no default
            // value.
            AddColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationData", c => c.String());
            AddColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationCompleted", c => c.Boolean());
            AddColumn("dbo.FacilityModeConfigurations", "DaysBeforeLTFU", c => c.Int());
            // Only the integer RoutineTask_Id column below is indexed and tied to
            // dbo.RoutineTasks. This string column carries no constraint.
            AddColumn("dbo.UploadedFiles", "RoutineTaskId", c => c.String(maxLength: 250));
            AddColumn("dbo.UploadedFiles", "RoutineTask_Id", c => c.Int());
            // The index is created before the foreign key. The key has no cascade, so deleting a
            // routine task that uploaded files still reference is rejected.
            CreateIndex("dbo.UploadedFiles", "RoutineTask_Id");
            AddForeignKey("dbo.UploadedFiles", "RoutineTask_Id", "dbo.RoutineTasks", "Id");
        }
        
        /// <summary>
        /// Constraints are dropped before the indexes and tables they depend on, because a table
        /// still referenced by a foreign key cannot be dropped. RoutineTasks goes before
        /// ExecutableQueryTypes for the same reason.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.UploadedFiles", "RoutineTask_Id", "dbo.RoutineTasks");
            DropForeignKey("dbo.RoutineTasks", "PeriodTypeId", "dbo.PeriodTypes");
            DropForeignKey("dbo.RoutineTasks", "GenerationGapPeriodTypeId", "dbo.PeriodTypes");
            DropForeignKey("dbo.RoutineTasks", "ExecutableQueryTypeId", "dbo.ExecutableQueryTypes");
            DropForeignKey("dbo.PendingSyncs", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.PendingSyncs", "FacilityId", "dbo.Facilities");
            DropIndex("dbo.UploadedFiles", new[] { "RoutineTask_Id" });
            DropIndex("dbo.RoutineTasks", new[] { "Name" });
            DropIndex("dbo.RoutineTasks", new[] { "GenerationGapPeriodTypeId" });
            DropIndex("dbo.RoutineTasks", new[] { "ExecutableQueryTypeId" });
            DropIndex("dbo.RoutineTasks", new[] { "PeriodTypeId" });
            // This composite index was given a custom name in Up, so it is removed by that name
            // rather than by a column list.
            DropIndex("dbo.PendingSyncs", "IX_DateGenerated_FacilityId_PeriodId");
            DropIndex("dbo.ExecutableQueryTypes", new[] { "Name" });
            DropColumn("dbo.UploadedFiles", "RoutineTask_Id");
            DropColumn("dbo.UploadedFiles", "RoutineTaskId");
            DropColumn("dbo.FacilityModeConfigurations", "DaysBeforeLTFU");
            DropColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationCompleted");
            DropColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationData");
            DropTable("dbo.RoutineTasks");
            DropTable("dbo.RoutineTaskErrors");
            DropTable("dbo.PendingSyncs");
            DropTable("dbo.ExecutableQueryTypes");
        }
    }
}
