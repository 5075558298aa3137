namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class MonthlyExtractedData : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.MonthlyExtractedDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        HasFiles = c.Boolean(),
                        DateGenerated = c.DateTime(),
                        EaEntry = c.String(),
                        CeEntry = c.String(),
                        CommunityHealthEntry = c.Int(nullable: false),
                        CommunityIzEntry = c.Int(nullable: false),
                        CwcEntry = c.Int(nullable: false),
                        DeliveryEntry = c.Int(nullable: false),
                        FamilyPlanningEntry = c.Int(nullable: false),
                        MalariaHfEntry = c.Int(nullable: false),
                        MalariaHtsEntry = c.Int(nullable: false),
                        NcdsScreenEntry = c.Int(nullable: false),
                        OpdARTEntry = c.Int(nullable: false),
                        OpdPostnatalEntry = c.Int(nullable: false),
                        OpdPrenatalEntry = c.Int(nullable: false),
                        OpdNutritionEntry = c.Int(nullable: false),
                        OpdEid = c.Int(nullable: false),
                        OpdTelehealth = c.Int(nullable: false),
                        CommunityHealthHiv_pos = c.Int(nullable: false),
                        CommunityHealthHiv_neg = c.Int(nullable: false),
                        CommunityHealthMalaria_pos = c.Int(nullable: false),
                        CommunityHealthMalaria_neg = c.Int(nullable: false),
                        CommunityIZMalaria_pos = c.Int(nullable: false),
                        CommunityIZMalaria_neg = c.Int(nullable: false),
                        CwcHiv_pos = c.Int(nullable: false),
                        CwcHiv_neg = c.Int(nullable: false),
                        MalariaHfHiv_pos = c.Int(nullable: false),
                        MalariaHfHiv_neg = c.Int(nullable: false),
                        MalariaHfMalaria_pos = c.Int(nullable: false),
                        MalariaHfMalaria_neg = c.Int(nullable: false),
                        MalariaHtsHiv_pos = c.Int(nullable: false),
                        MalariaHtsHiv_neg = c.Int(nullable: false),
                        EntryProcessStatus = c.String(maxLength: 200),
                        Exceptions = c.String(maxLength: 2000),
                        MessagesEntries = c.String(maxLength: 2000),
                        TELBEZO2Version = c.String(),
                        DACVersion = c.String(),
                        HFRCode = c.String(),
                        SiteOutputFile = c.String(),
                        SitePerformanceReportFile = c.String(),
                        SDI_0_7 = c.Int(nullable: false),
                        SDI_8_14 = c.Int(nullable: false),
                        SDI_15 = c.Int(nullable: false),
                        TX_PREV = c.Int(nullable: false),
                        TX_CURR = c.Int(nullable: false),
                        XFER_IN = c.Int(nullable: false),
                        XFER_OUT = c.Int(nullable: false),
                        XFER_DEATH = c.Int(nullable: false),
                        MMS_1 = c.Int(nullable: false),
                        MMS_2 = c.Int(nullable: false),
                        MMS_3 = c.Int(nullable: false),
                        TB_PREV_D = c.Int(nullable: false),
                        TB_PREV_N = c.Int(nullable: false),
                        TB_PREV_NEW = c.Int(nullable: false),
                        VL_ELIG = c.Int(nullable: false),
                        VL_D = c.Int(nullable: false),
                        VL_N = c.Int(nullable: false),
                        TX_NEW_M = c.Int(nullable: false),
                        TX_NEW_F = c.Int(nullable: false),
                        TX_NEW_PEDS = c.Int(nullable: false),
                        FacilityId = c.Int(nullable: false),
                        PeriodId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .ForeignKey("dbo.Periods", t => t.PeriodId, cascadeDelete: true)
                .Index(t => new { t.DateGenerated, t.FacilityId, t.PeriodId }, name: "IX_DateGenerated_FacilityId_PeriodId");
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.MonthlyExtractedDatas", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.MonthlyExtractedDatas", "FacilityId", "dbo.Facilities");
            DropIndex("dbo.MonthlyExtractedDatas", "IX_DateGenerated_FacilityId_PeriodId");
            DropTable("dbo.MonthlyExtractedDatas");
        }
    }
}
