/*
 * Entity Framework 6 context for the DAC database. Each DbSet property exposes one entity table
 * for LINQ queries and change tracking, and DbContext.SaveChanges writes the tracked changes back.
 * The two constructors differ only in how the connection is found.
 */
using System.Data.Entity;
using DataModels.Models;
using DataModels.Models.Administration;
using DataModels.Models.Interoperability;
using DataModels.Models.Reporting;
using DataModels.Models.Sync;

namespace DataModels.Databases
{
    /// <summary>
    /// The DAC database. The parameterless form opens the connection string named DefaultConnection
    /// in the configuration file; the other form takes a connection string or "name=..." of its own.
    /// </summary>
    public class DACDbContext : DbContext
    {
        /// <summary>
        /// A single word passed to the base constructor is looked up first as a connection string
        /// name in the configuration file. If no entry exists, Entity Framework treats the word as
        /// a database name under its default connection factory.
        /// </summary>
        public DACDbContext()
            : base("DefaultConnection")
        {
        }

        /// <summary>
        /// A "name=X" value makes Entity Framework throw when the configuration file has no entry
        /// X. Any other value containing '=' is parsed as a full connection string.
        /// </summary>
        public DACDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        /// <summary>
        /// DbContext fills every DbSet property with a public setter when it is constructed, so
        /// none of these is null on a new context.
        /// </summary>
        public DbSet<ActiveUserSession> ActiveUserSessions { get; set; }
        public DbSet<ApplicationSetting> ApplicationSettings { get; set; }
        public DbSet<DatasetType> DatasetTypes { get; set; }
        public DbSet<ExecutableQueryType> ExecutableQueryTypes { get; set; }
        public DbSet<ExternalSystem> ExternalSystems { get; set; }
        public DbSet<ExternalSystemOrganizationUnit> ExternalSystemOrganizationUnits { get; set; }
        public DbSet<Facility> Facilities { get; set; }
        public DbSet<FacilityType> FacilityTypes { get; set; }
        public DbSet<FileType> FileTypes { get; set; }
        public DbSet<FundingAgency> FundingAgencies { get; set; }
        public DbSet<ImplementingPartner> ImplementingPartners { get; set; }
        /// <summary>
        /// A query on any set runs against the database only when it is enumerated. The entities it
        /// returns stay tracked by this context until the context is disposed.
        /// </summary>
        public DbSet<MonthlyExtractedData> MonthlyExtractedDatas { get; set; }
        /// <summary>
        /// This set keeps the singular type name, as RegistrationStatus does, so callers write
        /// context.OperationStatus rather than a plural.
        /// </summary>
        public DbSet<OperationStatus> OperationStatus { get; set; }
        public DbSet<OptimizedAgeGroup> OptimizedAgeGroups { get; set; }
        public DbSet<OptimizedDataScope> OptimizedDataScopes { get; set; }
        public DbSet<OptimizedIndicator> OptimizedIndicators { get; set; }
        public DbSet<OrganizationUnit> OrganizationUnits { get; set; }
        public DbSet<OrganizationUnitLevel> OrganizationUnitLevels { get; set; }
        public DbSet<OrganizationUnitPrioritization> OrganizationUnitPrioritizations { get; set; }
        public DbSet<Ownership> Ownerships { get; set; }
        public DbSet<PendingSync> PendingSyncs { get; set; }
        public DbSet<Period> Periods { get; set; }
        public DbSet<PeriodType> PeriodTypes { get; set; }
        public DbSet<QueryCategoryGroup> QueryCategoryGroups { get; set; }
        public DbSet<QueryGroup> QueryGroups { get; set; }
        public DbSet<QueryParameterDisplayOption> QueryParameterDisplayOptions { get; set; }
        public DbSet<QuickCQIData> QuickCQIDatas { get; set; }
        public DbSet<RegistrationStatus> RegistrationStatus { get; set; }
        public DbSet<ReportSubmission> ReportSubmissions { get; set; }
        public DbSet<RoutineTask> RoutineTasks { get; set; }
        public DbSet<RoutineTaskQuery> RoutineTaskQueries { get; set; }
        public DbSet<ScheduledTaskType> ScheduledTaskTypes { get; set; }
        public DbSet<TargetPlatform> TargetPlatforms { get; set; }
        public DbSet<TaskResultsCQIData> TaskResultsCQIDatas { get; set; }
        public DbSet<UpdatableComponent> UpdatableComponents { get; set; }
        public DbSet<UploadedFile> UploadedFiles { get; set; }
    }
}
