/*
 * Entity Framework code-first migration that adds a CQIDatas table linked to Facilities and
 * Periods, and removes it again. Up creates the table with its keys and unique index in one fluent
 * chain. Down undoes that work in reverse order, so running Up then Down leaves the schema as it
 * was.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CQIDataOrganization : DbMigration
    {
        /// <summary>
        /// Only Id, FacilityId, PeriodId and DateGenerated are required. All numerator, denominator
        /// and PercentChange columns are nullable, and each text column is capped at 50 characters.
        /// </summary>
        public override void Up()
        {
            // The unique index covers FacilityId, PeriodId and DateGenerated in that column order,
            // so a second row with the same three values is rejected on insert. Both foreign keys
            // cascade: deleting a Facility or Period row also deletes its CQIDatas rows.
            CreateTable(
                "dbo.CQIDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Period1Numerator = c.Int(),
                        Period1Denominator = c.Int(),
                        Period2Numerator = c.Int(),
                        Period2Denominator = c.Int(),
                        PercentChange = c.Double(),
                        Period3Numerator = c.Int(),
                        Period3Denominator = c.Int(),
                        Period4Numerator = c.Int(),
                        Period4Denominator = c.Int(),
                        Period5Numerator = c.Int(),
                        Period5Denominator = c.Int(),
                        Period6Numerator = c.Int(),
                        Period6Denominator = c.Int(),
                        Period7Numerator = c.Int(),
                        Period7Denominator = c.Int(),
                        Period8Numerator = c.Int(),
                        Period8Denominator = c.Int(),
                        Period9Numerator = c.Int(),
                        Period9Denominator = c.Int(),
                        Period10Numerator = c.Int(),
                        Period10Denominator = c.Int(),
                        Period11Numerator = c.Int(),
                        Period11Denominator = c.Int(),
                        Period12Numerator = c.Int(),
                        Period12Denominator = c.Int(),
                        Period13Numerator = c.Int(),
                        Period13Denominator = c.Int(),
                        Period14Numerator = c.Int(),
                        Period14Denominator = c.Int(),
                        Comment = c.String(maxLength: 50),
                        PlannedAction1 = c.String(maxLength: 50),
                        PlannedAction2 = c.String(maxLength: 50),
                        PlannedAction3 = c.String(maxLength: 50),
                        FacilityId = c.Int(nullable: false),
                        PeriodId = c.Int(nullable: false),
                        DateGenerated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .ForeignKey("dbo.Periods", t => t.PeriodId, cascadeDelete: true)
                .Index(t => new { t.FacilityId, t.PeriodId, t.DateGenerated }, unique: true, name: "IX_DateGenerated_FacilityId_PeriodId");
            
        }
        
        /// <summary>
        /// The foreign keys and the index are removed before the table itself, mirroring the steps
        /// of Up.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.CQIDatas", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.CQIDatas", "FacilityId", "dbo.Facilities");
            // The index name must match the one given in Up, or this drop cannot find the index.
            DropIndex("dbo.CQIDatas", "IX_DateGenerated_FacilityId_PeriodId");
            DropTable("dbo.CQIDatas");
        }
    }
}
