namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed class CQIDataOrganizationExt : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CQIDataOrganizationExt));
        
        string IMigrationMetadata.Id
        {
            get { return "202005290325512_CQIDataOrganizationExt"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.CQIDatas", "AssociatedResourceId", c => c.String(maxLength: 250));
        }
        
        public override void Down()
        {
            DropColumn("dbo.CQIDatas", "AssociatedResourceId");
        }
    }
}
