/*
 * Prepares a SQL Server destination database with a set of indexes, two functions and a stored
 * procedure, whose scripts come from project resources. CreateDatabaseObjects is the public entry
 * and runs the steps in a fixed order: indexes, then the DateSerial and DateValue functions, then
 * the drop-connections procedure. Each step opens its own connection through the overridable
 * CreateSystemDataCompatibleConnection. Each step also catches statement failures, logs them and
 * carries on, so a missing table or an existing object does not stop later steps. The two internal
 * wrapper classes narrow SqlConnection and SqlCommand to the few members these steps use.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using CoreComponents.Logging;
using UIComponents.Models;

namespace UIComponents.HelperClasses.Migration
{
    public class CompatibleMsAccesObjectsCreator
    {
        public string DestinationConnectionString
        {
            get { return _destinationConnectionString; }
        }
        /// <summary>
        /// Set once in the constructor and exposed read-only through DestinationConnectionString.
        /// </summary>
        private string _destinationConnectionString = string.Empty;
        private Logger logger;
        /// <summary>
        /// Applied to every command before it runs. For SqlCommand, zero means no limit and a
        /// negative value makes the setter throw.
        /// </summary>
        private int commandTimeOut;

        public CompatibleMsAccesObjectsCreator(string destinationConnectionString, int commandTimeout)
        {
            commandTimeOut = commandTimeout;
            _destinationConnectionString = destinationConnectionString;
            logger = new Logger("CompatibleMsAccesObjectsCreator");
        }

        /// <summary>
        /// DateSerial is created before DateValue. Each opens its own connection and fails
        /// independently of the other.
        /// </summary>
        private void CreateDatabaseFunctions()
        {
            CreateDateSerialFunction();
            CreateDateValueFunction();
        }

        /// <summary>
        /// Check-then-create: the check script's scalar is cast to int, and a result of 0 means the
        /// function is absent. A rerun against a prepared database therefore changes nothing.
        /// </summary>
        private void CreateDateSerialFunction()
        {
            using (var sqlConnection = CreateSystemDataCompatibleConnection())
            {
                // Open sits outside the try, so a connection failure leaves this method and stops
                // CreateDatabaseObjects before the later steps.
                sqlConnection.Open();

                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandTimeout = commandTimeOut;
                    sqlCommand.CommandText = Properties.Resource1.CheckDateSerial;
                    try
                    {
                        // A null or non-int result makes the cast throw, which is caught below and
                        // logged the same way as a failed create.
                        var result = (int)sqlCommand.ExecuteScalar();
                        if (result == 0)
                        {
                            sqlCommand.CommandText = Properties.Resource1.CreateDateSerialFunction;
                            sqlCommand.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorText = GenericTools.ExceptionDetails(ex, true);
                        logger.Error(errorText);
                        logger.Warning("Could not create dateserial function on database");
                    }
                }
            }
        }

        /// <summary>
        /// Indexes are attempted first, then the functions, then the procedure. Only a failure to
        /// open a connection, not a failing statement, ends the sequence early.
        /// </summary>
        public void CreateDatabaseObjects()
        {
            CreateDatabaseIndex();
            CreateDatabaseFunctions();
            CreateDropConnectionStoredProcedure();
        }

        private void CreateDropConnectionStoredProcedure()
        {
            using (var sqlConnection = CreateSystemDataCompatibleConnection())
            {
                sqlConnection.Open();

                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandTimeout = commandTimeOut;
                    sqlCommand.CommandText = Properties.Resource1.CheckDropConnections;
                    try
                    {
                        // Same pattern as the functions: zero from CheckDropConnections triggers
                        // CreateDropConnections, and any other count skips it.
                        var result = (int)sqlCommand.ExecuteScalar();
                        if (result == 0)
                        {
                            sqlCommand.CommandText = Properties.Resource1.CreateDropConnections;
                            sqlCommand.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorText = GenericTools.ExceptionDetails(ex, true);
                        logger.Error(errorText);
                        logger.Warning("Could not create drop connections stored procedure on database");
                    }
                }
            }
        }

        /// <summary>
        /// Single factory used by every step. A derived class can override it to supply another
        /// ISystemDataCompatibleConnection without changing the steps.
        /// </summary>
        protected virtual ISystemDataCompatibleConnection CreateSystemDataCompatibleConnection()
        {
            return new SystemDataCompatibleConnection(_destinationConnectionString);
        }

        private void CreateDateValueFunction()
        {
            using (var sqlConnection = CreateSystemDataCompatibleConnection())
            {
                sqlConnection.Open();

                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandTimeout = commandTimeOut;
                    sqlCommand.CommandText = Properties.Resource1.CheckDateValue;
                    try
                    {
                        // Zero from CheckDateValue means the function is absent. The create script
                        // also runs through ExecuteScalar, and its return value is ignored.
                        var result = (int)sqlCommand.ExecuteScalar();
                        if (result == 0)
                        {
                            sqlCommand.CommandText = Properties.Resource1.CreateDateValueFunction;
                            sqlCommand.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorText = GenericTools.ExceptionDetails(ex, true);
                        logger.Error(errorText);
                        logger.Warning("Could not create datevalue function on database");
                    }
                }
            }
        }

        /// <summary>
        /// Issues fourteen CREATE INDEX statements with no existence check. On a database that
        /// already has them, each statement fails, is logged as a warning and is skipped.
        /// </summary>
        private void CreateDatabaseIndex()
        {
            using (var sqlConnection = CreateSystemDataCompatibleConnection())
            {
                sqlConnection.Open();

                var indexers = new List<string>
                {
                    // Improving Query On Table Query Indexer so, as to improve Query Speed on very large Tables
                    "CREATE INDEX tblstatus_patientid ON tblstatus(patientid)",
                    "CREATE INDEX tblstatus_statusdate ON tblstatus(statusdate)",
                    "CREATE INDEX tblstatus_status ON tblstatus(status)",

                    // Improving Query On Table 
                    "CREATE INDEX tblappointments_patientid ON tblappointments(patientid)",
                    "CREATE INDEX tblappointments_dateOfAppointment ON tblappointments(dateOfAppointment)",
                    "CREATE INDEX tblappointments_dateappointmentgiven ON tblappointments(dateappointmentgiven)",

                    // Improving Query On Demographics
                    "CREATE INDEX tblpatients_patientid ON tblpatients(patientid)",

                    // Improving Query On Table 
                    "CREATE INDEX tbltest_patientid ON tbltests(patientid)",
                    "CREATE INDEX tbltest_testTypeId ON tbltests(testTypeId)",

                    // Improving Query On Table 
                    "CREATE INDEX tblVisit_arvstatuscode ON tblVisits(arvstatuscode)",
                    "CREATE INDEX tblVisit_patientid ON tblVisits(patientid)",
                    "CREATE INDEX tblVisit_visitdate ON tblVisits(visitdate)",
                    "CREATE INDEX tblVisit_numdaysdispensed ON tblVisits(numdaysdispensed)",
                    "CREATE INDEX tblVisit_ARVCode ON tblVisits(ARVCode)"

                };

                // One command is reused for every statement: its text is replaced and its timeout
                // set again on each pass.
                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    foreach (var item in indexers)
                    {
                        sqlCommand.CommandTimeout = commandTimeOut;
                        sqlCommand.CommandText = item;
                        try
                        {
                            // Each statement has its own try, so a missing table or an existing
                            // index only skips that one index and the loop continues.
                            sqlCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            var errorText = GenericTools.ExceptionDetails(ex, true);
                            logger.Error(errorText);
                            logger.Warning("Could not create Index on table");

                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Owns the wrapped SqlCommand and disposes it, and exposes only the timeout, the text and
    /// ExecuteScalar.
    /// </summary>
    internal class SystemDataCompatibleCommand : ISystemDataCompatibleCommand, IDisposable
    {
        private SqlCommand _sqlCommand;
        private bool _disposed;

        public SystemDataCompatibleCommand(SqlCommand sqlCommand)
        {
            _sqlCommand = sqlCommand;
        }

        public int CommandTimeout
        {
            get { return _sqlCommand.CommandTimeout; }
            set { _sqlCommand.CommandTimeout = value; }
        }

        public string CommandText
        {
            get { return _sqlCommand.CommandText; }
            set { _sqlCommand.CommandText = value; }
        }

        public object ExecuteScalar()
        {
            return _sqlCommand.ExecuteScalar();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                _sqlCommand.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// The finalizer passes false, so it does not touch the SqlCommand, which may already have
        /// been finalized.
        /// </summary>
        ~SystemDataCompatibleCommand()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Owns one SqlConnection. After Dispose, Open and CreateCommand throw ObjectDisposedException
    /// instead of reaching the disposed connection.
    /// </summary>
    internal class SystemDataCompatibleConnection : ISystemDataCompatibleConnection, IDisposable
    {
        private SqlConnection _sqlConnection;
        private bool _disposed;

        public SystemDataCompatibleConnection(string connectionString)
        {
            _sqlConnection = new SqlConnection(connectionString);
        }

        public void Open()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SystemDataCompatibleConnection");
            }
            _sqlConnection.Open();
        }

        public ISystemDataCompatibleCommand CreateCommand()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SystemDataCompatibleConnection");
            }
            // Each call wraps a new SqlCommand bound to this connection, and the caller owns and
            // disposes it.
            return new SystemDataCompatibleCommand(_sqlConnection.CreateCommand());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the SqlConnection only once. Commands handed out earlier are not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                _sqlConnection.Dispose();
            }

            _disposed = true;
        }

        ~SystemDataCompatibleConnection()
        {
            Dispose(false);
        }
    }
}
