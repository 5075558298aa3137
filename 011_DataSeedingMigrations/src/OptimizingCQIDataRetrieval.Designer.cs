namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class OptimizingCQIDataRetrieval : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OptimizingCQIDataRetrieval));
        
        string IMigrationMetadata.Id
        {
            get { return "201806271133116_OptimizingCQIDataRetrieval"; }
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
