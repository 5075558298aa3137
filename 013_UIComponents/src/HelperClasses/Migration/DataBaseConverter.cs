/*
 * Copies a source database into a newly created SQL Server database. The constructor records the
 * source connection string and creates the destination, setting DestinationConnectionString even
 * if creation fails. A subclass's RunConversion then calls CopyDataBaseToLocal with its source
 * connection. That method fixes the order: DataMigrator.GenerateDdl with both connections, then
 * fixed indexes, two scalar functions and a stored procedure, then a delete-and-bulk-copy per
 * table with up to three attempts. Every step catches and logs its own exceptions, so one failed
 * index, function or table does not stop the rest.
 */
using CoreComponents.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using UIComponents.Properties;

namespace UIComponents.HelperClasses.Migration
{
    /* ABSTRACT CLASS: Contains basic components for migrated and current database.
     * BASIC COMPONENTS:- connections strings, database index, sql functions(dateSerial, and datevalue), create databases on local(person's)
     * pc and then copy the data.
     * */
    public abstract class DataBaseConverter
    {
        /// <summary>
        /// Set first in the constructor because CreateDabase, which runs right after it, logs
        /// through this field.
        /// </summary>
        Logger logger;
        // Any resource source
        public string SourceConnectionString { get; }

        // Already existing sql server database
        public string DestinationConnectionString { get; private set; }

        /// <summary>
        /// Starts from GenericTools' default SqlConnectionStringBuilder and changes only the
        /// catalog, so every other setting comes from that default instance.
        /// </summary>
        public string CreateLocalDbConnectionString(string databaseName)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder sqlBuilder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
            sqlBuilder.InitialCatalog = databaseName;
            return sqlBuilder.ToString();
        }

