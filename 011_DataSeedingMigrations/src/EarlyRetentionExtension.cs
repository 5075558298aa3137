namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class EarlyRetentionExtension : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EarlyRetentionExtension));
        
        string IMigrationMetadata.Id
        {
            get { return "202010082148300_EarlyRetentionExtension"; }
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
            AddColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Num", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Num_Peds", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Denom", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Denom_Peds", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Num", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Num_Peds", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Denom", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Denom_Peds", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "EarlyRetention_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EarlyRetention_Num");
        }
    }
}
