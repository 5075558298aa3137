/*
 * Creates four tables: two parent tables that each point at dbo.Facilities, and under each parent
 * a child table whose rows carry integer fields plus Sex, Ethnicity and Race strings. Up gives
 * every table an identity key, a cascading foreign key and an index on that key column. Down
 * removes constraints, then indexes, then tables, leaving the schema as it was before Up.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class TEPI_Data_From_UCS_Added : DbMigration
    {
        public override void Up()
        {
            // Because of cascadeDelete, deleting a Facility row also deletes its rows here, and
            // the cascade on the next table then deletes their pediatric rows as well.
            CreateTable(
                "dbo.TEPIndexContacts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FacilityId = c.Int(nullable: false),
                        DiagnosedOn = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .Index(t => t.FacilityId);
            
            // Age is a required int, while the three demographic columns are nullable strings with
            // no length limit.
            CreateTable(
                "dbo.TEPIPediatricIndexContacts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TEPIndexContactId = c.Int(nullable: false),
                        Age = c.Int(nullable: false),
                        Sex = c.String(),
                        Ethnicity = c.String(),
                        Race = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TEPIndexContacts", t => t.TEPIndexContactId, cascadeDelete: true)
                .Index(t => t.TEPIndexContactId);
            
            // PatientTypeId, ResultTypeId, EnrichmentTypeId and ReaderId are required ints with no
            // foreign key or index, so the database does not check their values against any other
            // table.
            CreateTable(
                "dbo.TEPIPediatricTestOutcomes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TypeOfTest = c.String(),
                        TEPITestOutcomeId = c.Int(nullable: false),
                        PatientTypeId = c.Int(nullable: false),
                        ResultTypeId = c.Int(nullable: false),
                        EnrichmentTypeId = c.Int(nullable: false),
                        ReaderId = c.Int(nullable: false),
                        Sex = c.String(),
                        Ethnicity = c.String(),
                        Race = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TEPITestOutcomes", t => t.TEPITestOutcomeId, cascadeDelete: true)
                .Index(t => t.TEPITestOutcomeId);
            
            // Like the index-contact table, rows here cascade away with their Facility, and their
            // pediatric outcome rows cascade with them.
            CreateTable(
                "dbo.TEPITestOutcomes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FacilityId = c.Int(nullable: false),
                        TestedOn = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .Index(t => t.FacilityId);
            
        }
        
        public override void Down()
        {
            // Foreign keys are removed first so no remaining constraint blocks the drops below,
            // which lets the tables go in any order.
            DropForeignKey("dbo.TEPIPediatricTestOutcomes", "TEPITestOutcomeId", "dbo.TEPITestOutcomes");
            DropForeignKey("dbo.TEPITestOutcomes", "FacilityId", "dbo.Facilities");
            DropForeignKey("dbo.TEPIPediatricIndexContacts", "TEPIndexContactId", "dbo.TEPIndexContacts");
            DropForeignKey("dbo.TEPIndexContacts", "FacilityId", "dbo.Facilities");
            // Each index Up created is removed before its table is dropped.
            DropIndex("dbo.TEPITestOutcomes", new[] { "FacilityId" });
            DropIndex("dbo.TEPIPediatricTestOutcomes", new[] { "TEPITestOutcomeId" });
            DropIndex("dbo.TEPIPediatricIndexContacts", new[] { "TEPIndexContactId" });
            DropIndex("dbo.TEPIndexContacts", new[] { "FacilityId" });
            DropTable("dbo.TEPITestOutcomes");
            DropTable("dbo.TEPIPediatricTestOutcomes");
            DropTable("dbo.TEPIPediatricIndexContacts");
            DropTable("dbo.TEPIndexContacts");
        }
    }
}
