/*
 * Entity Framework schema migration: Up adds a ReportsCqiIndicators column to
 * ImplementingPartners, and Down drops it.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Added_ReportsCqiIndicators_Column_on_ImplementingPartner_Model : DbMigration
    {
        public override void Up()
        {
            // The column is nullable by default, so existing rows need no default value and read
            // as NULL.
            AddColumn("dbo.ImplementingPartners", "ReportsCqiIndicators", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ImplementingPartners", "ReportsCqiIndicators");
        }
    }
}
