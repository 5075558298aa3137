namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class StubbornBehaviour : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(StubbornBehaviour));
        
        string IMigrationMetadata.Id
        {
            get { return "202012210112228_StubbornBehaviour"; }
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
            AddForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.TaskResultsCQIDatas", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.CQIDataSummarizedOutputs", "TaskResultsCQIDataId", "dbo.TaskResultsCQIDatas");
        }
    }
}
