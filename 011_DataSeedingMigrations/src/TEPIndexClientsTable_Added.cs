/*
 * Creates the TEPIndexClients table, with an identity key, required facility, date and count
 * columns, and a cascading link to Facilities; Down removes it all.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TEPIndexClientsTable_Added : DbMigration
    {
        public override void Up()
        {
            // With cascadeDelete, deleting a Facilities row also deletes its TEPIndexClients rows;
            // the separate index on FacilityId backs the foreign key and lookups by facility.
            CreateTable(
                "dbo.TEPIndexClients",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FacilityId = c.Int(nullable: false),
                        Date = c.DateTime(nullable: false),
                        Uid = c.Int(nullable: false),
                        ReportedClients = c.Int(nullable: false),
                        TEPIIndex = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .Index(t => t.FacilityId);
        }
        
        public override void Down()
        {
            // The foreign key is removed first, then its index, so that no constraint still
            // depends on the table when it is dropped.
            DropForeignKey("dbo.TEPIndexClients", "FacilityId", "dbo.Facilities");
            DropIndex("dbo.TEPIndexClients", new[] { "FacilityId" });
            DropTable("dbo.TEPIndexClients");
        }
    }
}
