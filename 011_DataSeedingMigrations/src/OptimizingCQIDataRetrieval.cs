namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class OptimizingCQIDataRetrieval : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OptimizingCQIDataRetrieval));

        string IMigrationMetadata.Id
        {
            get { return "202108052046384_OptimizingCQIDataRetrieval"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.OptimizedCQIDatas_", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.OptimizedCQIDatas_", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.OptimizedCQIDatas_", "OptimizedDataScopeId", "dbo.OptimizedDataScopes");
            DropForeignKey("dbo.OptimizedCQIDatas", "PeriodId", "dbo.Periods");
            DropForeignKey("dbo.OptimizedCQIDatas", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.OptimizedCQIDatas", "OptimizedDataScopeId", "dbo.OptimizedDataScopes");
            DropIndex("dbo.OptimizedIndicators", new[] { "Name" });
            DropIndex("dbo.OptimizedCQIDatas_", new[] { "OrganizationUnitId" });
            DropIndex("dbo.OptimizedCQIDatas_", new[] { "PeriodId" });
            DropIndex("dbo.OptimizedCQIDatas_", new[] { "OptimizedDataScopeId" });
            DropIndex("dbo.OptimizedDataScopes", new[] { "Name" });
            DropIndex("dbo.OptimizedCQIDatas", new[] { "OrganizationUnitId" });
            DropIndex("dbo.OptimizedCQIDatas", new[] { "PeriodId" });
            DropIndex("dbo.OptimizedCQIDatas", new[] { "OptimizedDataScopeId" });
            DropIndex("dbo.OptimizedAgeGroups", new[] { "Name" });
            DropColumn("dbo.TaskResultsCQIDatas", "EID12Months_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EID12Months_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "EID2Months_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "EID2Months_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "_12moRet_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "DeathRate_Num");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Denom_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Denom");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Num_Peds");
            DropColumn("dbo.TaskResultsCQIDatas", "TransferRate_Num");
            DropColumn("dbo.QuickCQIDatas", "EID12Months_Denom");
            DropColumn("dbo.QuickCQIDatas", "EID12Months_Num");
            DropColumn("dbo.QuickCQIDatas", "EID2Months_Denom");
            DropColumn("dbo.QuickCQIDatas", "EID2Months_Num");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Denom_Peds");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Denom");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Num_Peds");
            DropColumn("dbo.QuickCQIDatas", "_12moRet_Num");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Denom_Peds");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Denom");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Num_Peds");
            DropColumn("dbo.QuickCQIDatas", "DeathRate_Num");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Denom_Peds");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Denom");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Num_Peds");
            DropColumn("dbo.QuickCQIDatas", "TransferRate_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID12Months_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID12Months_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID2Months_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "EID2Months_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "_12moRet_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "DeathRate_Num");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Denom_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Denom");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Num_Peds");
            DropColumn("dbo.CQIDataSummarizedOutputs", "TransferRate_Num");
            DropTable("dbo.OptimizedIndicators");
            DropTable("dbo.OptimizedCQIDatas_");
            DropTable("dbo.OptimizedDataScopes");
            DropTable("dbo.OptimizedCQIDatas");
            DropTable("dbo.OptimizedAgeGroups");
        }
    }
}
