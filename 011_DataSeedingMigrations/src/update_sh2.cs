/*
 * Sets Definition_SHA512 on every queries row to a fixed placeholder, and Down is empty, so
 * rollback keeps those values.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class update_sh2 : DbMigration
    {
        public override void Up()
        {
            Sql("update queries set Definition_SHA512 ='not initialized'");
        }
        
        public override void Down()
        {
        }
    }
}
