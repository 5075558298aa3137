/*
 * Adds required integer ReachedClients and UnreachedClients counts to TEPIndexClients; Down drops
 * them in reverse order.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class TEPIIndexClientsColumnsAdded : DbMigration
    {
        public override void Up()
        {
            // Targets the table created by TEPIndexClientsTable_Added, whose earlier Id makes EF
            // apply that migration first.
            AddColumn("dbo.TEPIndexClients", "ReachedClients", c => c.Int(nullable: false));
            AddColumn("dbo.TEPIndexClients", "UnreachedClients", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TEPIndexClients", "UnreachedClients");
            DropColumn("dbo.TEPIndexClients", "ReachedClients");
        }
    }
}
