/*
 * Prepares the ETL database for reports that are not tied to a period. Run creates the
 * ctca_etl_analytics database using the report generator's connection string. It then opens the
 * non-period connection, creates six schemas if they are missing, and runs the Mamba Script query
 * one GO-separated batch at a time. A failure in creating the database, a schema or any batch is
 * logged and the remaining steps still run.
 */
namespace Analytics.Service.HelperClasses.Reports
{
    using CoreComponents.Logging;
    using DataModels.Databases;
    using DataModels.Models.Reporting;
    using DataModels.Security;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using UIComponents.HelperClasses;
    using UIComponents.Models;

    /// <summary>
    /// ETLNonPeriodReport overrides Run and calls base.Run first, so the schemas and setup script
    /// are in place before its own work.
    /// </summary>
    public abstract class NonPeriodReport<T> : INonPeriodReport<T> where T : IQuickData
    {
        protected Logger logger;

        #region Constructors

        public NonPeriodReport()
        {
            this.logger = new Logger("NonPeriodReport");
        }

        #endregion Constructors

        #region Protected Properties
        public List<T> Reports { get; protected set; }

        
        public Dataset dataset { get; set; }

        public DACDbContext db { get; set; }

        

        #endregion Protected Properties
        

        public NonPeriodBasedReportGenerator ReportGenerator { get; set; }

        

        public string ConnectionString { get; set; }

        public Models.TELBEZO2Connection TELBEZO2Connection { get; set; }

        public Dictionary<string, Query> queries { get; set; }

        public virtual void Run()
        {
            
            this.CreateAndInitializeETLDatabase();
        }

        /// <summary>
        /// Splits a T-SQL script on GO Statements.
        /// </summary>
        /// <param name="script">Script to be Splitted</param>
        /// <returns>Array of Seperated Individual Statements</returns>
        private static string[] SplitScript(string script)
        {
            // GO is a client-side batch separator rather than T-SQL, so each batch between GO
            // lines is executed separately. A line splits the script only if it is exactly GO with
            // Environment.NewLine on both sides; a lowercase go or GO followed by spaces does not.
            // The newline appended to the script lets a final GO with no trailing newline still
            // match. Pieces that are only whitespace are dropped.
            string[] statementDelimiters = new string[] { Environment.NewLine + "GO" + Environment.NewLine };
            //splits the file on GO statements, and removes empty statements
            string[] statements = (script + Environment.NewLine).Split(statementDelimiters, StringSplitOptions.RemoveEmptyEntries).Where(s => s.Trim().Length > 0).ToArray();
            return statements;
        }

        /// <summary>
        /// CREATE SCHEMA has to be the only statement in its batch, so it is wrapped in
        /// sp_executesql inside the existence check. The schema name is written straight into the
        /// SQL text; the callers in CreateETLSchemas pass fixed names. A failure is logged and not
        /// rethrown.
        /// </summary>
        private void CreateSchema(SqlCommand com, string schemaName)
        {
            try
            {
                com.CommandText = $@"IF NOT EXISTS (SELECT * FROM information_schema.schemata 
                                     WHERE schema_name='{schemaName}') 
                                     BEGIN
                                     EXEC sp_executesql N'CREATE SCHEMA {schemaName}';
                                     END";
                int staging = com.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                var exceptionInfo = GenericTools.ExceptionDetails(e, true);
                logger.Error(exceptionInfo);
                logger.Warning("Could not create schema");
            }
        }

        private void CreateETLSchemas(SqlCommand sqlCommand)
        {
            this.CreateSchema(sqlCommand, "staging");
            this.CreateSchema(sqlCommand, "base");
            this.CreateSchema(sqlCommand, "final");
            this.CreateSchema(sqlCommand, "derived");
            this.CreateSchema(sqlCommand, "import");
            this.CreateSchema(sqlCommand, "z");
        }

        /// <summary>
        /// If creating the database fails, the error is logged and the method still goes on to open
        /// the non-period connection. A missing Mamba Script entry throws KeyNotFoundException,
        /// which this method does not catch. A failed batch is logged and the next batch still
        /// runs.
        /// </summary>
        private void CreateAndInitializeETLDatabase()
        {
            try
            {
                GenericTools.CreateDatabase("ctca_etl_analytics", this.ReportGenerator.GetDatabaseConnectionString());
            } catch (Exception e)
            {
                var exceptionInfo = GenericTools.ExceptionDetails(e, true);
                logger.Error(exceptionInfo);
                logger.Warning("Failed to create and initialize ETL database");
            }


            using (var dbconnection = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString()))
            {
                dbconnection.Open();

                var query = this.queries["Mamba Script"];

                SqlCommand com = dbconnection.CreateCommand();
                this.CreateETLSchemas(com);

                foreach (string script in NonPeriodReport<T>.SplitScript(query.Sql))
                {
                    com.CommandText = script;

                    try
                    {
                        int staging = com.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        var exceptionInfo = GenericTools.ExceptionDetails(e, true);
                        this.logger.Error(exceptionInfo);
                        this.logger.Warning("Failed to create and initialize ETL database");
                    }
                }
            }
        }
    }
}
