/*
 * Builds and runs reports that are not tied to a period. The constructor loads the dataset from
 * the local database, derives a token-based connection from it, opens the local database context
 * for that connection's HFR code and stamps the shared Result header with version information.
 * GenerateReports creates each type in ReportTypes by reflection, hands it the queries, connection
 * string, dataset, connection and this generator, and runs it. CloseConnections releases the base
 * resources and then calls the DropConnections stored procedure against the telbezo_a_source
 * catalog.
 */
using Analytics.Service.HelperClasses.Reports;
using Analytics.Service.Models;
using CoreComponents.Logging;
using CoreComponents.Models;
using DataModels.Databases;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses
{
    public class NonPeriodBasedReportGenerator : ReportGenerator
    {
        private string _connectionString;
        private List<Period> periods;
        private List<Period> targetPeriods;
        protected Logger logger;
        private TELBEZO2Connection telbezo2Connection;
        private AutomaticReportManager _automaticReportManager;	
        public List<Type> ReportTypes { get; } = new List<Type>();        
        private object _periodLocker = new object();
        private List<ReportContainer> reportContainers = new List<ReportContainer>();
        /// <summary>
        /// The steps must run in this order: telbezo2Connection is built from the dataset's server
        /// connection string and facility code, and db and Result.Info both read
        /// telbezo2Connection.HFRCode, so moving a line up breaks the ones that depend on it.
        /// </summary>
        public NonPeriodBasedReportGenerator(string connectionString, GlobalConfigurations globalConfigurations, AutomaticReportManager automaticReportManager)
        {
            _connectionString = connectionString;
            _automaticReportManager = automaticReportManager;
            this.logger = new Logger(nameof(RoutineTaskBasedReportGenerator));
            GenericTools.GetExportForAnalysisLocatorConfig();
            dataset = Dataset.GetDatasetFromLocalDb(this._connectionString);
            telbezo2Connection = TELBEZO2Connection.GetTELBEZO2ConnectionTokenBased(dataset.SQL_Server_ConnectionString, dataset.FacilityLocationInfo.HFRCode);
            db = GenericTools.GetLocalDatabase(telbezo2Connection.HFRCode);
            Result.Info.HFRCode = telbezo2Connection.HFRCode;
            Result.Info.TELBEZO2Version = dataset.FacilityLocationInfo.DBVersion;
            Result.Info.DACVersion = $"{globalConfigurations.BuildConfigurationVersion}";
            // ETLNonPeriodReport is the only report type registered here, so GenerateReports runs
            // exactly one report unless callers add more types to ReportTypes first.
            ReportTypes.Add(typeof(ETLNonPeriodReport));			
        }

        /// <summary>
        /// Disposes the base resources first, then calls the DropConnections stored procedure to
        /// close sessions on telbezo_a_source.
        /// </summary>
        public override void CloseConnections()
        {
            // Base resources are released first, so db and the dataset connections are already
            // closed when the stored procedure runs on its own fresh connection.
            base.CloseConnections();
            using (SqlConnection connection = new SqlConnection(GetCTCASourceConnectionString()))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                command.CommandText = "DropConnections";
                command.Parameters.AddWithValue("@DatabaseName", "telbezo_a_source");
                // A CommandTimeout of zero tells SqlCommand to wait indefinitely, so a slow
                // DropConnections call blocks here rather than failing with a timeout.
                command.CommandTimeout = 0;
                command.CommandType = System.Data.CommandType.StoredProcedure;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the default builder's connection string unchanged, with whatever catalog that
        /// builder carries.
        /// </summary>
        public string GetDatabaseConnectionString()
        {
            return GenericTools.GetSqlConnectionStringBuilderDefaultInstance().ToString();
        }

        /// <summary>
        /// Same default builder, but with the catalog switched to telbezo_a_source, which is the
        /// database whose sessions CloseConnections drops.
        /// </summary>
        public string GetCTCASourceConnectionString()
        {
            SqlConnectionStringBuilder builder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
            builder.InitialCatalog = "telbezo_a_source";
            return builder.ToString();
        }

        public override void GenerateReports()
        {
            foreach (Type type in ReportTypes)
            {
                // CreateInstance needs a public parameterless constructor; a type that does not
                // implement INonPeriodReport<DynamicRecordRow> fails on the cast with
                // InvalidCastException.
                INonPeriodReport<DynamicRecordRow> report = (INonPeriodReport<DynamicRecordRow>)type.Assembly.CreateInstance(type.FullName);
                // GetQueries is called once per report type, so each report gets its own freshly
                // loaded dictionary.
                report.queries = GetQueries();				
                report.ConnectionString = this._connectionString;
                report.ReportGenerator = this;				
                report.dataset = dataset;
                report.TELBEZO2Connection = telbezo2Connection;
                // Reports run one after another on the calling thread, and an exception from one
                // stops the remaining types.
                report.Run();
            }
        }
    }
}
