namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class TEPIndexClientsTable_Added : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TEPIndexClientsTable_Added));
        
        string IMigrationMetadata.Id
        {
            get { return "202403111153394_TEPIndexClientsTable_Added"; }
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
