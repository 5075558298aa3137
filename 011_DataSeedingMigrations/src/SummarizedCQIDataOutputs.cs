namespace DataSeeding.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class SummarizedCQIDataOutputs : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SummarizedCQIDataOutputs));
        
        string IMigrationMetadata.Id
        {
            get { return "202008210917268_SummarizedCQIDataOutputs"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.CQIDataSummarizedOutputs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DataCollectionTool = c.String(),
                        ReasonsForNotCollectingFacilityData = c.String(),
                        FacilityId = c.Int(),
                        PratInfectionPreventionGuidelinesTrained = c.String(),
                        RegularMeetings = c.String(),
                        RegularMeetingsComment = c.String(),
                        LastMeetingAttendeesAndTitles = c.String(),
                        ReceiptOfVisitReport = c.String(),
                        ReceivedActionPlan = c.String(),
                        SignedCQIWorkPlanReceived = c.String(),
                        LastMeetingDate = c.DateTime(),
                        LastVisitDate = c.DateTime(),
                        SummariseDataDate = c.DateTime(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        PeriodId = c.Int(),
                        CQITeamsOnIPCWhoTeams = c.Int(),
                        CQITeamsOnIPCPreventionTeams = c.Int(),
                        AvailableClean = c.Int(),
                        ComfortableCaringForPatients = c.Int(),
                        OverallFacilityScore = c.Int(),
                        HWTSOverallScore = c.Int(),
                        ChecklistCompliance = c.Double(),
                        CQIItemsEvaluatedBeforeApril2019 = c.Int(),
                        CQIPointsObtainedBeforeApril2019 = c.Int(),
                        CQIItemsEvaluatedSinceApril2019 = c.Int(),
                        CQIPointsObtainedSinceApril2019 = c.Int(),
                        WaterResourceOverallQualityFacilityScore = c.Int(),
                        ServiceProgressScore = c.Int(),
                        PipedWaterScore = c.Int(),
                        HWTSPolicyFacilityScore = c.Int(),
                        HWTSMicrobialTesting = c.Int(),
                        HWTSScheduleStatus = c.Int(),
                        HWTSScheduleFacilityScore = c.Int(),
                        HWRSFacilityCatchment = c.Int(),
                        HWRSOverallScore = c.Int(),
                        HWRSReportedToMOH = c.Int(),
                        HighRisk = c.Int(),
                        ScabiesSignsCategory = c.Int(),
                        SkinScabiesCategory = c.Int(),
                        ScabiesSignsAppropriateDrugSideEffects = c.Int(),
                        ScabiesSignsInformFriends = c.Int(),
                        ScabiesSignsDrugResistance = c.Int(),
                        ScabiesSignsPrevention = c.Int(),
                        ScabiesSignsStandardPrecutions = c.Int(),
                        ScabiesSignsEnvironmentalCleaning = c.Int(),
                        ScabiesSignsPPEs = c.Int(),
                        PhysicsalSeparationPriorAttendance = c.Int(),
                        PhysicsalSeparationMedicationAdministration = c.Int(),
                        TransportNetworks = c.Int(),
                        Social = c.Int(),
                        Red = c.Int(),
                        Orange = c.Int(),
                        Yellow = c.Int(),
                        Green = c.Int(),
                        Within60Days = c.Int(),
                        Within30Days = c.Int(),
                        Within10Days = c.Int(),
                        Within5Days = c.Int(),
                        NoFinalReport = c.Int(),
                        NumberOfReports = c.Int(),
                        NumberOfDHIS2Reports = c.Int(),
                        NumberOfPDFReports = c.Int(),
                        TaskResultsCQIDataId = c.Int(nullable: false),
                        HasMED = c.Int(),
                        IsFlush = c.Int(),
                        Expired = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId)
                .ForeignKey("dbo.Periods", t => t.PeriodId)
                .ForeignKey("dbo.PendingSyncs", t => t.TaskResultsCQIDataId, cascadeDelete: true)
                .Index(t => t.TaskResultsCQIDataId)
                .Index(t => t.FacilityId)
                .Index(t => t.PeriodId);
            
            CreateTable(
                "dbo.ExternalSystemOrganizationUnits",
                c => new
                    {
                        OrganizationUnitId = c.Int(nullable: false),
                        ExternalSystemId = c.Int(nullable: false),
                        ExternalId = c.String(nullable: false, maxLength: 50),
                        ExternalReference = c.String(nullable: false, maxLength: 250),
                        ExternalDetails = c.String(maxLength: 2000),
                    })
                .PrimaryKey(t => new { t.OrganizationUnitId, t.ExternalSystemId })
                .ForeignKey("dbo.ExternalSystems", t => t.ExternalSystemId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnitId, cascadeDelete: true)
                .Index(t => t.OrganizationUnitId)
                .Index(t => t.ExternalSystemId);
            
            CreateTable(
                "dbo.ExternalSystems",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 2000),
                        BaseAPIUrl = c.String(maxLength: 2000),
                        Description = c.String(maxLength: 3000),
                        Code = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.OrganizationUnitPrioritizations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrganizationUnitId = c.Int(nullable: false),
                        FacilityId = c.Int(),
                        PeriodId = c.Int(nullable: false),
                        ImplementingPartnerId = c.Int(nullable: false),
                        Priority = c.Int(),
                        Exclude = c.String(maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId)
                .ForeignKey("dbo.ImplementingPartners", t => t.ImplementingPartnerId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnitId, cascadeDelete: true)
                .ForeignKey("dbo.Periods", t => t.PeriodId, cascadeDelete: true)
                .Index(t => new { t.OrganizationUnitId, t.PeriodId, t.ImplementingPartnerId }, unique: true)
                .Index(t => t.FacilityId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "ImplementingPartnerId", "dbo.ImplementingPartners");
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "FacilityId", "dbo.Facilities");
            DropForeignKey("dbo.ExternalSystemOrganizationUnits", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.ExternalSystemOrganizationUnits", "ExternalSystemId", "dbo.ExternalSystems");
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.PendingSyncs");
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "FacilityId", "dbo.Facilities");
            DropIndex("dbo.OrganizationUnitPrioritizations", new[] { "FacilityId" });
            DropIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId" });
            DropIndex("dbo.ExternalSystems", new[] { "Name" });
            DropIndex("dbo.ExternalSystemOrganizationUnits", new[] { "ExternalSystemId" });
            DropIndex("dbo.ExternalSystemOrganizationUnits", new[] { "OrganizationUnitId" });
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "PeriodId" });
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "FacilityId" });
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "TaskResultsCQIDataId" });
            DropTable("dbo.OrganizationUnitPrioritizations");
            DropTable("dbo.ExternalSystems");
            DropTable("dbo.ExternalSystemOrganizationUnits");
            DropTable("dbo.CQIDataSummarizedOutputs");
        }
    }
}
