namespace DataSeeding.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class OptimizingCQIDataRetrieval2 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(OptimizingCQIDataRetrieval2));
        
        string IMigrationMetadata.Id
        {
            get { return "202509011959269_OptimizingCQIDataRetrieval"; }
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
            CreateTable(
                "dbo.CriteriaAudits",
                c => new
                    {
                        audit_code_no = c.Int(nullable: false, identity: true),
                        audit_color_code = c.String(maxLength: 3000),
                        audit_color_name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.audit_code_no);
        }
        
        public override void Down()
        {
            DropTable("dbo.CriteriaAudits");
        }
    }
}
