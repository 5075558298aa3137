namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class AnotherStubbornBehaviour : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AnotherStubbornBehaviour));
        
        string IMigrationMetadata.Id
        {
            get { return "202012211630013_AnotherStubbornBehaviour"; }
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
            DropIndex("dbo.TaskResultsCQIDatas", new[] { "TaskResultsMetadataId" });
            CreateIndex("dbo.TaskResultsCQIDatas", "TaskResultsMetadataId", unique: true);
        }
        
        public override void Down()
        {
            DropIndex("dbo.TaskResultsCQIDatas", new[] { "TaskResultsMetadataId" });
            CreateIndex("dbo.TaskResultsCQIDatas", "TaskResultsMetadataId");
        }
    }
}
