/*
 * Makes no schema change; applying it only records its Id in the migration history.
 */
namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Run_Ones : DbMigration
    {
        public override void Up()
        {

        }
        
        public override void Down()
        {

        }
    }
}
