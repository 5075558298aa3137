/*
 * Makes OrganizationUnitPrioritizations.FundingAgencyId required and switches its foreign key to
 * cascade deletes; Down makes the column nullable again with a plain foreign key.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class assignment_nullable : DbMigration
    {
        public override void Up()
        {
            // The foreign key and index cover the column being altered, so they are dropped first
            // and recreated after AlterColumn.
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", "dbo.FundingAgencies");
            DropIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId", "FundingAgencyId" });
            // Succeeds only if no row still holds NULL here, such as rows whose partner had no
            // funding agency when the column was backfilled.
            AlterColumn("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", c => c.Int(nullable: false));
            CreateIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId", "FundingAgencyId" }, unique: true);
            // Deleting a FundingAgencies row now also deletes its prioritization rows.
            AddForeignKey("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", "dbo.FundingAgencies", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", "dbo.FundingAgencies");
            DropIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId", "FundingAgencyId" });
            AlterColumn("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", c => c.Int());
            CreateIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId", "FundingAgencyId" }, unique: true);
            AddForeignKey("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", "dbo.FundingAgencies", "Id");
        }
    }
}
