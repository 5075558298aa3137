using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace DataSeeding.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class AuditableQueriesAndCategories : IMigrationMetadata
    { 
        private readonly ResourceManager Resources = new ResourceManager(typeof(AuditableQueriesAndCategories));
        
        string IMigrationMetadata.Id
        {
            get { return "201909120717166_AuditableQueriesAndCategories"; }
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
