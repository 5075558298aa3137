namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class SummarizedCQIDataOutputsRevisitedExt : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SummarizedCQIDataOutputsRevisitedExt));
        
        string IMigrationMetadata.Id
        {
            get { return "202012210109163_SummarizedCQIDataOutputsRevisitedExt"; }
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
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.PendingSyncs");
        }
        
        public override void Down()
        {
            AddForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.PendingSyncs", "Id", cascadeDelete: true);
        }
    }
}
