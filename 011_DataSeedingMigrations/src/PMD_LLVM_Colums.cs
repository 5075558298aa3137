namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class PMD_LLVM_Colums : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PMD_LLVM_Colums));
        
        string IMigrationMetadata.Id
        {
            get { return "202211170912108_PMD_LLVM_Colums"; }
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
            AddColumn("dbo.CQIDatas", "VLLessThan50", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDatas", "VLUndetected", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "VLLessThan50", c => c.Int(nullable: false));
            AddColumn("dbo.CQIDataSummarizedOutputs", "VLUndetected", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "VLLessThan50", c => c.Int(nullable: false));
            AddColumn("dbo.QuickCQIDatas", "VLUndetected", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VLLessThan50", c => c.Int(nullable: false));
            AddColumn("dbo.TaskResultsCQIDatas", "VLUndetected", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TaskResultsCQIDatas", "VLUndetected");
            DropColumn("dbo.TaskResultsCQIDatas", "VLLessThan50");
            DropColumn("dbo.QuickCQIDatas", "VLUndetected");
            DropColumn("dbo.QuickCQIDatas", "VLLessThan50");
            DropColumn("dbo.CQIDataSummarizedOutputs", "VLUndetected");
            DropColumn("dbo.CQIDataSummarizedOutputs", "VLLessThan50");
            DropColumn("dbo.CQIDatas", "VLUndetected");
            DropColumn("dbo.CQIDatas", "VLLessThan50");
        }
    }
}
