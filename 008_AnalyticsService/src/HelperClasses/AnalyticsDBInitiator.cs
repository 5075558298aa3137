/*
 * Sets up the analytics ETL database and fills it with the objects from the "Mamba Script" query,
 * pointed at a chosen source database. The source database name is stored through
 * SafeDefaultFrontEndReader by the two entry methods and read back by RecreateEtlObjects, so that
 * write must happen before the recreate call. RecreateEtlObjects first creates the fixed set of
 * schemas, then splits the script on GO lines. It runs each batch separately after rewriting the
 * date and source-database placeholders. Most failures are logged rather than thrown, so a run
 * continues past a bad schema or batch.
 */
using CoreComponents.Logging;

using DataModels.Models.Reporting;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses
{
    public class AnalyticsDBInitiator
    {
        protected Logger logger;

        /// <summary>
        /// Named SQL queries loaded when the object is built; RecreateEtlObjects needs a "Mamba
        /// Script" entry, or the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, Query> queries { get; set; }

        public AnalyticsDBInitiator()
        {
            logger = new Logger("AnalyticsDBInitiator");
            queries = AnalyticsFileManager.GetQueries();
        }

        /// <summary>
        /// Stays empty when the parameterless constructor is used, so TryTargetDatasetToDuftEtl
        /// would then store an empty name and RecreateEtlObjects would return early.
        /// </summary>
        string _sourceDatabaseName = "";
        public AnalyticsDBInitiator(string sourceDatabaseName)
        {
            _sourceDatabaseName = sourceDatabaseName;

            logger = new Logger("AnalyticsDBInitiator");
            queries = AnalyticsFileManager.GetQueries();
        }
        /// <summary>
        /// Counts etl_tracking rows whose status is STARTED; any failure, such as no connection or
        /// no table, is swallowed and reported as not running.
        /// </summary>
        public bool IsEtlRunning()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString()))
                {
                    conn.Open();

                    SqlCommand sqlCommand = conn.CreateCommand();
                    sqlCommand.CommandText = "SELECT count(*)  FROM [dbo].[etl_tracking] where status ='STARTED'";

                    var output = (int)sqlCommand.ExecuteScalar();
                    return output > 0;
                }
            }
            catch 
            {
            }

            return false;
        }

        /// <summary>
        /// Creates the database if needed, then skips the rebuild while an ETL run is marked
        /// STARTED so objects are not replaced under a running job.
        /// </summary>
        public void TryTargetDatasetToDuftEtl()
        {
            try
            {
                var connStr = GenericTools.GetSqlConnectionStringBuilderDefaultInstance().ToString();
                GenericTools.TryCreateDatabase("ctca_etl_analytics", connStr);

                if (IsEtlRunning())
                {
                    return;
                }

                logger.Info($"Created analytics database for {_sourceDatabaseName}");

                // Stores the name that RecreateEtlObjects reads back; it must come before that
                // call.
                SafeDefaultFrontEndReader.Instance.WriteText(_sourceDatabaseName);

                RecreateEtlObjects();
            }
            catch (Exception e)
            {
                var errorMsgDesc = GenericTools.ExceptionDetails(e, true);
                logger.Error(errorMsgDesc);

                logger.Warning($"Failed to create and initialize ETL database");
            }
        }

        /// <summary>
        /// Appending a newline lets a final GO line match the delimiter: "A{NL}GO{NL}B{NL}GO"
        /// becomes ["A", "B"]. Whitespace-only pieces are dropped.
        /// </summary>
        static string[] SplitScript(string script)
        {
            string[] delimiter = new[] { Environment.NewLine + "GO" + Environment.NewLine };
            return (script + Environment.NewLine)
                .Split(delimiter, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => s.Trim().Length > 0)
                .ToArray();
        }

        void CreateSchema(SqlCommand com, string schemaName)
        {
            try
            {
                // The same command object is reused for every schema, so earlier parameters must
                // be cleared or @schemaName would be added twice.
                com.Parameters.Clear();
                com.CommandText = @"IF NOT EXISTS (SELECT * FROM information_schema.schemata 
                                     WHERE schema_name=@schemaName) 
                                     BEGIN
                                     DECLARE @createSql nvarchar(max) = N'CREATE SCHEMA ' + QUOTENAME(@schemaName);
                                     EXEC sp_executesql @createSql;
                                     END";
                com.Parameters.AddWithValue("@schemaName", schemaName);
                com.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                var errorMsgDesc = GenericTools.ExceptionDetails(e, true);
                logger.Error(errorMsgDesc);

                logger.Warning($"Could not create schema");
            }
        }
        /// <summary>
        /// Each schema is tried on its own; one that fails is logged and the rest are still
        /// created.
        /// </summary>
        void CreateETLSchemas(SqlCommand sqlCommand)
        {
            CreateSchema(sqlCommand, "staging");
            CreateSchema(sqlCommand, "base");
            CreateSchema(sqlCommand, "final");
            CreateSchema(sqlCommand, "derived");
            CreateSchema(sqlCommand, "duft");
            CreateSchema(sqlCommand, "import");
            CreateSchema(sqlCommand, "z");
        }

        void CreateEtlSchemas()
        {
            var connStr = GenericTools.GetNonPeriodDatabaseConnectionString();
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                SqlCommand sqlCommand = conn.CreateCommand();
                CreateETLSchemas(sqlCommand);

                logger.Info($"Created schemas");
            }
        }

        /// <summary>
        /// The match is case-insensitive, but the replacement text must match exactly. The new
        /// start date is the first day of the previous month: run in March, it gives 1 February.
        /// </summary>
        string RetargetOneMonthEtl(string script)
        {
            if (script.ToLower().Contains("derived.sp_dim_date_insert"))
            {
                logger.Info($"dim date for 1 month modified");
                return script.Replace("SET @begin_date = @begin_date;", "SET @begin_date = DATEADD(MONTH, DATEDIFF(MONTH, 0, GETDATE()) - 1, 0);");
            }
            return script;
        }
        public void RecreateEtlObjects()
        {
            var sourceDbName = SafeDefaultFrontEndReader.Instance.ReadText();
            logger.Info($"Creating analytics objects for {sourceDbName}");

            // A blank stored name stops the rebuild before any schema or object is created.
            if (string.IsNullOrWhiteSpace(sourceDbName))
            {
                return;
            }

            CreateEtlSchemas();

            // Doubling "]" escapes the name for a bracketed identifier: a]b becomes [a]]b].
            var quotedDbName = sourceDbName.Replace("]", "]]");

            var connStr = GenericTools.GetNonPeriodDatabaseConnectionString();
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                Query tablesEtl = queries["Mamba Script"];
                var sqlCommand = conn.CreateCommand();

                foreach (var script in SplitScript(tablesEtl.Sql))
                {
                    sqlCommand.CommandText = RetargetOneMonthEtl(script);
                    // The bracketed placeholder is replaced first; otherwise the bare replacement
                    // below would leave doubled brackets such as [[name]].
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace("[telbezo_a_source]", $"[{quotedDbName}]");
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace("telbezo_a_source", $"[{quotedDbName}]");
                    // A failed batch is logged and the loop moves on to the next batch.
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        var errorMsgDesc = GenericTools.ExceptionDetails(e, true);
                        logger.Error(errorMsgDesc);

                        logger.Warning($"Failed to create and initialize ETL database");
                    }
                }
            }

            logger.Info($"Creating analytics objects for {sourceDbName}");
        }

        /// <summary>
        /// Unlike TryTargetDatasetToDuftEtl, this neither checks for a running ETL nor uses the
        /// fixed database name; the analytical name is used only for creation.
        /// </summary>
        public void CreateAndInitializeETLDatabase(string source_db_name, string analytical_db_name)
        {
            try
            {
                var connStr = GenericTools.GetSqlConnectionStringBuilderDefaultInstance().ToString();
                GenericTools.CreateDatabase(analytical_db_name, connStr);

                logger.Info($"Created analytics database for {source_db_name}");

                SafeDefaultFrontEndReader.Instance.WriteText(source_db_name);

                RecreateEtlObjects();
            }
            catch (Exception e)
            {
                var errorMsgDesc = GenericTools.ExceptionDetails(e, true);
                logger.Error(errorMsgDesc);

                logger.Warning($"Failed to create and initialize ETL database");
            }
        }
    }
}
