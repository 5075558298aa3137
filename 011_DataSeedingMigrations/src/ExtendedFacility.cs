/*
 * Schema migration that links facilities to a new registration-status lookup table and adds two
 * nullable portal timestamps and a unique facility-number index. Down reverses Up step by step in
 * the opposite order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ExtendedFacility : DbMigration
    {
        public override void Up()
        {
            // Name is required and unique, so each status text can appear only once.
            CreateTable(
                "dbo.RegistrationStatus",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // The new columns are nullable, so rows already in Facilities stay valid without a
            // default value.
            AddColumn("dbo.Facilities", "RegistrationStatusId", c => c.Int());
            AddColumn("dbo.Facilities", "HFRPortalDateCreated", c => c.DateTime());
            AddColumn("dbo.Facilities", "HFRPortalDateUpdated", c => c.DateTime());
            // This index cannot be created if existing Facilities rows share a FacilityNumber.
            CreateIndex("dbo.Facilities", "FacilityNumber", unique: true);
            CreateIndex("dbo.Facilities", "RegistrationStatusId");
            // The foreign key comes last because it needs both the new table and the new column to
            // exist.
            AddForeignKey("dbo.Facilities", "RegistrationStatusId", "dbo.RegistrationStatus", "Id");
        }
        
        public override void Down()
        {
            // The foreign key is dropped first because the table it references is dropped last.
            DropForeignKey("dbo.Facilities", "RegistrationStatusId", "dbo.RegistrationStatus");
            DropIndex("dbo.RegistrationStatus", new[] { "Name" });
            DropIndex("dbo.Facilities", new[] { "RegistrationStatusId" });
            DropIndex("dbo.Facilities", new[] { "FacilityNumber" });
            DropColumn("dbo.Facilities", "HFRPortalDateUpdated");
            DropColumn("dbo.Facilities", "HFRPortalDateCreated");
            DropColumn("dbo.Facilities", "RegistrationStatusId");
            DropTable("dbo.RegistrationStatus");
        }
    }
}
