namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class reportsubmisiontracking : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(reportsubmisiontracking));
        
        string IMigrationMetadata.Id
        {
            get { return "202305050933087_report-submision-tracking"; }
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
