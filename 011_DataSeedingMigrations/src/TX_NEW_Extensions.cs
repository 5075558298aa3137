namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class TX_NEW_Extensions : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TX_NEW_Extensions));
        
        string IMigrationMetadata.Id
        {
            get { return "202010230704130_TX_NEW_Extensions"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.CQIDataSummarizedOutputs", "TX_NEW_FemaleAdults", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "TX_NEW_MaleAdults", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "TX_NEW_FemaleAdults", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "TX_NEW_MaleAdults", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TaskResultsCQIDatas", "TX_NEW_MaleAdults");
            DropColumn("dbo.TaskResultsCQIDatas", "TX_NEW_FemaleAdults");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TX_NEW_MaleAdults");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TX_NEW_FemaleAdults");
        }
    }
}
