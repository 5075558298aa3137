namespace DataSeeding.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Initialization : DbMigration, IMigrationMetadata
    {
        public override void Down()
        {
            DropForeignKey("dbo.AspNetUserRoles", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserRoles", "RoleId", "dbo.AspNetRoles");
            DropForeignKey("dbo.UserProfiles", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.UserProfiles", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.UserProfiles", "OrganizationUnitLevelId", "dbo.OrganizationUnitLevels");
            DropForeignKey("dbo.UserProfiles", "LastSelectedDistrictId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.UserProfiles", "ImplementingPartnerId", "dbo.ImplementingPartners");
            DropForeignKey("dbo.AspNetUserClaims", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserLogins", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.UserRole1", "Role_Id", "dbo.AspNetRoles");
            DropForeignKey("dbo.UserRole1", "User_Id", "dbo.AspNetUsers");
            DropForeignKey("dbo.Reports", "QueryId", "dbo.Queries");
            DropForeignKey("dbo.QueryCategoryQueries", "Query_Id", "dbo.Queries");
            DropForeignKey("dbo.QueryCategoryQueries", "QueryCategory_Id", "dbo.QueryCategories");
            DropForeignKey("dbo.QueryParameters", "QueryParameterDisplayOptionId", "dbo.QueryParameterDisplayOptions");
            DropForeignKey("dbo.QueryParameters", "QueryId", "dbo.Queries");
            DropForeignKey("dbo.Periods", "PeriodTypeId", "dbo.PeriodTypes");
            DropForeignKey("dbo.Facilities", "ZoneId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.Facilities", "WardId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.Facilities", "VillageStreetId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.Facilities", "RegionId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.Facilities", "OwnershipId", "dbo.Ownerships");
            DropForeignKey("dbo.Facilities", "OrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.Facilities", "OperationStatusId", "dbo.OperationStatus");
            DropForeignKey("dbo.Facilities", "FacilityTypeId", "dbo.FacilityTypes");
            DropForeignKey("dbo.FacilityNames", "FacilityId", "dbo.Facilities");
            DropForeignKey("dbo.Facilities", "DistrictId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.Facilities", "CouncilId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.ImplementingPartnerOrganizationUnits", "OrganizationUnit_Id", "dbo.OrganizationUnits");
            DropForeignKey("dbo.ImplementingPartnerOrganizationUnits", "ImplementingPartner_Id", "dbo.ImplementingPartners");
            DropForeignKey("dbo.ImplementingPartners", "FundingAgencyId", "dbo.FundingAgencies");
            DropForeignKey("dbo.OrganizationUnits", "ParentOrganizationUnitId", "dbo.OrganizationUnits");
            DropForeignKey("dbo.OrganizationUnits", "OrganizationUnitLevelId", "dbo.OrganizationUnitLevels");
            DropIndex("dbo.UserRole1", new[] { "Role_Id" });
            DropIndex("dbo.UserRole1", new[] { "User_Id" });
            DropIndex("dbo.QueryCategoryQueries", new[] { "Query_Id" });
            DropIndex("dbo.QueryCategoryQueries", new[] { "QueryCategory_Id" });
            DropIndex("dbo.ImplementingPartnerOrganizationUnits", new[] { "OrganizationUnit_Id" });
            DropIndex("dbo.ImplementingPartnerOrganizationUnits", new[] { "ImplementingPartner_Id" });
            DropIndex("dbo.AspNetUserRoles", new[] { "RoleId" });
            DropIndex("dbo.AspNetUserRoles", new[] { "UserId" });
            DropIndex("dbo.UserProfiles", new[] { "LastSelectedDistrictId" });
            DropIndex("dbo.UserProfiles", new[] { "UserId" });
            DropIndex("dbo.UserProfiles", new[] { "OrganizationUnitId" });
            DropIndex("dbo.UserProfiles", new[] { "OrganizationUnitLevelId" });
            DropIndex("dbo.UserProfiles", new[] { "ImplementingPartnerId" });
            DropIndex("dbo.AspNetUserClaims", new[] { "UserId" });
            DropIndex("dbo.AspNetUserLogins", new[] { "UserId" });
            DropIndex("dbo.AspNetUsers", "UserNameIndex");
            DropIndex("dbo.AspNetRoles", "RoleNameIndex");
            DropIndex("dbo.Reports", new[] { "Name" });
            DropIndex("dbo.Reports", new[] { "QueryId" });
            DropIndex("dbo.QueryCategories", new[] { "Name" });
            DropIndex("dbo.QueryParameterDisplayOptions", new[] { "Name" });
            DropIndex("dbo.QueryParameters", new[] { "QueryParameterDisplayOptionId" });
            DropIndex("dbo.QueryParameters", new[] { "QueryId" });
            DropIndex("dbo.Queries", new[] { "Name" });
            DropIndex("dbo.PeriodTypes", new[] { "Name" });
            DropIndex("dbo.Periods", new[] { "PeriodTypeId", "StartDate", "EndDate" });
            DropIndex("dbo.FileTypes", new[] { "Name" });
            DropIndex("dbo.FileTypes", new[] { "Extension" });
            DropIndex("dbo.Ownerships", new[] { "Name" });
            DropIndex("dbo.OperationStatus", new[] { "Name" });
            DropIndex("dbo.FacilityTypes", new[] { "Name" });
            DropIndex("dbo.FacilityNames", new[] { "Name", "FacilityId" });
            DropIndex("dbo.FundingAgencies", new[] { "Name" });
            DropIndex("dbo.ImplementingPartners", new[] { "Name" });
            DropIndex("dbo.ImplementingPartners", new[] { "FundingAgencyId" });
            DropIndex("dbo.OrganizationUnitLevels", new[] { "Name" });
            DropIndex("dbo.OrganizationUnits", new[] { "OrganizationUnitLevelId" });
            DropIndex("dbo.OrganizationUnits", new[] { "Name", "ParentOrganizationUnitId" });
            DropIndex("dbo.Facilities", new[] { "OwnershipId" });
            DropIndex("dbo.Facilities", new[] { "OperationStatusId" });
            DropIndex("dbo.Facilities", new[] { "FacilityTypeId" });
            DropIndex("dbo.Facilities", new[] { "VillageStreetId" });
            DropIndex("dbo.Facilities", new[] { "WardId" });
            DropIndex("dbo.Facilities", new[] { "CouncilId" });
            DropIndex("dbo.Facilities", new[] { "DistrictId" });
            DropIndex("dbo.Facilities", new[] { "RegionId" });
            DropIndex("dbo.Facilities", new[] { "ZoneId" });
            DropIndex("dbo.Facilities", new[] { "OrganizationUnitId" });
            DropTable("dbo.UserRole1");
            DropTable("dbo.QueryCategoryQueries");
            DropTable("dbo.ImplementingPartnerOrganizationUnits");
            DropTable("dbo.AspNetUserRoles");
            DropTable("dbo.UserProfiles");
            DropTable("dbo.AspNetUserClaims");
            DropTable("dbo.AspNetUserLogins");
            DropTable("dbo.AspNetUsers");
            DropTable("dbo.AspNetRoles");
            DropTable("dbo.Reports");
            DropTable("dbo.QueryCategories");
            DropTable("dbo.QueryParameterDisplayOptions");
            DropTable("dbo.QueryParameters");
            DropTable("dbo.Queries");
            DropTable("dbo.PeriodTypes");
            DropTable("dbo.Periods");
            DropTable("dbo.FileTypes");
            DropTable("dbo.Ownerships");
            DropTable("dbo.OperationStatus");
            DropTable("dbo.FacilityTypes");
            DropTable("dbo.FacilityNames");
            DropTable("dbo.FundingAgencies");
            DropTable("dbo.ImplementingPartners");
            DropTable("dbo.OrganizationUnitLevels");
            DropTable("dbo.OrganizationUnits");
            DropTable("dbo.Facilities");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201807060717235_Initialization"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(Initialization));
    }
}
