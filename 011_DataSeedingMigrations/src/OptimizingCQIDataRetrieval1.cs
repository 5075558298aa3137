namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class OptimizingCQIDataRetrieval1 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OptimizingCQIDataRetrieval1));

        string IMigrationMetadata.Id
        {
            get { return "202108052046384_OptimizingCQIDataRetrieval"; }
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
                "dbo.ApplicationSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Value = c.String(nullable: false),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.OptimizedAgeGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.OptimizedCQIDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OptimizedDataScopeId = c.Int(nullable: false),
                        PeriodId = c.Int(nullable: false),
                        OrganizationUnitId = c.Int(),
                        DisplayName = c.String(nullable: false, maxLength: 250),
                        Agency = c.String(maxLength: 250),
                        Partner = c.String(maxLength: 250),
                        Uid = c.String(nullable: false, maxLength: 128),
                        ContributingUnits = c.Int(),
                        Num = c.Double(),
                        Denom = c.Double(),
                        Score = c.Double(),
                        DataQualityScoreNum = c.Double(),
                        DataQualityScoreDenom = c.Double(),
                        DataQualityScore = c.Double(),
                        ServiceDeliveryScoreNum = c.Double(),
                        ServiceDeliveryScoreDenom = c.Double(),
                        ServiceDeliveryScore = c.Double(),
                        Tier = c.Int(),
                        DateUpdated = c.DateTime(nullable: false),
                        SDI_Num = c.Int(),
                        SDI_Denom = c.Int(),
                        SDI_Score = c.Double(),
                        SDI_Num_Peds = c.Int(),
                        SDI_Denom_Peds = c.Int(),
                        SDI_Score_Peds = c.Double(),
                        EarlyRetention_Num = c.Int(),
                        EarlyRetention_Denom = c.Int(),
                        EarlyRetention_Score = c.Double(),
                        EarlyRetention_Num_Peds = c.Int(),
                        EarlyRetention_Denom_Peds = c.Int(),
                        EarlyRetention_Score_Peds = c.Double(),
                        _3MMD_Num = c.Int(),
                        _3MMD_Denom = c.Int(),
                        _3MMD_Score = c.Double(),
                        _3MMD_Num_Peds = c.Int(),
                        _3MMD_Denom_Peds = c.Int(),
                        _3MMD_Score_Peds = c.Double(),
                        _6MMD_Num = c.Int(),
                        _6MMD_Denom = c.Int(),
                        _6MMD_Score = c.Double(),
                        _6MMD_Num_Peds = c.Int(),
                        _6MMD_Denom_Peds = c.Int(),
                        _6MMD_Score_Peds = c.Double(),
                        RecentRetention_Num = c.Int(),
                        RecentRetention_Denom = c.Int(),
                        RecentRetention_Score = c.Double(),
                        RecentRetention_Num_Peds = c.Int(),
                        RecentRetention_Denom_Peds = c.Int(),
                        RecentRetention_Score_Peds = c.Double(),
                        DTGUptake_Num = c.Int(),
                        DTGUptake_Denom = c.Int(),
                        DTGUptake_Score = c.Double(),
                        DTGUptake_Num_Peds = c.Int(),
                        DTGUptake_Denom_Peds = c.Int(),
                        DTGUptake_Score_Peds = c.Double(),
                        PediatricART_Num = c.Int(),
                        PediatricART_Denom = c.Int(),
                        PediatricART_Score = c.Double(),
                        IPT_Num = c.Int(),
                        IPT_Denom = c.Int(),
                        IPT_Score = c.Double(),
                        IPT_Num_Peds = c.Int(),
                        IPT_Denom_Peds = c.Int(),
                        IPT_Score_Peds = c.Double(),
                        VLCoverage_Num = c.Int(),
                        VLCoverage_Denom = c.Int(),
                        VLCoverage_Score = c.Double(),
                        VLCoverage_Num_Peds = c.Int(),
                        VLCoverage_Denom_Peds = c.Int(),
                        VLCoverage_Score_Peds = c.Double(),
                        VLSuppression_Num = c.Int(),
                        VLSuppression_Denom = c.Int(),
                        VLSuppression_Score = c.Double(),
                        VLSuppression_Num_Peds = c.Int(),
                        VLSuppression_Denom_Peds = c.Int(),
                        VLSuppression_Score_Peds = c.Double(),
                        TransferRate_Num = c.Int(),
                        TransferRate_Denom = c.Int(),
                        TransferRate_Score = c.Double(),
                        TransferRate_Num_Peds = c.Int(),
                        TransferRate_Denom_Peds = c.Int(),
                        TransferRate_Score_Peds = c.Double(),
                        DeathRate_Num = c.Int(),
                        DeathRate_Denom = c.Int(),
                        DeathRate_Score = c.Double(),
                        DeathRate_Num_Peds = c.Int(),
                        DeathRate_Denom_Peds = c.Int(),
                        DeathRate_Score_Peds = c.Double(),
                        _12moRet_Num = c.Int(),
                        _12moRet_Denom = c.Int(),
                        _12moRet_Score = c.Double(),
                        _12moRet_Num_Peds = c.Int(),
                        _12moRet_Denom_Peds = c.Int(),
                        _12moRet_Score_Peds = c.Double(),
                        EID2Months_Num = c.Int(),
                        EID2Months_Denom = c.Int(),
                        EID2Months_Score = c.Double(),
                        EID12Months_Num = c.Int(),
                        EID12Months_Denom = c.Int(),
                        EID12Months_Score = c.Double(),
                        TX_CURR_DataQuality_Num = c.Int(),
                        TX_CURR_DataQuality_Denom = c.Int(),
                        TX_CURR_DataQuality_Score = c.Double(),
                        VisitDataQuality_Num = c.Int(),
                        VisitDataQuality_Denom = c.Double(),
                        VisitDataQuality_Score = c.Double(),
                        AppointmentAdherence_Num = c.Int(),
                        AppointmentAdherence_Denom = c.Int(),
                        AppointmentAdherence_Score = c.Double(),
                        AppointmentAdherence_Num_Peds = c.Int(),
                        AppointmentAdherence_Denom_Peds = c.Int(),
                        AppointmentAdherence_Score_Peds = c.Double(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OptimizedDataScopes", t => t.OptimizedDataScopeId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnitId)
                .ForeignKey("dbo.Periods", t => t.PeriodId, cascadeDelete: true)
                .Index(t => t.OptimizedDataScopeId)
                .Index(t => t.PeriodId)
                .Index(t => t.OrganizationUnitId);
            
            CreateTable(
                "dbo.OptimizedDataScopes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.OptimizedCQIDatas_",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OptimizedDataScopeId = c.Int(nullable: false),
                        PeriodId = c.Int(nullable: false),
                        OrganizationUnitId = c.Int(),
                        DisplayName = c.String(nullable: false, maxLength: 250),
                        Agency = c.String(maxLength: 250),
                        Partner = c.String(maxLength: 250),
                        Uid = c.String(nullable: false, maxLength: 128),
                        ContributingUnits = c.Int(),
                        Num = c.Double(),
                        Denom = c.Double(),
                        Score = c.Double(),
                        DataQualityScoreNum = c.Double(),
                        DataQualityScoreDenom = c.Double(),
                        DataQualityScore = c.Double(),
                        ServiceDeliveryScoreNum = c.Double(),
                        ServiceDeliveryScoreDenom = c.Double(),
                        ServiceDeliveryScore = c.Double(),
                        Tier = c.Int(),
                        DateUpdated = c.DateTime(nullable: false),
                        SDI_Num = c.Int(),
                        SDI_Denom = c.Int(),
                        SDI_Score = c.Double(),
                        SDI_Num_Peds = c.Int(),
                        SDI_Denom_Peds = c.Int(),
                        SDI_Score_Peds = c.Double(),
                        EarlyRetention_Num = c.Int(),
                        EarlyRetention_Denom = c.Int(),
                        EarlyRetention_Score = c.Double(),
                        EarlyRetention_Num_Peds = c.Int(),
                        EarlyRetention_Denom_Peds = c.Int(),
                        EarlyRetention_Score_Peds = c.Double(),
                        _3MMD_Num = c.Int(),
                        _3MMD_Denom = c.Int(),
                        _3MMD_Score = c.Double(),
                        _3MMD_Num_Peds = c.Int(),
                        _3MMD_Denom_Peds = c.Int(),
                        _3MMD_Score_Peds = c.Double(),
                        _6MMD_Num = c.Int(),
                        _6MMD_Denom = c.Int(),
                        _6MMD_Score = c.Double(),
                        _6MMD_Num_Peds = c.Int(),
                        _6MMD_Denom_Peds = c.Int(),
                        _6MMD_Score_Peds = c.Double(),
                        RecentRetention_Num = c.Int(),
                        RecentRetention_Denom = c.Int(),
                        RecentRetention_Score = c.Double(),
                        RecentRetention_Num_Peds = c.Int(),
                        RecentRetention_Denom_Peds = c.Int(),
                        RecentRetention_Score_Peds = c.Double(),
                        DTGUptake_Num = c.Int(),
                        DTGUptake_Denom = c.Int(),
                        DTGUptake_Score = c.Double(),
                        DTGUptake_Num_Peds = c.Int(),
                        DTGUptake_Denom_Peds = c.Int(),
                        DTGUptake_Score_Peds = c.Double(),
                        PediatricART_Num = c.Int(),
                        PediatricART_Denom = c.Int(),
                        PediatricART_Score = c.Double(),
                        IPT_Num = c.Int(),
                        IPT_Denom = c.Int(),
                        IPT_Score = c.Double(),
                        IPT_Num_Peds = c.Int(),
                        IPT_Denom_Peds = c.Int(),
                        IPT_Score_Peds = c.Double(),
                        VLCoverage_Num = c.Int(),
                        VLCoverage_Denom = c.Int(),
                        VLCoverage_Score = c.Double(),
                        VLCoverage_Num_Peds = c.Int(),
                        VLCoverage_Denom_Peds = c.Int(),
                        VLCoverage_Score_Peds = c.Double(),
                        VLSuppression_Num = c.Int(),
                        VLSuppression_Denom = c.Int(),
                        VLSuppression_Score = c.Double(),
                        VLSuppression_Num_Peds = c.Int(),
                        VLSuppression_Denom_Peds = c.Int(),
                        VLSuppression_Score_Peds = c.Double(),
                        TransferRate_Num = c.Int(),
                        TransferRate_Denom = c.Int(),
                        TransferRate_Score = c.Double(),
                        TransferRate_Num_Peds = c.Int(),
                        TransferRate_Denom_Peds = c.Int(),
                        TransferRate_Score_Peds = c.Double(),
                        DeathRate_Num = c.Int(),
                        DeathRate_Denom = c.Int(),
                        DeathRate_Score = c.Double(),
                        DeathRate_Num_Peds = c.Int(),
                        DeathRate_Denom_Peds = c.Int(),
                        DeathRate_Score_Peds = c.Double(),
                        _12moRet_Num = c.Int(),
                        _12moRet_Denom = c.Int(),
                        _12moRet_Score = c.Double(),
                        _12moRet_Num_Peds = c.Int(),
                        _12moRet_Denom_Peds = c.Int(),
                        _12moRet_Score_Peds = c.Double(),
                        EID2Months_Num = c.Int(),
                        EID2Months_Denom = c.Int(),
                        EID2Months_Score = c.Double(),
                        EID12Months_Num = c.Int(),
                        EID12Months_Denom = c.Int(),
                        EID12Months_Score = c.Double(),
                        TX_CURR_DataQuality_Num = c.Int(),
                        TX_CURR_DataQuality_Denom = c.Int(),
                        TX_CURR_DataQuality_Score = c.Double(),
                        VisitDataQuality_Num = c.Int(),
                        VisitDataQuality_Denom = c.Double(),
                        VisitDataQuality_Score = c.Double(),
                        AppointmentAdherence_Num = c.Int(),
                        AppointmentAdherence_Denom = c.Int(),
                        AppointmentAdherence_Score = c.Double(),
                        AppointmentAdherence_Num_Peds = c.Int(),
                        AppointmentAdherence_Denom_Peds = c.Int(),
                        AppointmentAdherence_Score_Peds = c.Double(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OptimizedDataScopes", t => t.OptimizedDataScopeId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnitId)
                .ForeignKey("dbo.Periods", t => t.PeriodId, cascadeDelete: true)
                .Index(t => t.OptimizedDataScopeId)
                .Index(t => t.PeriodId)
                .Index(t => t.OrganizationUnitId);
            
            CreateTable(
                "dbo.OptimizedIndicators",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            AddColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Num", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Num_Peds", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Denom", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Denom_Peds", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Num", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Num_Peds", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Denom", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Denom_Peds", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Num", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Num_Peds", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Denom", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Denom_Peds", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "EID2Months_Num", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "EID2Months_Denom", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "EID12Months_Num", c => c.Int());
            AddColumn("dbo.CQIDataSummarizedOutputs", "EID12Months_Denom", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "TransferRate_Num", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "TransferRate_Num_Peds", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "TransferRate_Denom", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "TransferRate_Denom_Peds", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "DeathRate_Num", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "DeathRate_Num_Peds", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "DeathRate_Denom", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "DeathRate_Denom_Peds", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "_12moRet_Num", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "_12moRet_Num_Peds", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "_12moRet_Denom", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "_12moRet_Denom_Peds", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EID2Months_Num", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EID2Months_Denom", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EID12Months_Num", c => c.Int());
            AddColumn("dbo.QuickCQIDatas", "EID12Months_Denom", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "TransferRate_Num", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "TransferRate_Num_Peds", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "TransferRate_Denom", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "TransferRate_Denom_Peds", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "DeathRate_Num", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "DeathRate_Num_Peds", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "DeathRate_Denom", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "DeathRate_Denom_Peds", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "_12moRet_Num", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "_12moRet_Num_Peds", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "_12moRet_Denom", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "_12moRet_Denom_Peds", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "EID2Months_Num", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "EID2Months_Denom", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "EID12Months_Num", c => c.Int());
            AddColumn("dbo.TaskResultsCQIDatas", "EID12Months_Denom", c => c.Int());
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.OptimizedCQIDatas_", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.OptimizedCQIDatas_", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.OptimizedCQIDatas_", "OptimizedDataScopeId", "dbo.OptimizedDataScopes");
            DropForeignKey("dbo.OptimizedCQIDatas", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.OptimizedCQIDatas", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.OptimizedCQIDatas", "OptimizedDataScopeId", "dbo.OptimizedDataScopes");
            DropIndex("dbo.OptimizedIndicators", new[] { "Name" });
            DropIndex("dbo.OptimizedCQIDatas_", new[] { "OrganizationUnitId" });
            DropIndex("dbo.OptimizedCQIDatas_", new[] { "PeriodId" });
            DropIndex("dbo.OptimizedCQIDatas_", new[] { "OptimizedDataScopeId" });
            DropIndex("dbo.OptimizedDataScopes", new[] { "Name" });
            DropIndex("dbo.OptimizedCQIDatas", new[] { "OrganizationUnitId" });
            DropIndex("dbo.OptimizedCQIDatas", new[] { "PeriodId" });
            DropIndex("dbo.OptimizedCQIDatas", new[] { "OptimizedDataScopeId" });
            DropIndex("dbo.OptimizedAgeGroups", new[] { "Name" });
            DropColumn("dbo.TaskResultsCQIDatas", "EID12Months_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EID12Months_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "EID2Months_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EID2Months_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Num");
            DropColumn("dbo.QuickCQIDatas", "EID12Months_Denom");
            DropColumn("dbo.QuickCQIDatas", "EID12Months_Num");
            DropColumn("dbo.QuickCQIDatas", "EID2Months_Denom");
            DropColumn("dbo.QuickCQIDatas", "EID2Months_Num");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Denom_Peds");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Denom");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Num_Peds");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Num");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Denom_Peds");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Denom");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Num_Peds");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Num");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Denom_Peds");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Denom");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Num_Peds");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID12Months_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID12Months_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID2Months_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID2Months_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Num");
            DropTable("dbo.OptimizedIndicators");
            DropTable("dbo.OptimizedCQIDatas_");
            DropTable("dbo.OptimizedDataScopes");
            DropTable("dbo.OptimizedCQIDatas");
            DropTable("dbo.OptimizedAgeGroups");
            DropTable("dbo.ApplicationSettings");
        }
    }
}
