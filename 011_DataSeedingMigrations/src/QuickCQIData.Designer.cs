namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class QuickCQIData : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(QuickCQIData));
        
        string IMigrationMetadata.Id
        {
            get { return "202104281036249_QuickCQIData"; }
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
