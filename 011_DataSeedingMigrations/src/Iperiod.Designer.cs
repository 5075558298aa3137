namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Iperiod : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Iperiod));
        
        string IMigrationMetadata.Id
        {
            get { return "202403280355045_Iperiod"; }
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
