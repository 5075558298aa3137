namespace DataSeeding.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class OptimizingCQIDataRetrieval : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.APIUsers",
                c => new
                    {
                        APIUserId = c.Int(nullable: false, identity: true),
                        APIAccessToken = c.String(maxLength: 3000),
                        APIUserEmail = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.APIUserId);
            
            AddColumn("dbo.CQIDatas", "TaskResultsCQIDataId", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "TaskResultsCQIDataId", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "CreatedBy", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "CreateDatetime", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "SampleStatus", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "SettledPlasmaSpecimenPMD", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "SettledPlasmaSpecimenVAC", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "OneToOneRatioPMD", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "OneToOneRatioVAC", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "InTubePTPMD", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "InTubePTVAC", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VLLessThan50", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VLLessThan200", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VLGreaterThanOrEqualTo1000", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VLUndetectable", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "CD4Valid", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "CD4Invalid", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "NoResult", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "QCPass", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "QCFail", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "SampleVolume", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "CellCountThirtyDropVolume", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VirusCountFiftyDropVolume", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VirusCountTwoFiftyDropVolume", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "DilutedSampleWith20ulPlasma", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "DilutedSampleWith30ulSpecimen", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "ProductConcentration", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "CoverslipOn", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "OperatingArea", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "MirrorOn", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "AlignOptics", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "Printer", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "Microscope", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "PMDCD4BeadBottleWeightMilligram", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VACCD4BeadBottleWeightGram", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "A3255BarcodeLot", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "G3250BarcodeLot", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "NoSeal", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "OpticalJumpWarning", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "BarcodeWarning", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "SupplyReplacementCount", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "MissingPartsCount", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TaskResultsCQIDatas", "MissingPartsCount");
            DropColumn("dbo.TaskResultsCQIDatas", "SupplyReplacementCount");
            DropColumn("dbo.TaskResultsCQIDatas", "BarcodeWarning");
            DropColumn("dbo.TaskResultsCQIDatas", "OpticalJumpWarning");
            DropColumn("dbo.TaskResultsCQIDatas", "NoSeal");
            DropColumn("dbo.TaskResultsCQIDatas", "G3250BarcodeLot");
            DropColumn("dbo.TaskResultsCQIDatas", "A3255BarcodeLot");
            DropColumn("dbo.TaskResultsCQIDatas", "VACCD4BeadBottleWeightGram");
            DropColumn("dbo.TaskResultsCQIDatas", "PMDCD4BeadBottleWeightMilligram");
            DropColumn("dbo.TaskResultsCQIDatas", "Microscope");
            DropColumn("dbo.TaskResultsCQIDatas", "Printer");
            DropColumn("dbo.TaskResultsCQIDatas", "AlignOptics");
            DropColumn("dbo.TaskResultsCQIDatas", "MirrorOn");
            DropColumn("dbo.TaskResultsCQIDatas", "OperatingArea");
            DropColumn("dbo.TaskResultsCQIDatas", "CoverslipOn");
            DropColumn("dbo.TaskResultsCQIDatas", "ProductConcentration");
            DropColumn("dbo.TaskResultsCQIDatas", "DilutedSampleWith30ulSpecimen");
            DropColumn("dbo.TaskResultsCQIDatas", "DilutedSampleWith20ulPlasma");
            DropColumn("dbo.TaskResultsCQIDatas", "VirusCountTwoFiftyDropVolume");
            DropColumn("dbo.TaskResultsCQIDatas", "VirusCountFiftyDropVolume");
            DropColumn("dbo.TaskResultsCQIDatas", "CellCountThirtyDropVolume");
            DropColumn("dbo.TaskResultsCQIDatas", "SampleVolume");
            DropColumn("dbo.TaskResultsCQIDatas", "QCFail");
            DropColumn("dbo.TaskResultsCQIDatas", "QCPass");
            DropColumn("dbo.TaskResultsCQIDatas", "NoResult");
            DropColumn("dbo.TaskResultsCQIDatas", "CD4Invalid");
            DropColumn("dbo.TaskResultsCQIDatas", "CD4Valid");
            DropColumn("dbo.TaskResultsCQIDatas", "VLUndetectable");
            DropColumn("dbo.TaskResultsCQIDatas", "VLGreaterThanOrEqualTo1000");
            DropColumn("dbo.TaskResultsCQIDatas", "VLLessThan200");
            DropColumn("dbo.TaskResultsCQIDatas", "VLLessThan50");
            DropColumn("dbo.TaskResultsCQIDatas", "InTubePTVAC");
            DropColumn("dbo.TaskResultsCQIDatas", "InTubePTPMD");
            DropColumn("dbo.TaskResultsCQIDatas", "OneToOneRatioVAC");
            DropColumn("dbo.TaskResultsCQIDatas", "OneToOneRatioPMD");
            DropColumn("dbo.TaskResultsCQIDatas", "SettledPlasmaSpecimenVAC");
            DropColumn("dbo.TaskResultsCQIDatas", "SettledPlasmaSpecimenPMD");
            DropColumn("dbo.TaskResultsCQIDatas", "SampleStatus");
            DropColumn("dbo.TaskResultsCQIDatas", "CreateDatetime");
            DropColumn("dbo.TaskResultsCQIDatas", "CreatedBy");
            DropColumn("dbo.QuickCQIDatas", "TaskResultsCQIDataId");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId");
            DropColumn("dbo.CQIDatas", "TaskResultsCQIDataId");
            DropTable("dbo.APIUsers");
        }
    }
}
