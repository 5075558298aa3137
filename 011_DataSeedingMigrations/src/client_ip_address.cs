/*
 * Adds a nullable string column IpAdresses to dbo.BuildConfigurations, and Down drops it, losing
 * any values stored in it on rollback.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class client_ip_address : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BuildConfigurations", "IpAdresses", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.BuildConfigurations", "IpAdresses");
        }
    }
}
