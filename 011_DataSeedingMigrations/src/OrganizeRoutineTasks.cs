/*
 * Entity Framework schema migration that creates a table of per-task scoring results, linked to
 * facility, period, routine-task and pending-sync rows, and adds one nullable column to each of
 * two existing tables. Up applies these changes and Down reverses them, dropping constraints and
 * indexes before the columns and table they depend on. The designer half of this partial class
 * supplies the migration Id and the stored model snapshot that the migrations runner uses to order
 * and compare migrations.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class OrganizeRoutineTasks : DbMigration
    {
        /// <summary>
        /// The four referenced tables must already exist when this runs, because the foreign keys
        /// created below point at them.
        /// </summary>
        public override void Up()
        {
            // Score columns are non-nullable ints with no default, so every insert must supply
            // them; only ActivationDate (server GETDATE()) and Activated (1) get database
            // defaults, while DeletedAt, the client timestamps and the assessment times accept
            // NULL. Each of the four foreign-key columns also gets its own index.
            CreateTable(
                "dbo.TaskResultsCQIDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CatScore = c.Int(nullable: false),
                        WaterDailyCups = c.Int(nullable: false),
                        WaterDailyCupsSample = c.Int(nullable: false),
                        CurrentBreastFeedingAnswer = c.Int(nullable: false),
                        CurrentBreastFeedingObserved = c.Int(nullable: false),
                        CurrentBreastFeedingRecommendation = c.Int(nullable: false),
                        WeighingObservedCorrectly = c.Int(nullable: false),
                        WeighingCorrectAnswer = c.Double(nullable: false),
                        PreWeightTotalScore = c.Int(nullable: false),
                        PreWeightHandWashScore = c.Int(nullable: false),
                        PreWeightTrayScore = c.Int(nullable: false),
                        PreWeightWeightingScore = c.Int(nullable: false),
                        PreWeightSavingScore = c.Int(nullable: false),
                        PostWeightTotalScore = c.Int(nullable: false),
                        PostWeightHandWashScore = c.Int(nullable: false),
                        PostWeightMeasureScore = c.Int(nullable: false),
                        PostWeightRecordingScore = c.Int(nullable: false),
                        PostWeightInformScore = c.Int(nullable: false),
                        PostWeightAwareScore = c.Int(nullable: false),
                        PostWeightSupportScore = c.Int(nullable: false),
                        MalnourishedClassificationCorrect = c.Int(nullable: false),
                        MalnourishedPlanCorrect = c.Int(nullable: false),
                        MalnourishedReferralCorrect = c.Int(nullable: false),
                        MuacObservedCorrectly = c.Int(nullable: false),
                        MuacCorrectAnswer = c.Int(nullable: false),
                        RoutineId = c.Int(nullable: false),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                        ClientCreatedAt = c.DateTime(),
                        ClientUpdatedAt = c.DateTime(),
                        Cups = c.Int(nullable: false),
                        ComplementaryFoodSeverlyInsufficent = c.Int(nullable: false),
                        ComplementaryFoodInsufficent = c.Int(nullable: false),
                        ComplementaryFoodSufficent = c.Int(nullable: false),
                        ActivationDate = c.DateTime(nullable: false, defaultValueSql: "GETDATE()"),
                        Activated = c.Boolean(nullable: false, defaultValueSql: "1"),
                        AssessmentStartTime = c.Int(),
                        AssessmentStopTime = c.Int(),
                        AssessmentDuration = c.Int(),
                        PeriodId = c.Int(nullable: false),
                        TaskId = c.Int(nullable: false),
                        TaskResultsMetadataId = c.Int(nullable: false),
                        FacilityId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId)
                .ForeignKey("dbo.Periods", t => t.PeriodId)
                .ForeignKey("dbo.RoutineTasks", t => t.TaskId)
                .ForeignKey("dbo.PendingSyncs", t => t.TaskResultsMetadataId)
                .Index(t => t.PeriodId)
                .Index(t => t.FacilityId)
                .Index(t => t.TaskId)
                .Index(t => t.TaskResultsMetadataId);
            
            // Nullable, so existing rows receive NULL and the column can be added without a
            // default value.
            AddColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationDate", c => c.DateTime());
            // Also nullable, letting existing pending-sync rows stay NULL until the application
            // sets them.
            AddColumn("dbo.PendingSyncs", "Organized", c => c.Boolean());
        }
        
        /// <summary>
        /// Undoes Up in reverse dependency order; any data in the new table and columns is lost.
        /// </summary>
        public override void Down()
        {
            // Constraints go first, since the indexes and the table cannot be dropped while the
            // foreign keys still rely on them.
            DropForeignKey("dbo.TaskResultsCQIDatas", "TaskResultsMetadataId", "dbo.PendingSyncs");
            DropForeignKey("dbo.TaskResultsCQIDatas", "TaskId", "dbo.RoutineTasks");
            DropForeignKey("dbo.TaskResultsCQIDatas", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.TaskResultsCQIDatas", "FacilityId", "dbo.Facilities");
            // Each index is named by its column array, matching the single-column indexes that Up
            // created.
            DropIndex("dbo.TaskResultsCQIDatas", new[] { "TaskResultsMetadataId" });
            DropIndex("dbo.TaskResultsCQIDatas", new[] { "TaskId" });
            DropIndex("dbo.TaskResultsCQIDatas", new[] { "FacilityId" });
            DropIndex("dbo.TaskResultsCQIDatas", new[] { "PeriodId" });
            // These two column drops touch tables that stay in place, so they are independent of
            // the new table's removal.
            DropColumn("dbo.PendingSyncs", "Organized");
            DropColumn("dbo.FacilityModeConfigurations", "RegistrationConfirmationDate");
            // Dropped last, after its constraints and indexes are already gone.
            DropTable("dbo.TaskResultsCQIDatas");
        }
    }
}
