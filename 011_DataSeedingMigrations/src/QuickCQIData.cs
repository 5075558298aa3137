/*
 * Entity Framework 6 code-first migration that creates the dbo.QuickCQIDatas table, linked to
 * dbo.Facilities and dbo.Periods by foreign keys, and removes it again on rollback. The partial
 * class's other half supplies the migration metadata, including the fixed Id and the Target model
 * snapshot read from the resources. Up builds the table, its key, its two foreign keys and their
 * indexes in one fluent chain. Down undoes this in reverse order: first the keys, then the
 * indexes, then the table.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class QuickCQIData : DbMigration
    {
        /// <summary>
        /// Runs when the database is migrated forward past this migration; dbo.Facilities and
        /// dbo.Periods must already exist, or the foreign keys declared below cannot be created.
        /// </summary>
        public override void Up()
        {
            // Only Id, CreatedDate and ModifiedDate are non-nullable, and the database generates
            // Id as an identity value, so inserts may leave every other column empty. Every text
            // column is capped at 4000 characters. RPT_194_1_ is the only double and RPT_2041 the
            // only boolean among the report columns. Because FacilityId and PeriodId are nullable,
            // a row can exist with no facility or period; the index on each key column supports
            // lookups and joins through those keys.
            CreateTable(
                "dbo.QuickCQIDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SiteManager = c.String(maxLength: 4000),
                        SiteManagerPhone = c.String(maxLength: 4000),
                        TimePeriod = c.Int(),
                        TimePeriodDesc = c.String(maxLength: 4000),
                        Year = c.String(maxLength: 4000),
                        Facility = c.String(maxLength: 4000),
                        FacilityCode = c.String(maxLength: 4000),
                        Region = c.String(maxLength: 4000),
                        Agency = c.String(maxLength: 4000),
                        Partner = c.String(maxLength: 4000),
                        Council = c.String(maxLength: 4000),
                        MOH_Uid = c.String(maxLength: 4000),
                        DATIM_Uid = c.String(maxLength: 4000),
                        AnalyticsVersion = c.String(maxLength: 4000),
                        DACVersion = c.String(maxLength: 4000),
                        TELBEZO2Version = c.String(maxLength: 4000),
                        SubmittedBy = c.String(maxLength: 4000),
                        ApprovedBy = c.String(maxLength: 4000),
                        Comments = c.String(maxLength: 4000),
                        TransmissionDate = c.DateTime(),
                        ApprovedDate = c.DateTime(),
                        CreatedDate = c.DateTime(nullable: false),
                        ModifiedDate = c.DateTime(nullable: false),
                        FacilityId = c.Int(),
                        PeriodId = c.Int(),
                        RPT_1921 = c.Int(),
                        RPT_1922 = c.Int(),
                        RPT_1923 = c.Int(),
                        RPT_1924 = c.Int(),
                        RPT_193 = c.Int(),
                        RPT_194_1_ = c.Double(),
                        RPT_194_2_ = c.Int(),
                        RPT_194_3_ = c.Int(),
                        RPT_194_4_ = c.Int(),
                        RPT_194_5_ = c.Int(),
                        RPT_194_6_ = c.Int(),
                        RPT_194_7_ = c.Int(),
                        RPT_194_8_ = c.Int(),
                        RPT_194_9_ = c.Int(),
                        RPT_194_10_ = c.Int(),
                        RPT_194_11_ = c.Int(),
                        RPT_194_12_ = c.Int(),
                        RPT_194_13_ = c.Int(),
                        RPT_2011 = c.Int(),
                        RPT_2012 = c.Int(),
                        RPT_2013 = c.Int(),
                        RPT_2014 = c.Int(),
                        RPT_202_1_ = c.Int(),
                        RPT_202_2_ = c.Int(),
                        RPT_202_3_ = c.Int(),
                        RPT_202_4_ = c.Int(),
                        RPT_202_5_ = c.Int(),
                        RPT_202_6_ = c.Int(),
                        RPT_202_7_ = c.Int(),
                        RPT_202_8_ = c.Int(),
                        RPT_202_9_ = c.Int(),
                        RPT_202_10_ = c.Int(),
                        RPT_202_11_ = c.Int(),
                        RPT_202_12_ = c.Int(),
                        RPT_202_13_ = c.Int(),
                        RPT_202_14_ = c.Int(),
                        RPT_202_15_ = c.Int(),
                        RPT_202_16_ = c.Int(),
                        RPT_202_17_ = c.Int(),
                        RPT_202_18_ = c.Int(),
                        RPT_202_19_ = c.Int(),
                        RPT_202_20_ = c.Int(),
                        RPT_202_21_ = c.Int(),
                        RPT_202_22_ = c.Int(),
                        RPT_2031 = c.Int(),
                        RPT_2032 = c.Int(),
                        RPT_2033 = c.Int(),
                        RPT_2034 = c.Int(),
                        RPT_2035 = c.Int(),
                        RPT_2036 = c.Int(),
                        RPT_2037 = c.Int(),
                        RPT_2038 = c.Int(),
                        RPT_2039 = c.Int(),
                        RPT_30_7_DAY_READMISSION = c.Int(),
                        RPT_2041 = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId)
                .ForeignKey("dbo.Periods", t => t.PeriodId)
                .Index(t => t.FacilityId)
                .Index(t => t.PeriodId);
            
        }
        
        /// <summary>
        /// Runs when migrating back to before this migration, reversing everything Up created.
        /// </summary>
        public override void Down()
        {
            // Each foreign key is identified by its dependent table, column and principal table,
            // so these arguments must match the pairs declared in Up.
            DropForeignKey("dbo.QuickCQIDatas", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.QuickCQIDatas", "FacilityId", "dbo.Facilities");
            // Indexes are identified by their column list, matching the single-column indexes
            // created in Up.
            DropIndex("dbo.QuickCQIDatas", new[] { "PeriodId" });
            DropIndex("dbo.QuickCQIDatas", new[] { "FacilityId" });
            // Dropping the table discards every stored row, so a rollback past this point loses
            // all QuickCQIDatas data.
            DropTable("dbo.QuickCQIDatas");
        }
    }
}
