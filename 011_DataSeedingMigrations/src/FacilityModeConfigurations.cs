/*
 * Defines a schema migration that adds a configuration table with several links to a new
 * stakeholders table and one link to an existing funding agencies table. Up builds both tables
 * with their keys and indexes, and Down takes them apart in the reverse order of dependency.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class FacilityModeConfigurations : DbMigration
    {
        /// <summary>
        /// Applies the migration: one table holds configuration records and the other holds the
        /// stakeholders they point to.
        /// </summary>
        public override void Up()
        {
            // Five foreign keys point at dbo.Stakeholders; only SupportingOfficerId is
            // non-nullable, so every row must name a supporting officer while the other
            // stakeholder links may be empty. The link to dbo.FundingAgencies needs that table to
            // exist already, since this migration does not create it. With cascadeDelete, deleting
            // a funding agency also deletes its configuration rows. Each foreign key column gets
            // its own index.
            CreateTable(
                "dbo.FacilityModeConfigurations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RemarksTELBEZO = c.Boolean(nullable: false),
                        SupportingOfficerId = c.Int(nullable: false),
                        InstallationOfficerId = c.Int(),
                        TELBEZOInChargeId = c.Int(),
                        DisablingOfficerId = c.Int(),
                        FundingAgencyId = c.Int(),
                        ReasonForDisable = c.String(),
                        PAR = c.Binary(),
                        OtherReason = c.String(),
                        StartDate = c.DateTime(nullable: false),
                        Location = c.String(nullable: false, maxLength: 50),
                        EndDate = c.DateTime(nullable: false),
                        Stakeholder_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Stakeholders", t => t.Stakeholder_Id)
                .ForeignKey("dbo.Stakeholders", t => t.TELBEZOInChargeId)
                .ForeignKey("dbo.Stakeholders", t => t.DisablingOfficerId)
                .ForeignKey("dbo.FundingAgencies", t => t.FundingAgencyId, cascadeDelete: true)
                .ForeignKey("dbo.Stakeholders", t => t.InstallationOfficerId)
                .ForeignKey("dbo.Stakeholders", t => t.SupportingOfficerId)
                .Index(t => t.FundingAgencyId)
                .Index(t => t.InstallationOfficerId)
                .Index(t => t.SupportingOfficerId)
                .Index(t => t.TELBEZOInChargeId)
                .Index(t => t.DisablingOfficerId)
                .Index(t => t.Stakeholder_Id);
            
            // Stakeholders have four required 256-character text columns, while the company name,
            // short name and contact number columns may be null.
            CreateTable(
                "dbo.Stakeholders",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CompanyName = c.String(maxLength: 250),
                        CompanyShortName = c.String(maxLength: 50),
                        ContactPerson = c.String(nullable: false, maxLength: 256),
                        Email = c.String(nullable: false, maxLength: 256),
                        ContactNumber = c.String(maxLength: 50),
                        Designation = c.String(nullable: false, maxLength: 256),
                        Department = c.String(nullable: false, maxLength: 256),
                        Address = c.String(nullable: false, maxLength: 256),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Reverts Up in dependency order: first the foreign keys, then their indexes, then the
        /// tables.
        /// </summary>
        public override void Down()
        {
            // All six constraints must go before either table is dropped, because the database
            // refuses to drop a table that a live constraint still refers to.
            DropForeignKey("dbo.FacilityModeConfigurations", "SupportingOfficerId", "dbo.Stakeholders");
            DropForeignKey("dbo.FacilityModeConfigurations", "InstallationOfficerId", "dbo.Stakeholders");
            DropForeignKey("dbo.FacilityModeConfigurations", "FundingAgencyId", "dbo.FundingAgencies");
            DropForeignKey("dbo.FacilityModeConfigurations", "DisablingOfficerId", "dbo.Stakeholders");
            DropForeignKey("dbo.FacilityModeConfigurations", "TELBEZOInChargeId", "dbo.Stakeholders");
            DropForeignKey("dbo.FacilityModeConfigurations", "Stakeholder_Id", "dbo.Stakeholders");
            // Each index is removed by its single-column name array, matching the one-column
            // indexes that Up created.
            DropIndex("dbo.FacilityModeConfigurations", new[] { "Stakeholder_Id" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "DisablingOfficerId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "TELBEZOInChargeId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "SupportingOfficerId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "InstallationOfficerId" });
            DropIndex("dbo.FacilityModeConfigurations", new[] { "FundingAgencyId" });
            // Stakeholders can be dropped before the configuration table only because every
            // constraint pointing at it was removed above.
            DropTable("dbo.Stakeholders");
            DropTable("dbo.FacilityModeConfigurations");
        }
    }
}
