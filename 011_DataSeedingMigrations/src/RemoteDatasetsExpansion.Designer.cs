namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class RemoteDatasetsExpansion : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoteDatasetsExpansion));
        
        string IMigrationMetadata.Id
        {
            get { return "201903190732097_RemoteDatasetsExpansion"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
