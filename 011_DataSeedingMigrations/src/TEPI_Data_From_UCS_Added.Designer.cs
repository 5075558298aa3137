namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class TEPI_Data_From_UCS_Added : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TEPI_Data_From_UCS_Added));
        
        string IMigrationMetadata.Id
        {
            get { return "202402051044563_TEPI_Data_From_UCS_Added"; }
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
