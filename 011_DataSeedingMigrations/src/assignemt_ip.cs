/*
 * Gives each OrganizationUnitPrioritizations row its own FundingAgencyId, copied from the row's
 * implementing partner, and widens that table's unique key to include it. On ImplementingPartners
 * the funding agency column and index are renamed and the IsFundingAgency flag is dropped; Down
 * reverses these steps.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class assignemt_ip : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", c => c.Int());
            // Must run before the rename below because it reads
            // ImplementingPartners.fundingagencyId by its old name; rows whose partner has no
            // funding agency keep NULL.
            Sql("update org  set org.FundingAgencyId =ip.fundingagencyId  from OrganizationUnitPrioritizations org inner join  ImplementingPartners ip on ip.Id =org.ImplementingPartnerId where ip.fundingagencyId is not null");
            DropIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId" });
            RenameColumn(table: "dbo.ImplementingPartners", name: "FundingAgencyId", newName: "FundingAgency_Id");
            RenameIndex(table: "dbo.ImplementingPartners", name: "IX_FundingAgencyId", newName: "IX_FundingAgency_Id");
            // With four key columns, the same unit, period and partner may appear once per funding
            // agency.
            CreateIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId", "FundingAgencyId" }, unique: true);
            AddForeignKey("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", "dbo.FundingAgencies", "Id");
            DropColumn("dbo.ImplementingPartners", "IsFundingAgency");
        }
        
        public override void Down()
        {
            // Comes back empty, as a nullable column, since its old values were dropped in Up.
            AddColumn("dbo.ImplementingPartners", "IsFundingAgency", c => c.Boolean());
            RenameIndex(table: "dbo.ImplementingPartners", name: "IX_FundingAgency_Id", newName: "IX_FundingAgencyId");
            RenameColumn(table: "dbo.ImplementingPartners", name: "FundingAgency_Id", newName: "FundingAgencyId");
            DropForeignKey("dbo.OrganizationUnitPrioritizations", "FundingAgencyId", "dbo.FundingAgencies");
            DropIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId", "FundingAgencyId" });
            DropColumn("dbo.OrganizationUnitPrioritizations", "FundingAgencyId");
            // Succeeds only if each unit, period and partner combination appears once after the
            // agency column is removed.
            CreateIndex("dbo.OrganizationUnitPrioritizations", new[] { "OrganizationUnitId", "PeriodId", "ImplementingPartnerId" }, unique: true);
        }
    }
}
