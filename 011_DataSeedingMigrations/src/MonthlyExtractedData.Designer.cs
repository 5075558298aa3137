namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class MonthlyExtractedData : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MonthlyExtractedData));
        
        string IMigrationMetadata.Id
        {
            get { return "202001302352006_MonthlyExtractedData"; }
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
