    /*
     * Adds thirteen integer count columns to dbo.MonthlyExtractedDatas on upgrade and removes them
     * on rollback. The migrations runner calls Up or Down, and the Id in the designer partial
     * fixes where this step falls among the other migrations. Down drops exactly the columns Up
     * adds, so applying and then reverting leaves the table's column set as it was.
     */
    namespace DataSeeding.Migrations
    {
        using System.Data.Entity.Migrations;
        
        public partial class MonthlyExtractedDataEx : DbMigration
        {
            public override void Up()
            {
                // Every column here is declared non-nullable, so each existing row must end up
                // with a value when the column is created. Only the schema changes; no data is
                // copied or computed.
                AddColumn("dbo.MonthlyExtractedDatas", "OPD", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "SCREEN_A", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "SCREEN_ELIG_A", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_A", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_POS_A", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "LCM_A", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "REFILL", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "HTS_M", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "HTS_F", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "HTS_PEDS", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "POS_M", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "POS_F", c => c.Int(nullable: false));
                AddColumn("dbo.MonthlyExtractedDatas", "POS_PEDS", c => c.Int(nullable: false));
            }
            
            /// <summary>
            /// Each DropColumn undoes one AddColumn from Up, in reverse order. A column added to Up
            /// without a matching drop here would survive a rollback.
            /// </summary>
            public override void Down()
            {
                DropColumn("dbo.MonthlyExtractedDatas", "POS_PEDS");
                DropColumn("dbo.MonthlyExtractedDatas", "POS_F");
                DropColumn("dbo.MonthlyExtractedDatas", "POS_M");
                DropColumn("dbo.MonthlyExtractedDatas", "HTS_PEDS");
                DropColumn("dbo.MonthlyExtractedDatas", "HTS_F");
                DropColumn("dbo.MonthlyExtractedDatas", "HTS_M");
                DropColumn("dbo.MonthlyExtractedDatas", "REFILL");
                DropColumn("dbo.MonthlyExtractedDatas", "LCM_A");
                DropColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_POS_A");
                DropColumn("dbo.MonthlyExtractedDatas", "SCREEN_HTS_A");
                DropColumn("dbo.MonthlyExtractedDatas", "SCREEN_ELIG_A");
                DropColumn("dbo.MonthlyExtractedDatas", "SCREEN_A");
                DropColumn("dbo.MonthlyExtractedDatas", "OPD");
            }
        }
    }
