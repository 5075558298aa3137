    namespace DataSeeding.Migrations
    {
        using System.CodeDom.Compiler;
        using System.Data.Entity.Migrations;
        using System.Data.Entity.Migrations.Infrastructure;
        using System.Resources;
        
        [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
        public sealed partial class MonthlyExtractedDataWithBinaryData : IMigrationMetadata
        {
            private readonly ResourceManager Resources = new ResourceManager(typeof(MonthlyExtractedDataWithBinaryData));
            
            string IMigrationMetadata.Id
            {
                get { return "202002040635401_MonthlyExtractedDataWithBinaryData"; }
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
