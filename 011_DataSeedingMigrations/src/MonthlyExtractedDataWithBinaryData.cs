    /*
     * Adds two binary columns to dbo.MonthlyExtractedDatas for holding file contents, and drops
     * them again on rollback.
     */
    namespace DataSeeding.Migrations
    {
        using System.Data.Entity.Migrations;
        
        public partial class MonthlyExtractedDataWithBinaryData : DbMigration
        {
            public override void Up()
            {
                // No nullable argument is passed, so existing rows can simply hold no file.
                AddColumn("dbo.MonthlyExtractedDatas", "SiteOutputFileBinary", c => c.Binary());
                AddColumn("dbo.MonthlyExtractedDatas", "SitePerformanceReportFileBinary", c => c.Binary());
            }
            
            public override void Down()
            {
                DropColumn("dbo.MonthlyExtractedDatas", "SitePerformanceReportFileBinary");
                DropColumn("dbo.MonthlyExtractedDatas", "SiteOutputFileBinary");
            }
        }
    }
