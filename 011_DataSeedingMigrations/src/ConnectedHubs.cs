/*
 * Moves the database schema forward (Up) and back (Down) as an Entity Framework 6 code-based
 * migration, while the other partial declaration of the class supplies its migration Id and stored
 * target model. Up adds three tables for user connections and scheduled tasks, links
 * FacilityModeConfigurations to facilities and implementing partners, and makes FundingAgencyId
 * and the MonthlyExtractedDatas counters nullable. Down undoes these steps in roughly reverse
 * order. Each method drops the foreign keys and indexes that depend on a column before it alters
 * or drops that column, and recreates them afterwards.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ConnectedHubs : DbMigration
    {
        /// <summary>
        /// Dropping the FundingAgencyId foreign key and index comes first so the nullability change
        /// further down runs with nothing depending on the column. Both are recreated at the end of
        /// this method.
        /// </summary>
        public override void Up()
        {
            // Down shows that the existing constraint deletes in cascade. The one re-added at the
            // end of Up passes no cascadeDelete, so after Up, deleting a funding agency that still
            // has configurations fails instead of removing them.
            DropForeignKey("dbo.FacilityModeConfigurations", "FundingAgencyId", "dbo.FundingAgencies");
            DropIndex("dbo.FacilityModeConfigurations", new[] { "FundingAgencyId" });
            // The key is the caller-supplied ConnectionId string (up to 250 characters), not an
            // identity, so every insert must provide a distinct one or hit a primary key
            // violation. FacilityId is optional, and its foreign key has no cascade, so a facility
            // with session rows cannot be deleted while they reference it.
            CreateTable(
                "dbo.ActiveUserSessions",
                c => new
                    {
                        ConnectionId = c.String(nullable: false, maxLength: 250),
                        DateCreated = c.DateTime(nullable: false),
                        FacilityId = c.Int(),
                        FacilityName = c.String(maxLength: 50),
                        FundingAgencyName = c.String(maxLength: 50),
                        OperatingUnitName = c.String(maxLength: 50),
                        IPName = c.String(maxLength: 50),
                        ServiceType = c.String(maxLength: 256),
                        AllowFundingAgencyUpdate = c.Boolean(),
                        IsBackDateRequired = c.Boolean(),
                        BackDateTypeName = c.String(maxLength: 250),
                        UserName = c.String(maxLength: 250),
                        LocalIpAddress = c.Long(),
                        RemoteIpAddress = c.Long(),
                        RemotePort = c.Long(),
                        LastActiveDateTime = c.DateTime(),
                        UserId = c.String(maxLength: 250),
                        IsConnected = c.Boolean(),
                        DateDisconnected = c.DateTime(),
                        IsReconnected = c.Boolean(),
                    })
                .PrimaryKey(t => t.ConnectionId)
                .ForeignKey("dbo.Facilities", t => t.FacilityId)
                .Index(t => t.FacilityId);
            
            // Both foreign keys delete in cascade: removing a user row in AspNetUsers or a task
            // type deletes every task pointing at it. CreatedByUserId is required and capped at
            // 128 characters to match the user key it references. DateTimeStartedUtc,
            // DateTimeScheduledUtc, DateStarted and DateCompleted are NOT NULL, so an insert must
            // set them even before the task runs.
            CreateTable(
                "dbo.ScheduledTasks",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ScheduledTaskTypeId = c.Int(nullable: false),
                        DateTimeCreatedUtc = c.DateTime(nullable: false),
                        CreatedByUserId = c.String(nullable: false, maxLength: 128),
                        DateTimeFinishedUtc = c.DateTime(),
                        IsInProgress = c.Boolean(),
                        DateTimeStartedUtc = c.DateTime(nullable: false),
                        SuccessfullyCompleted = c.Boolean(),
                        DateTimeScheduledUtc = c.DateTime(nullable: false),
                        RetryCount = c.Int(),
                        CanUserCancel = c.Boolean(),
                        Description = c.String(maxLength: 250),
                        IsCancelled = c.Boolean(),
                        ExceptionReport = c.String(maxLength: 3000),
                        JSONParameters = c.String(maxLength: 3000),
                        TaskResultJSONSummary = c.String(maxLength: 3000),
                        UniqueName = c.String(nullable: false, maxLength: 250),
                        DateStarted = c.DateTime(nullable: false),
                        DateCompleted = c.DateTime(nullable: false),
                        Directives = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.CreatedByUserId, cascadeDelete: true)
                .ForeignKey("dbo.ScheduledTaskTypes", t => t.ScheduledTaskTypeId, cascadeDelete: true)
                .Index(t => t.ScheduledTaskTypeId)
                .Index(t => t.CreatedByUserId);
            
            // The unique index on Name makes a second type with the same Name fail on insert. Name
            // is required, so each type has exactly one non-null name.
            CreateTable(
                "dbo.ScheduledTaskTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Description = c.String(maxLength: 3000),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // Every added column is nullable, so adding them to a table that already has rows
            // needs no default value, and existing rows simply hold NULL in each new column.
            AddColumn("dbo.FacilityModeConfigurations", "ImplementingPartnerId", c => c.Int());
            AddColumn("dbo.FacilityModeConfigurations", "FacilityId", c => c.Int());
            AddColumn("dbo.FacilityModeConfigurations", "ComputerName", c => c.String(maxLength: 256));
            AddColumn("dbo.FacilityModeConfigurations", "FacilitySignature", c => c.String(maxLength: 256));
            AddColumn("dbo.FacilityModeConfigurations", "TargetPeriodCount", c => c.Int());
            AddColumn("dbo.FacilityModeConfigurations", "Deadline", c => c.Int());
            AddColumn("dbo.FacilityModeConfigurations", "MinutesBeforeNextAutoGeneration", c => c.Int());
            AddColumn("dbo.FacilityModeConfigurations", "MillisecondsTimerDelayInterval", c => c.Int());
            AddColumn("dbo.FacilityModeConfigurations", "LastClientServiceConfigurationRequestDate", c => c.DateTime());
            // With FundingAgencyId nullable, a configuration row can exist without a funding
            // agency. The foreign key added at the end still checks any value that is present.
            AlterColumn("dbo.FacilityModeConfigurations", "FundingAgencyId", c => c.Int());
            // The counters that follow become nullable. Existing values are kept, and new rows may
            // leave any of them NULL.
            AlterColumn("dbo.MonthlyExtractedDatas", "OPD", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_A", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_ELIG_A", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_A", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_POS_A", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "LCM_A", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "REFILL", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SDI_0_7", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SDI_8_14", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "SDI_15", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_PREV", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_CURR", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "XFER_IN", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "XFER_OUT", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "XFER_DEATH", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "MMS_1", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "MMS_2", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "MMS_3", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TB_PREV_D", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TB_PREV_N", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TB_PREV_NEW", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "VL_ELIG", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "VL_D", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "VL_N", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "HTS_M", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "HTS_F", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "HTS_PEDS", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "POS_M", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "POS_F", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "POS_PEDS", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_NEW_M", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_NEW_F", c => c.Int());
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_NEW_PEDS", c => c.Int());
            // The FundingAgencyId index dropped at the start is rebuilt, and indexes are created
            // for the two new key columns added above. The foreign keys come after, once the
            // columns and their indexes exist.
            CreateIndex("dbo.FacilityModeConfigurations", "FundingAgencyId");
            CreateIndex("dbo.FacilityModeConfigurations", "ImplementingPartnerId");
            CreateIndex("dbo.FacilityModeConfigurations", "FacilityId");
            // These three foreign keys pass no cascadeDelete. A facility, implementing partner or
            // funding agency still referenced by a configuration cannot be deleted until that
            // reference is cleared.
            AddForeignKey("dbo.FacilityModeConfigurations", "FacilityId", "dbo.Facilities", "Id");
            AddForeignKey("dbo.FacilityModeConfigurations", "ImplementingPartnerId", "dbo.ImplementingPartners", "Id");
            AddForeignKey("dbo.FacilityModeConfigurations", "FundingAgencyId", "dbo.FundingAgencies", "Id");
        }
        
        /// <summary>
        /// The restore runs in this order: foreign keys, then indexes, then columns, then tables,
        /// and finally the FundingAgencyId index and cascading foreign key that existed before Up.
        /// Data held in the new tables and columns is lost.
        /// </summary>
        public override void Down()
        {
            // Removing this constraint before the column change at the end lets FundingAgencyId be
            // made NOT NULL. It is later re-added with cascade delete.
            DropForeignKey("dbo.FacilityModeConfigurations", "FundingAgencyId", "dbo.FundingAgencies");
            // The ScheduledTasks foreign keys are dropped here so the two task tables can be
            // dropped below in any order.
            DropForeignKey("dbo.ScheduledTasks", "ScheduledTaskTypeId", "dbo.ScheduledTaskTypes");
            DropForeignKey("dbo.ScheduledTasks", "CreatedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.FacilityModeConfigurations", "ImplementingPartnerId", "dbo.ImplementingPartners");
            DropForeignKey("dbo.FacilityModeConfigurations", "FacilityId", "dbo.Facilities");
            DropForeignKey("dbo.ActiveUserSessions", "FacilityId", "dbo.Facilities");
            // The indexes go before their tables and columns, and the FundingAgencyId index is
            // rebuilt at the end.
            DropIndex("dbo.ScheduledTaskTypes", new[] { "Name" });
            DropIndex("dbo.ScheduledTasks", new[] { "CreatedByUserId" });
            DropIndex("dbo.ScheduledTasks", new[] { "ScheduledTaskTypeId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "FacilityId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "ImplementingPartnerId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "FundingAgencyId" });
            DropIndex("dbo.ActiveUserSessions", new[] { "FacilityId" });
            // Making these counters NOT NULL again succeeds only if no row holds NULL in them at
            // this point. A single NULL in, for example, TX_NEW_PEDS stops the statement and with
            // it the revert.
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_NEW_PEDS", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_NEW_F", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_NEW_M", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "POS_PEDS", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "POS_F", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "POS_M", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "HTS_PEDS", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "HTS_F", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "HTS_M", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "VL_N", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "VL_D", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "VL_ELIG", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TB_PREV_NEW", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TB_PREV_N", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TB_PREV_D", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "MMS_3", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "MMS_2", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "MMS_1", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "XFER_DEATH", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "XFER_OUT", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "XFER_IN", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_CURR", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "TX_PREV", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SDI_15", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SDI_8_14", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SDI_0_7", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "REFILL", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "LCM_A", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_POS_A", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_A", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_ELIG_A", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "SCREEN_A", c => c.Int(nullable: false));
            AlterColumn("dbo.MonthlyExtractedDatas", "OPD", c => c.Int(nullable: false));
            // This step needs every configuration row to have a FundingAgencyId. Any row created
            // without one after Up blocks the revert here.
            AlterColumn("dbo.FacilityModeConfigurations", "FundingAgencyId", c => c.Int(nullable: false));
            // The facility and implementing partner columns can be dropped now because their
            // foreign keys and indexes were removed above. Dropping them discards their values for
            // every row.
            DropColumn("dbo.FacilityModeConfigurations", "LastClientServiceConfigurationRequestDate");
            DropColumn("dbo.FacilityModeConfigurations", "MillisecondsTimerDelayInterval");
            DropColumn("dbo.FacilityModeConfigurations", "MinutesBeforeNextAutoGeneration");
            DropColumn("dbo.FacilityModeConfigurations", "Deadline");
            DropColumn("dbo.FacilityModeConfigurations", "TargetPeriodCount");
            DropColumn("dbo.FacilityModeConfigurations", "FacilitySignature");
            DropColumn("dbo.FacilityModeConfigurations", "ComputerName");
            DropColumn("dbo.FacilityModeConfigurations", "FacilityId");
            DropColumn("dbo.FacilityModeConfigurations", "ImplementingPartnerId");
            // Dropping ScheduledTaskTypes before ScheduledTasks works only because the foreign key
            // between them was removed at the start of this method.
            DropTable("dbo.ScheduledTaskTypes");
            DropTable("dbo.ScheduledTasks");
            DropTable("dbo.ActiveUserSessions");
            // Restores the index and the cascading foreign key from before Up. After this,
            // deleting a funding agency again deletes its configuration rows.
            CreateIndex("dbo.FacilityModeConfigurations", "FundingAgencyId");
            AddForeignKey("dbo.FacilityModeConfigurations", "FundingAgencyId", "dbo.FundingAgencies", "Id", cascadeDelete: true);
        }
    }
}
