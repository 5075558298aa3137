namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class FacilityModeRegistrationComfirmation : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(FacilityModeRegistrationComfirmation));
        
        string IMigrationMetadata.Id
        {
            get { return "202007092025312_FacilityModeRegistrationComfirmation"; }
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
