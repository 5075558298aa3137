namespace DataSeeding.Migrations
{
	using System;
	using System.CodeDom.Compiler;
	using System.Data.Entity.Migrations;
	using System.Data.Entity.Migrations.Infrastructure;
	using System.Resources;
	
	[GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
	public sealed class MonthlyExtractedDataReduced : DbMigration, IMigrationMetadata
	{
		private readonly ResourceManager Resources = new ResourceManager(typeof(MonthlyExtractedDataReduced));
		
		string IMigrationMetadata.Id
		{
			get { return "202002090944307_MonthlyExtractedDataReduced"; }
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
			AddColumn("dbo.MonthlyExtractedDatas", "Checksum", c => c.String(maxLength: 256));
			AddColumn("dbo.MonthlyExtractedDatas", "UploadedFromOriginalSource", c => c.Boolean(nullable: false));
			AddColumn("dbo.MonthlyExtractedDatas", "AnalyticsVersion", c => c.String(maxLength: 50));
			AddColumn("dbo.MonthlyExtractedDatas", "TELBEZO2Version_", c => c.String(maxLength: 50));
			AddColumn("dbo.MonthlyExtractedDatas", "DACVersion_", c => c.String(maxLength: 50));
			AddColumn("dbo.MonthlyExtractedDatas", "HFRCode_", c => c.String(maxLength: 50));
			Sql("UPDATE MonthlyExtractedDatas SET TELBEZO2Version_ = TELBEZO2Version, DACVersion_ = DACVersion, HFRCode_ = HFRCode");
			DropColumn("dbo.MonthlyExtractedDatas", "TELBEZO2Version");
			DropColumn("dbo.MonthlyExtractedDatas", "DACVersion");
			DropColumn("dbo.MonthlyExtractedDatas", "HFRCode");
			AddColumn("dbo.MonthlyExtractedDatas", "TELBEZO2Version", c => c.String(maxLength: 50));
			AddColumn("dbo.MonthlyExtractedDatas", "DACVersion", c => c.String(maxLength: 50));
			AddColumn("dbo.MonthlyExtractedDatas", "HFRCode", c => c.String(maxLength: 50));
			Sql("UPDATE MonthlyExtractedDatas SET TELBEZO2Version = TELBEZO2Version_, DACVersion = DACVersion_, HFRCode = HFRCode_");
			DropColumn("dbo.MonthlyExtractedDatas", "TELBEZO2Version_");
			DropColumn("dbo.MonthlyExtractedDatas", "DACVersion_");
			DropColumn("dbo.MonthlyExtractedDatas", "HFRCode_");
			DropColumn("dbo.MonthlyExtractedDatas", "SiteOutputFile");
			DropColumn("dbo.MonthlyExtractedDatas", "SitePerformanceReportFile");
			DropColumn("dbo.MonthlyExtractedDatas", "SiteOutputFileBinary");
			DropColumn("dbo.MonthlyExtractedDatas", "SitePerformanceReportFileBinary");
		}
		
		public override void Down()
		{
			AddColumn("dbo.MonthlyExtractedDatas", "SitePerformanceReportFileBinary", c => c.Binary());
			AddColumn("dbo.MonthlyExtractedDatas", "SiteOutputFileBinary", c => c.Binary());
			AddColumn("dbo.MonthlyExtractedDatas", "SitePerformanceReportFile", c => c.String());
			AddColumn("dbo.MonthlyExtractedDatas", "SiteOutputFile", c => c.String());
			AlterColumn("dbo.MonthlyExtractedDatas", "HFRCode", c => c.String());
			AlterColumn("dbo.MonthlyExtractedDatas", "DACVersion", c => c.String());
			AlterColumn("dbo.MonthlyExtractedDatas", "TELBEZO2Version", c => c.String());
			DropColumn("dbo.MonthlyExtractedDatas", "AnalyticsVersion");
			DropColumn("dbo.MonthlyExtractedDatas", "UploadedFromOriginalSource");
			DropColumn("dbo.MonthlyExtractedDatas", "Checksum");
		}
	}
}
