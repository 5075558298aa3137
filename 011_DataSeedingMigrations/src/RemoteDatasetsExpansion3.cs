/*
 * Replaces the HFRCode text column on dbo.UploadedDatasets with a required FacilityId linked to
 * dbo.Facilities, and widens Connection and OriginalFilename from 1000 to 3000 characters. Down
 * restores HFRCode, removes the link and narrows both columns back.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoteDatasetsExpansion3 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UploadedDatasets", "FacilityId", c => c.Int(nullable: false));
            AlterColumn("dbo.UploadedDatasets", "Connection", c => c.String(nullable: false, maxLength: 3000));
            AlterColumn("dbo.UploadedDatasets", "OriginalFilename", c => c.String(nullable: false, maxLength: 3000));
            // The index on FacilityId is created before the foreign key that uses it, and Down
            // drops the key before the index.
            CreateIndex("dbo.UploadedDatasets", "FacilityId");
            // With cascadeDelete, deleting a facility also deletes its uploaded datasets.
            AddForeignKey("dbo.UploadedDatasets", "FacilityId", "dbo.Facilities", "Id", cascadeDelete: true);
            DropColumn("dbo.UploadedDatasets", "HFRCode");
        }
        
        public override void Down()
        {
            // HFRCode comes back without the values dropped in Up.
            AddColumn("dbo.UploadedDatasets", "HFRCode", c => c.String(nullable: false, maxLength: 50));
            DropForeignKey("dbo.UploadedDatasets", "FacilityId", "dbo.Facilities");
            DropIndex("dbo.UploadedDatasets", new[] { "FacilityId" });
            AlterColumn("dbo.UploadedDatasets", "OriginalFilename", c => c.String(nullable: false, maxLength: 1000));
            AlterColumn("dbo.UploadedDatasets", "Connection", c => c.String(nullable: false, maxLength: 1000));
            DropColumn("dbo.UploadedDatasets", "FacilityId");
        }
    }
}
