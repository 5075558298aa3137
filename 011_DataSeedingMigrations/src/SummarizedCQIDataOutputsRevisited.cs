namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class SummarizedCQIDataOutputsRevisited : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SummarizedCQIDataOutputsRevisited));
        
        string IMigrationMetadata.Id
        {
            get { return "202012201256151_SummarizedCQIDataOutputsRevisited"; }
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
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "TaskResultsCQIDataId" });
            CreateIndex("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", unique: true);
        }
        
        public override void Down()
        {
            DropIndex("dbo.CQIDataSummarizedOutputs", new[] { "TaskResultsCQIDataId" });
            CreateIndex("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId");
        }
    }
}
