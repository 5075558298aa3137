/*
 * Makes dbo.Queries.Definition_SHA512 required and relaxes Definition to nullable, and Down
 * reverses both changes.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class set_sha512_not_null : DbMigration
    {
        public override void Up()
        {
            // This fails if any row still holds NULL here, so existing rows must be filled first,
            // as the placeholder update in update_sh2 does.
            AlterColumn("dbo.Queries", "Definition_SHA512", c => c.String(nullable: false));
            AlterColumn("dbo.Queries", "Definition", c => c.String());
        }
        
        public override void Down()
        {
            // Restoring NOT NULL fails if any row has a NULL Definition.
            AlterColumn("dbo.Queries", "Definition", c => c.String(nullable: false));
            AlterColumn("dbo.Queries", "Definition_SHA512", c => c.String());
        }
    }
}
