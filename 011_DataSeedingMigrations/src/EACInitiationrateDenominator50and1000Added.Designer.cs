namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class EACInitiationrateDenominator50and1000Added : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EACInitiationrateDenominator50and1000Added));
        
        string IMigrationMetadata.Id
        {
            get { return "202311140907191_EAC Initiation rate Denominator 50 and 1000 Added"; }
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
