/*
 * Fills the lookup tables of the database with fixed reference rows each time Entity Framework
 * migrations run. Seed stores the context it receives in a field and then calls one helper per
 * lookup table. Each helper passes its rows to AddOrUpdate, keyed on a natural column such as Name
 * or Extension, so a rerun updates matching rows instead of inserting copies. Some helpers list
 * their rows inline, and others take them from static methods on the entity classes. The helpers
 * never save anything themselves; the migrations framework commits the staged changes after Seed
 * returns.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;
using DataModels;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Interoperability;
using DataModels.Models.Reporting;
using DataModels.Models.Sync;

// ReSharper disable once CheckNamespace
namespace DataSeeding.Migrations
{
    /// <summary>
    /// Migrations configuration for the context. The framework calls Seed after migrating the
    /// database to the latest version, so every row here must tolerate being applied to a database
    /// that already holds it.
    /// </summary>
    public sealed class Configuration : DbMigrationsConfiguration<DACDbContext>
    {
        /// <summary>
        /// Shared by every Seed helper. It stays null until Seed assigns it, so the helpers only
        /// work when called from within Seed.
        /// </summary>
        private DACDbContext context;

        public Configuration()
        {
            // With automatic migrations off, model changes reach the schema only through explicit
            // migration classes. A model that has drifted from the last migration is reported as
            // pending changes rather than applied.
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(DACDbContext context)
        {
            // Assigned before any helper runs, because each helper reads this field rather than
            // taking the context as a parameter.
            this.context = context;
            // Each helper matches rows only against its own table's key column. A new lookup table
            // therefore needs its own helper and a call added to this sequence.
            SeedPeriodTypes();
            SeedFileTypes();
            SeedExternalSystems();
            SeedQueryParameterDisplayOptions();
            SeedFundingAgencies();
            SeedDefaultImplementingPartners();
            SeedQueryAndCategoryGroups();
            SeedTargetPlatforms();
            SeedScheduledTaskTypes();
            SeedUpdatableComponents();
            SeedRegistrationStatuses();
            SeedDatasetTypes();
            SeedExecutableQueryTypes();
            SeedOptimizedAgeGroups();
            SeedOptimizedDataScores();
            SeedOptimizedIndicators();
        }


        private void SeedPeriodTypes()
        {
            // Matched on Name. On an empty table all ten rows are inserted, and on a rerun each
            // row with the same Name is updated. Renaming an entry here inserts a new row and
            // leaves the old one in place, because AddOrUpdate never deletes.
            context.PeriodTypes.AddOrUpdate(t => t.Name,
                new PeriodType {Name = "SECONDLY"},
                new PeriodType {Name = "MINUTELY"},
                new PeriodType {Name = "HOURLY"},
                new PeriodType {Name = "DAILY"},
                new PeriodType {Name = "WEEKLY"},
                new PeriodType {Name = "MONTHLY"},
                new PeriodType {Name = "QUARTERLY"},
                new PeriodType {Name = "SIXMONTHLY"},
                new PeriodType {Name = "NINEMONTHLY"},
                new PeriodType {Name = "YEARLY"}
            );
        }


        private void SeedFileTypes()
        {
            // The rows come from the entity class, so adding a type to that known list is enough
            // for it to appear after the next seed.
            FileType[] fileTypes = FileType.GetKnownTypes();
            // Keyed on Extension rather than Name. If the table already holds more than one row
            // with a given extension, AddOrUpdate throws instead of choosing one.
            context.FileTypes.AddOrUpdate(f => f.Extension, fileTypes);
        }

        private void SeedRegistrationStatuses()
        {
            RegistrationStatus[] statuses = RegistrationStatus.GetKnownRegistrationStatuses();
            // Keyed on Name. Statuses later dropped from the known list remain in the table, since
            // nothing here removes rows.
            context.RegistrationStatus.AddOrUpdate(r => r.Name, statuses);
        }

        private void SeedUpdatableComponents()
        {
            UpdatableComponent[] components = UpdatableComponent.GetKnownUpdatableComponents();
            // Keyed on Name, with the rows supplied by the entity class like file types and
            // registration statuses.
            context.UpdatableComponents.AddOrUpdate(f => f.Name, components);
        }

        private void SeedQueryParameterDisplayOptions()
        {
            // Name and Description carry the same text. Because matching is by Name, editing a
            // Description here updates the existing row on the next run, while editing a Name adds
            // a second row.
            context.QueryParameterDisplayOptions.AddOrUpdate(o => o.Name,
                new QueryParameterDisplayOption {Name = "Checkbox", Description = "Checkbox"},
                new QueryParameterDisplayOption {Name = "Date Picker", Description = "Date Picker"},
                new QueryParameterDisplayOption
                    {Name = "Dropdown Boolean Values", Description = "Dropdown Boolean Values"},
                new QueryParameterDisplayOption {Name = "Dropdown List", Description = "Dropdown List"},
                new QueryParameterDisplayOption {Name = "Text Autocomple", Description = "Text Autocomple"},
                new QueryParameterDisplayOption {Name = "Normal Text Input", Description = "Normal Text Input"}
            );
        }

        private void SeedFundingAgencies()
        {
            // Only Name is given for each agency. On a match, AddOrUpdate copies the seed object's
            // values onto the stored row, so any other column the entity has is written with this
            // object's default.
            context.FundingAgencies.AddOrUpdate(t => t.Name,
                new FundingAgency {Name = "DOD"},
                new FundingAgency {Name = "DOL"},
                new FundingAgency {Name = "HHS/CDC"},
                new FundingAgency {Name = "HHS/HRSA"},
                new FundingAgency {Name = "HHS/NIH"},
                new FundingAgency {Name = "HHS/SAMHSA"},
                new FundingAgency {Name = "PC"},
                new FundingAgency {Name = "State/AF"},
                new FundingAgency {Name = "State/EAP"},
                new FundingAgency {Name = "State/PRM"},
                new FundingAgency {Name = "State/WHA"},
                new FundingAgency {Name = "USAID"}
            );
        }

        private void SeedDefaultImplementingPartners()
        {
            // IsSystemCustodian is set to true here. Because a matched row receives the seed
            // values on every run, a manual change of this flag on the row with this Name is reset
            // each time seeding runs.
            context.ImplementingPartners.AddOrUpdate(p => p.Name,
                new ImplementingPartner
                {
                    Name = "MITABEX Project",
                    Description = "MITABEX Project",
                    IsSystemCustodian = true
                }
            );
        }

        private void SeedQueryAndCategoryGroups()
        {
            // Category groups and query groups are separate tables whose names overlap. Each call
            // is matched only against its own table, so the shared STANDARD, USER_DEFINED and
            // CERTIFIED names do not conflict.
            context.QueryCategoryGroups.AddOrUpdate(g => g.Name,
                new QueryCategoryGroup {Name = "STANDARD", Description = "STANDARD"},
                new QueryCategoryGroup {Name = "USER_DEFINED", Description = "USER_DEFINED"},
                new QueryCategoryGroup {Name = "CERTIFIED", Description = "CERTIFIED"}
            );

            context.QueryGroups.AddOrUpdate(g => g.Name,
                new QueryGroup {Name = "STANDARD", Description = "STANDARD"},
                new QueryGroup {Name = "INSTANT", Description = "INSTANT"},
                new QueryGroup {Name = "USER_DEFINED", Description = "USER_DEFINED"},
                new QueryGroup {Name = "CERTIFIED", Description = "CERTIFIED"}
            );
        }

        private void SeedTargetPlatforms()
        {
            // Three platforms keyed on Name, with Description equal to Name.
            context.TargetPlatforms.AddOrUpdate(p => p.Name,
                new TargetPlatform {Name = "TELBEZO2", Description = "TELBEZO2"},
                new TargetPlatform {Name = "TELBEZO3", Description = "TELBEZO3"},
                new TargetPlatform {Name = "PHARMACY_MODULE", Description = "PHARMACY_MODULE"}
            );
        }

        private void SeedExternalSystems()
        {
            // Each system carries a Url as well as a Name. Since matching uses Name, changing a
            // Url here updates the stored address on the next seed, while changing a Name inserts
            // a separate system.
            context.ExternalSystems.AddOrUpdate(s => s.Name,
                new ExternalSystem {Name = "DATIM", Url = "https://www.datim.org"},
                new ExternalSystem {Name = "Tanzania MOHSW DHIS2", Url = "https://dhis.moh.go.tz"}
            );
        }

        private void SeedScheduledTaskTypes()
        {
            // The types come from a static method on the entity class and go straight to
            // AddOrUpdate, keyed on Name.
            context.ScheduledTaskTypes.AddOrUpdate(p => p.Name, ScheduledTaskType.GetScheduledTaskTypes());
        }

        private void SeedDatasetTypes()
        {
            // Four dataset types keyed on Name. The two SQL Server variants are distinct rows
            // because their full Names differ.
            context.DatasetTypes.AddOrUpdate(p => p.Name,
                new DatasetType {Name = "EXPORT_FOR_ANALYSIS", Description = "EXPORT_FOR_ANALYSIS"},
                new DatasetType {Name = "FACILITY_RAW_DATASET", Description = "FACILITY_RAW_DATASET"},
                new DatasetType
                {
                    Name = "FACILITY_RAW_DATASET_FROM_SQL_SERVER",
                    Description = "FACILITY_RAW_DATASET_FROM_SQL_SERVER"
                },
                new DatasetType
                {
                    Name = "FACILITY_RAW_LINKED_DATASET_FROM_SQL_SERVER",
                    Description = "FACILITY_RAW_LINKED_DATASET_FROM_SQL_SERVER"
                }
            );
        }

        private void SeedExecutableQueryTypes()
        {
            // Keyed on Name, with the list supplied by the entity class.
            context.ExecutableQueryTypes.AddOrUpdate(p => p.Name, ExecutableQueryType.GetExecutableQueryTypes());
        }

        private void SeedOptimizedAgeGroups()
        {
            // Two age groups keyed on Name.
            context.OptimizedAgeGroups.AddOrUpdate(p => p.Name,
                new OptimizedAgeGroup {Name = "AGE_GROUP_ALL", Description = "AGE_GROUP_ALL"},
                new OptimizedAgeGroup {Name = "AGE_GROUP_LT_15", Description = "AGE_GROUP_LT_15"}
            );
        }

        private void SeedOptimizedIndicators()
        {
            // Nineteen indicators keyed on Name. The order of the list has no effect on matching,
            // since each object is looked up by its own Name.
            context.OptimizedIndicators.AddOrUpdate(p => p.Name,
                new OptimizedIndicator
                    {Name = "INDICATOR_COMPOSITE_SCORE", Description = "INDICATOR_COMPOSITE_SCORE"},
                new OptimizedIndicator
                    {Name = "INDICATOR_VISIT_DATA_QUALITY", Description = "INDICATOR_VISIT_DATA_QUALITY"},
                new OptimizedIndicator
                    {Name = "INDICATOR_TX_CURR_DATA_QUALITY", Description = "INDICATOR_TX_CURR_DATA_QUALITY"},
                new OptimizedIndicator {Name = "INDICATOR_SDI", Description = "INDICATOR_SDI"},
                new OptimizedIndicator
                    {Name = "INDICATOR_EARLY_RETENTION", Description = "INDICATOR_EARLY_RETENTION"},
                new OptimizedIndicator
                    {Name = "INDICATOR_3_MONTH_DISPENSING", Description = "INDICATOR_3_MONTH_DISPENSING"},
                new OptimizedIndicator
                    {Name = "INDICATOR_6_MONTH_DISPENSING", Description = "INDICATOR_6_MONTH_DISPENSING"},
                new OptimizedIndicator
                    {Name = "INDICATOR_APPOINTMENT_ADHERENCE", Description = "INDICATOR_APPOINTMENT_ADHERENCE"},
                new OptimizedIndicator
                    {Name = "INDICATOR_RECENT_RETENTION", Description = "INDICATOR_RECENT_RETENTION"},
                new OptimizedIndicator {Name = "INDICATOR_DTG_UPTAKE", Description = "INDICATOR_DTG_UPTAKE"},
                new OptimizedIndicator {Name = "INDICATOR_PEDIATRIC_ART", Description = "INDICATOR_PEDIATRIC_ART"},
                new OptimizedIndicator
                    {Name = "INDICATOR_IPT_ACHIEVEMENT", Description = "INDICATOR_IPT_ACHIEVEMENT"},
                new OptimizedIndicator
                    {Name = "INDICATOR_VIRAL_LOAD_COVERAGE", Description = "INDICATOR_VIRAL_LOAD_COVERAGE"},
                new OptimizedIndicator
                    {Name = "INDICATOR_VIRAL_LOAD_SUPPRESSION", Description = "INDICATOR_VIRAL_LOAD_SUPPRESSION"},
                new OptimizedIndicator
                    {Name = "INDICATOR_TRANSFER_RATE", Description = "INDICATOR_TRANSFER_RATE"},
                new OptimizedIndicator {Name = "INDICATOR_DEATH_RATE", Description = "INDICATOR_DEATH_RATE"},
                new OptimizedIndicator
                    {Name = "INDICATOR_12_MONTH_RETENTION", Description = "INDICATOR_12_MONTH_RETENTION"},
                new OptimizedIndicator {Name = "INDICATOR_EID_2_MONTH", Description = "INDICATOR_EID_2_MONTH"},
                new OptimizedIndicator {Name = "INDICATOR_EID_12_MONTH", Description = "INDICATOR_EID_12_MONTH"}
            );
        }

        private void SeedOptimizedDataScores()
        {
            // Writes six scope rows into OptimizedDataScopes, keyed on Name. It is called before
            // SeedOptimizedIndicators in Seed, though neither call reads the other's rows.
            context.OptimizedDataScopes.AddOrUpdate(p => p.Name,
                new OptimizedDataScope {Name = "SCOPE_NATION", Description = "SCOPE_NATION"},
                new OptimizedDataScope {Name = "SCOPE_PARTNER", Description = "SCOPE_PARTNER"},
                new OptimizedDataScope {Name = "SCOPE_REGION", Description = "SCOPE_REGION"},
                new OptimizedDataScope {Name = "SCOPE_COUNCIL", Description = "SCOPE_COUNCIL"},
                new OptimizedDataScope {Name = "SCOPE_FACILITY", Description = "SCOPE_FACILITY"},
                new OptimizedDataScope {Name = "SCOPE_NATION_PARTNERS", Description = "SCOPE_NATION_PARTNERS"}
            );
        }
    }
}
