namespace DataSeeding.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;

    public sealed partial class Initialization : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Builds the initial schema. Keys marked cascadeDelete remove dependent rows. Every other
        /// foreign key has no delete action, so SQL Server rejects deleting a row that is still
        /// referenced.
        /// </summary>
        public override void Up()
        {
            // Seven keys point at OrganizationUnits, and only OrganizationUnitId cascades. If a
            // second one cascaded, SQL Server would see multiple cascade paths from
            // OrganizationUnits to Facilities and refuse to create the key. Deleting a unit still
            // named in a Zone through VillageStreet column fails.
            CreateTable(
                "dbo.Facilities",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FacilityNumber = c.String(nullable: false, maxLength: 50),
                        FacilityName = c.String(nullable: false, maxLength: 250),
                        CommonName = c.String(maxLength: 250),
                        RegistrationNumber = c.String(maxLength: 50),
                        TELBEZONumber = c.String(maxLength: 50),
                        Latitude = c.Double(),
                        Longitude = c.Double(),
                        LastSynchronizationDate = c.DateTime(),
                        ZoneId = c.Int(),
                        RegionId = c.Int(),
                        DistrictId = c.Int(),
                        CouncilId = c.Int(),
                        WardId = c.Int(),
                        VillageStreetId = c.Int(),
                        OrganizationUnitId = c.Int(nullable: false),
                        FacilityTypeId = c.Int(nullable: false),
                        OperationStatusId = c.Int(nullable: false),
                        OwnershipId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OrganizationUnits", t => t.CouncilId)
                .ForeignKey("dbo.OrganizationUnits", t => t.DistrictId)
                .ForeignKey("dbo.FacilityTypes", t => t.FacilityTypeId, cascadeDelete: true)
                .ForeignKey("dbo.OperationStatus", t => t.OperationStatusId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnitId, cascadeDelete: true)
                .ForeignKey("dbo.Ownerships", t => t.OwnershipId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.RegionId)
                .ForeignKey("dbo.OrganizationUnits", t => t.VillageStreetId)
                .ForeignKey("dbo.OrganizationUnits", t => t.WardId)
                .ForeignKey("dbo.OrganizationUnits", t => t.ZoneId)
                .Index(t => t.ZoneId)
                .Index(t => t.RegionId)
                .Index(t => t.DistrictId)
                .Index(t => t.CouncilId)
                .Index(t => t.WardId)
                .Index(t => t.VillageStreetId)
                .Index(t => t.OrganizationUnitId)
                .Index(t => t.FacilityTypeId)
                .Index(t => t.OperationStatusId)
                .Index(t => t.OwnershipId);
            
            // ParentOrganizationUnitId cannot cascade, because SQL Server refuses a cascading key
            // from a table to itself. The unique index allows each name once per parent, so a name
            // may recur under different parents. SQL Server treats NULLs as equal in a unique
            // index, so units without a parent also need distinct names.
            CreateTable(
                "dbo.OrganizationUnits",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 500),
                        ParentOrganizationUnitId = c.Int(),
                        OrganizationUnitLevelId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OrganizationUnitLevels", t => t.OrganizationUnitLevelId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.ParentOrganizationUnitId)
                .Index(t => new { t.Name, t.ParentOrganizationUnitId }, unique: true, name: "IX_Name_ParentOrganizationUnitId")
                .Index(t => t.OrganizationUnitLevelId);
            
            // Deleting a level cascades to its units, and from them to facilities whose
            // OrganizationUnitId points there. It fails while the level or any of those units is
            // still referenced through a non-cascading key, such as a child unit's parent link or
            // a UserProfiles column.
            CreateTable(
                "dbo.OrganizationUnitLevels",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // FundingAgencyId is optional and does not cascade, so a funding agency cannot be
            // deleted while a partner points at it. Deleting a partner removes its UserProfiles
            // rows and its unit links.
            CreateTable(
                "dbo.ImplementingPartners",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                        IsSystemCustodian = c.Boolean(nullable: false),
                        IsFundingAgency = c.Boolean(),
                        FundingAgencyId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.FundingAgencies", t => t.FundingAgencyId)
                .Index(t => t.Name, unique: true)
                .Index(t => t.FundingAgencyId);
            
            CreateTable(
                "dbo.FundingAgencies",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // A facility can carry several names, but not the same one twice, and the rows go when
            // the facility is deleted.
            CreateTable(
                "dbo.FacilityNames",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        FacilityId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Facilities", t => t.FacilityId, cascadeDelete: true)
                .Index(t => new { t.Name, t.FacilityId }, unique: true);
            
            // Deleting a facility type deletes its facilities and, through them, their
            // FacilityNames rows. OperationStatus and Ownerships below behave the same way.
            CreateTable(
                "dbo.FacilityTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.OperationStatus",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.Ownerships",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // Name and Extension are each unique, so an extension maps to exactly one file type.
            CreateTable(
                "dbo.FileTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Extension = c.String(nullable: false, maxLength: 50),
                        MimeType = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true)
                .Index(t => t.Extension, unique: true);
            
            // One period per type and date range; the same range may exist under another type.
            // Deleting a period type deletes its periods.
            CreateTable(
                "dbo.Periods",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PeriodTypeId = c.Int(nullable: false),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PeriodTypes", t => t.PeriodTypeId, cascadeDelete: true)
                .Index(t => new { t.PeriodTypeId, t.StartDate, t.EndDate }, unique: true, name: "IX_PeriodTypeId_StartDate_EndDate");
            
            CreateTable(
                "dbo.PeriodTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // Definition has no maxLength, so it maps to an unbounded string column.
            CreateTable(
                "dbo.Queries",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                        Definition = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // Parameters belong to one query and go with it. Deleting a display option also
            // deletes every parameter that uses it.
            CreateTable(
                "dbo.QueryParameters",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                        InternalName = c.String(nullable: false, maxLength: 250),
                        DataType = c.String(maxLength: 2000),
                        DataTypeMetadata = c.String(maxLength: 2000),
                        QueryId = c.Int(nullable: false),
                        QueryParameterDisplayOptionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Queries", t => t.QueryId, cascadeDelete: true)
                .ForeignKey("dbo.QueryParameterDisplayOptions", t => t.QueryParameterDisplayOptionId, cascadeDelete: true)
                .Index(t => t.QueryId)
                .Index(t => t.QueryParameterDisplayOptionId);
            
            CreateTable(
                "dbo.QueryParameterDisplayOptions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "dbo.QueryCategories",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // QueryId is optional and does not cascade. A report may exist without a query, and a
            // query cannot be deleted while a report still uses it.
            CreateTable(
                "dbo.Reports",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        QueryId = c.Int(),
                        Name = c.String(nullable: false, maxLength: 250),
                        Description = c.String(maxLength: 3000),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Queries", t => t.QueryId)
                .Index(t => t.QueryId)
                .Index(t => t.Name, unique: true);
            
            // Role and user keys are strings of up to 128 characters. Columns that reference them,
            // such as UserProfiles.UserId, keep that length so the foreign key types match.
            CreateTable(
                "dbo.AspNetRoles",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        Name = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true, name: "RoleNameIndex");
            
            CreateTable(
                "dbo.AspNetUsers",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        UserName = c.String(nullable: false, maxLength: 256),
                        Identifier = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.UserName, unique: true, name: "UserNameIndex");
            
            // The key spans provider, provider key and user, so the same provider and key pair is
            // stored at most once per user.
            CreateTable(
                "dbo.AspNetUserLogins",
                c => new
                    {
                        LoginProvider = c.String(nullable: false, maxLength: 128),
                        ProviderKey = c.String(nullable: false, maxLength: 128),
                        UserId = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.LoginProvider, t.ProviderKey, t.UserId })
                .ForeignKey("dbo.AspNetUsers", t => t.UserId, cascadeDelete: true)
                .Index(t => t.UserId);
            
            CreateTable(
                "dbo.AspNetUserClaims",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserId = c.String(nullable: false, maxLength: 128),
                        ClaimType = c.String(),
                        ClaimValue = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId, cascadeDelete: true)
                .Index(t => t.UserId);
            
            // Only ImplementingPartnerId is required and cascades. UserId is optional, so a
            // profile can exist without an account, and a user cannot be deleted while a profile
            // still points at it.
            CreateTable(
                "dbo.UserProfiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ImplementingPartnerId = c.Int(nullable: false),
                        OrganizationUnitLevelId = c.Int(),
                        OrganizationUnitId = c.Int(),
                        UserId = c.String(maxLength: 128),
                        LastSelectedDistrictId = c.Int(),
                        Deleted = c.Boolean(nullable: false),
                        EnableHistoricData = c.Boolean(),
                        NamePrefix = c.String(maxLength: 50),
                        FirstName = c.String(nullable: false, maxLength: 256),
                        LastName = c.String(nullable: false, maxLength: 256),
                        NameSuffix = c.String(maxLength: 50),
                        Email = c.String(nullable: false, maxLength: 256),
                        PhoneNumber = c.String(nullable: false, maxLength: 256),
                        Designation = c.String(nullable: false, maxLength: 256),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ImplementingPartners", t => t.ImplementingPartnerId, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.LastSelectedDistrictId)
                .ForeignKey("dbo.OrganizationUnitLevels", t => t.OrganizationUnitLevelId)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnitId)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => t.ImplementingPartnerId)
                .Index(t => t.OrganizationUnitLevelId)
                .Index(t => t.OrganizationUnitId)
                .Index(t => t.UserId)
                .Index(t => t.LastSelectedDistrictId);
            
            // The composite key allows each user-role pair once, and the row goes when either side
            // is deleted.
            CreateTable(
                "dbo.AspNetUserRoles",
                c => new
                    {
                        UserId = c.String(nullable: false, maxLength: 128),
                        RoleId = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.UserId, t.RoleId })
                .ForeignKey("dbo.AspNetRoles", t => t.RoleId, cascadeDelete: true)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId, cascadeDelete: true)
                .Index(t => t.UserId)
                .Index(t => t.RoleId);
            
            // Many-to-many link between partners and units. The composite key stops duplicate
            // pairs, and deleting either side removes the link.
            CreateTable(
                "dbo.ImplementingPartnerOrganizationUnits",
                c => new
                    {
                        ImplementingPartner_Id = c.Int(nullable: false),
                        OrganizationUnit_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ImplementingPartner_Id, t.OrganizationUnit_Id })
                .ForeignKey("dbo.ImplementingPartners", t => t.ImplementingPartner_Id, cascadeDelete: true)
                .ForeignKey("dbo.OrganizationUnits", t => t.OrganizationUnit_Id, cascadeDelete: true)
                .Index(t => t.ImplementingPartner_Id)
                .Index(t => t.OrganizationUnit_Id);
            
            // Many-to-many link between categories and queries. A query may sit in several
            // categories, each pair once.
            CreateTable(
                "dbo.QueryCategoryQueries",
                c => new
                    {
                        QueryCategory_Id = c.Int(nullable: false),
                        Query_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.QueryCategory_Id, t.Query_Id })
                .ForeignKey("dbo.QueryCategories", t => t.QueryCategory_Id, cascadeDelete: true)
                .ForeignKey("dbo.Queries", t => t.Query_Id, cascadeDelete: true)
                .Index(t => t.QueryCategory_Id)
                .Index(t => t.Query_Id);
            
            // Holds user-role pairs separately from AspNetUserRoles, so a row in one table does
            // not appear in the other. Each pair appears once and goes when either side is
            // deleted.
            CreateTable(
                "dbo.UserRole1",
                c => new
                    {
                        User_Id = c.String(nullable: false, maxLength: 128),
                        Role_Id = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.User_Id, t.Role_Id })
                .ForeignKey("dbo.AspNetUsers", t => t.User_Id, cascadeDelete: true)
                .ForeignKey("dbo.AspNetRoles", t => t.Role_Id, cascadeDelete: true)
                .Index(t => t.User_Id)
                .Index(t => t.Role_Id);
            
        }
    }
}
