/*
 * Schema migration that adds a nullable opened date and five nullable boolean power-source flags
 * to Facilities. Down drops the same six columns in reverse order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ExtendedFacilityEx : DbMigration
    {
        public override void Up()
        {
            // Each column is nullable, so existing rows get NULL and need no default.
            AddColumn("dbo.Facilities", "HFRPortalDateOpened", c => c.DateTime());
            AddColumn("dbo.Facilities", "NationalGrid", c => c.Boolean());
            AddColumn("dbo.Facilities", "Generator", c => c.Boolean());
            AddColumn("dbo.Facilities", "SolorPanels", c => c.Boolean());
            AddColumn("dbo.Facilities", "NoElectricity", c => c.Boolean());
            AddColumn("dbo.Facilities", "Other", c => c.Boolean());
        }
        
        public override void Down()
        {
            // Dropping these columns deletes any data stored in them, and a later Up recreates
            // them empty.
            DropColumn("dbo.Facilities", "Other");
            DropColumn("dbo.Facilities", "NoElectricity");
            DropColumn("dbo.Facilities", "SolorPanels");
            DropColumn("dbo.Facilities", "Generator");
            DropColumn("dbo.Facilities", "NationalGrid");
            DropColumn("dbo.Facilities", "HFRPortalDateOpened");
        }
    }
}