        public void CreateDabase(string dbName)
        {
            // Connects without dbName as its catalog, since the database named dbName does not
            // exist until CreateDatabase runs.
            string connectionStr = CreateLocalDbConnectionString(string.Empty);
            try
            {
                GenericTools.CreateDatabase(dbName, connectionStr);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message + ex.StackTrace);
            }
            // Runs after the try, so the destination string is set whether or not creation threw;
            // if the database is missing, later steps log their own errors.
            DestinationConnectionString = CreateLocalDbConnectionString(dbName);
        }

        /// <summary>
        /// Building a converter already creates the destination database, so construction itself
        /// touches the server.
        /// </summary>
        public DataBaseConverter(string sourceConnectionString, string databaseName = "telbezo_a_source")
        {
            logger = new Logger("AccessToLocalDBSqlServerDataBaseConverter");
            SourceConnectionString = sourceConnectionString;
            CreateDabase(databaseName);
        }

        /// <summary>
        /// AccessToLocalDBSqlServerDataBaseConverter calls this only after its copy has finished.
        /// </summary>
        public virtual void RunConversion()
        {
            // Do nothing...
        }

        //A function that creates drop connections stored procedure.
        private void CreateDropConnectionStoredProcedure()
        {
            using (SqlConnection sqlConnection = new SqlConnection(DestinationConnectionString))
            {

                sqlConnection.Open();
                using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                {
                    // Check dropconnections already exist.
                    sqlCommand.CommandText = Resource1.CheckDropConnections;
                    try
                    {
                        // The scalar from the check query is cast straight to int; 0 runs the
                        // create script and any other int skips it. A null or non-int result
                        // throws into the catch below and is only logged.
                        int result = (int)sqlCommand.ExecuteScalar();
                        if (result == 0)
                        {
                            // creates dropconnection, has to be done only once
                            sqlCommand.CommandText = Resource1.CreateDropConnections;
                            sqlCommand.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        var exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                        logger.Error(exceptionDetails);
                        logger.Warning("Could not create drop connections stored procedure on database");
                    }

                }
            }
        }

        //A function that  creates dateserial function.
        private void CreateDateSerialFunction()
        {
            using (SqlConnection sqlConnection = new SqlConnection(DestinationConnectionString))
            {
                sqlConnection.Open();
                using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                {
                    // Checl dateserial already exist.
                    sqlCommand.CommandText = Resource1.CheckDateSerial;
                    try
                    {
                        // Uses the same check-then-create pattern as the drop-connections
                        // procedure, so a second migration does not re-run the create script when
                        // the check returns non-zero.
                        int result = (int)sqlCommand.ExecuteScalar();
                        if (result == 0)
                        {
                            // creates dateserial, executes only once
                            sqlCommand.CommandText = Resource1.CreateDateSerialFunction;
                            sqlCommand.ExecuteScalar();
                        }
                    }


                    catch (Exception ex)
                    {
                        var exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                        logger.Error(exceptionDetails);
                        logger.Warning("Could not create dateserial function on database");
                    }
                }
            }
        }

        //A function that  creates datevalue function.
        private void CreateDateValueFunction()
        {
            using (SqlConnection sqlConnection = new SqlConnection(DestinationConnectionString))
            {
                sqlConnection.Open();
                using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                {
                    // Check datevalue function exists
                    sqlCommand.CommandText = Resource1.CheckDateValue;
                    try
                    {
                        // 0 from the check runs the create script; any other value creates
                        // nothing.
                        int result = (int)sqlCommand.ExecuteScalar();
                        if (result == 0)
                        {
                            // creates datevalue function
                            sqlCommand.CommandText = Resource1.CreateDateValueFunction;
                            sqlCommand.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        var exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                        logger.Error(exceptionDetails);
                        logger.Warning("Could not create datevalue function on database");
                    }
                }
            }
        }

        //A function that  creates database indexing.
        private void CreateDatabaseIndex()
        {
            using (SqlConnection sqlConnection = new SqlConnection(DestinationConnectionString))
            {

                sqlConnection.Open();
                // A fixed list of index statements on the tbl* tables; each needs its table to
                // exist already, which is why this runs after GenerateDdl.
                List<string> commandsList = new List<string>();
                /**
                 * The list below provides a collection of indexes, created only once during migration
                 * */
                commandsList.Add("CREATE INDEX tblstatus_patientid ON tblstatus(patientid)");
                commandsList.Add("CREATE INDEX tblstatus_statusdate ON tblstatus(statusdate)");
                commandsList.Add("CREATE INDEX tblstatus_status ON tblstatus(status)");
                commandsList.Add("CREATE INDEX tblappointments_patientid ON tblappointments(patientid)");
                commandsList.Add("CREATE INDEX tblappointments_dateOfAppointment ON tblappointments(dateOfAppointment)");
                commandsList.Add("CREATE INDEX tblappointments_dateappointmentgiven ON tblappointments(dateappointmentgiven)");
                commandsList.Add("CREATE INDEX tblpatients_patientid ON tblpatients(patientid)");
                commandsList.Add("CREATE INDEX tbltest_patientid ON tbltests(patientid)");
                commandsList.Add("CREATE INDEX tbltest_testTypeId ON tbltests(testTypeId)");
                commandsList.Add("CREATE INDEX tblVisit_arvstatuscode ON tblVisits(arvstatuscode)");
                commandsList.Add("CREATE INDEX tblVisit_patientid ON tblVisits(patientid)");
                commandsList.Add("CREATE INDEX tblVisit_visitdate ON tblVisits(visitdate)");
                commandsList.Add("CREATE INDEX tblVisit_numdaysdispensed ON tblVisits(numdaysdispensed)");
                commandsList.Add("CREATE INDEX tblVisit_ARVCode ON tblVisits(ARVCode)");

                using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                {
                    // One command is reused, but each statement has its own try. A failed index,
                    // such as a name already present on a rerun or a table the source lacked, is
                    // logged and the loop goes on.
                    foreach (string command in commandsList)
                    {
                        sqlCommand.CommandText = command;
                        try
                        {
                            sqlCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            var exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                            logger.Error(exceptionDetails);
                            logger.Warning("Could not create Index on table");
                        }
                    }
                }
            }
        }

        //A function tha defines all the database functions
        void CreateDatabaseFunctions()
        {
            // Creates only the two scalar functions; CopyDataBaseToLocal sets up the
            // drop-connections procedure separately.
            CreateDateSerialFunction();
            CreateDateValueFunction();
        }

        //creates table with columns and copies all the data into the database in one command.
        private bool CopyTableData(IDbConnection sqlConnection, DatabaseTable databaseTable)
        {
            // Returns true only after the delete, the bulk copy and the row count all succeed. Any
            // exception is logged with the table name and yields false, which CopyDataBaseToLocal
            // treats as a reason to retry.
            try
            {
                using (SqlConnection destinationSqlConn = new SqlConnection(DestinationConnectionString))
                {
                    destinationSqlConn.Open();
                    var command = destinationSqlConn.CreateCommand();
                    // 1800 seconds lets each command run for up to 30 minutes.
                    command.CommandTimeout = 1800;
                    // Emptying the table first makes each retry start from zero rows, so rows from
                    // a copy that failed halfway are not duplicated on the next attempt.
                    command.CommandText = "delete from [" + databaseTable.TableName + "]";
                    command.ExecuteNonQuery();

                    SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(destinationSqlConn);
                    sqlBulkCopy.BulkCopyTimeout = 1800;
                    sqlBulkCopy.DestinationTableName = databaseTable.TableName;
                    // Each column is mapped by name to the same name, so every DatabaseColumn.Name
                    // must exist both in the source result and in the destination table.
                    foreach (DatabaseColumn column in databaseTable.Columns)
                        sqlBulkCopy.ColumnMappings.Add(column.Name, column.Name);

                    using (DataTable dataTable = new DataTable())
                    {
                        using (IDbCommand selectCommand = sqlConnection.CreateCommand())
                        {
                            selectCommand.CommandTimeout = 1800;
                            selectCommand.CommandText = "select * from [" + databaseTable.TableName + "]";
                            using (IDataReader dataReader = selectCommand.ExecuteReader())
                            {
                                // The whole source table is loaded into memory before
                                // WriteToServer sends it in one bulk operation.
                                dataTable.Load(dataReader);
                            }
                        }
                        sqlBulkCopy.WriteToServer(dataTable);
                    }
                }

                // A second connection counts the destination rows only to log them, e.g. "Copied
                // 120 from table tblVisits"; the count is not compared with the source.
                using (SqlConnection destinationSqlConn = new SqlConnection(DestinationConnectionString))
                {
                    destinationSqlConn.Open();
                    var command = destinationSqlConn.CreateCommand();
                    command.CommandText = "select count(*) from [" + databaseTable.TableName + "]";
                    logger.Info("Copied " + command.ExecuteScalar().ToString() + " from table " + databaseTable.TableName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                var exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                logger.Error(exceptionDetails);
                logger.Warning("Could not copy data to a local db for table " + databaseTable.TableName);
            }
            return false;
        }

        //Executed for all migration methods, helps to copy from local to database.
        protected void CopyDataBaseToLocal(DbConnection dbConnection)
        {
            // GenerateDdl receives both connections, and dataMigrator.Tables is read afterwards,
            // so that call must have filled it.
            DataMigrator dataMigrator = new DataMigrator();
            using (SqlConnection destinationSqlConn = new SqlConnection(DestinationConnectionString))
            {
                dataMigrator.GenerateDdl(dbConnection, destinationSqlConn);
            }
            // Indexes, functions and the procedure are set up before any data is copied; the row
            // deletes in CopyTableData leave them in place.
            CreateDatabaseIndex();
            CreateDatabaseFunctions();
            CreateDropConnectionStoredProcedure();
            // The connection may arrive unopened, as it does from
            // AccessToLocalDBSqlServerDataBaseConverter; one that is already open is used as is.
            if (dbConnection.State != ConnectionState.Open) dbConnection.Open();
            foreach (DatabaseTable databaseTable in dataMigrator.Tables)
            {
                bool copySuccess = false;
                // Makes up to three attempts per table and stops at the first success; a table
                // that fails all three is only logged, and the loop moves on to the next table.
                for (int attempt = 0; attempt < 3 && !copySuccess; attempt++)
                {
                    copySuccess = CopyTableData(dbConnection, databaseTable);
                }
            }
        }
    }
}
