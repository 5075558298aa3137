/*
 * Provides one DbConnection type for both Access and SQL Server by choosing the inner provider
 * once, in the constructor, and forwarding every member to it. The "Provider" test is a
 * case-insensitive substring match anywhere in the string, so it also matches inside other keys or
 * values. Commands and transactions therefore belong to the inner connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// A connection that picks its provider from the connection string: OLE DB (Access files)
    /// when the string names a Provider, SQL Server otherwise. Everything else is passed on to
    /// that connection.
    /// </summary>
    public class DynamicSQlConnection : DbConnection
    {
        /// <summary>
        /// Fixed at construction: assigning ConnectionString later changes this same inner
        /// connection's string and never switches provider.
        /// </summary>
        private readonly DbConnection _connection;

        public DynamicSQlConnection(string connectionString)
        {
            // A null connectionString throws NullReferenceException here, before any connection
            // exists.
            if (connectionString.IndexOf("Provider", StringComparison.OrdinalIgnoreCase) >= 0)
                _connection = new OleDbConnection(connectionString);
            else
                _connection = new SqlConnection(connectionString);
        }

        public override string ConnectionString
        {
            get => _connection.ConnectionString;
            set => _connection.ConnectionString = value;
        }

        public override string Database => _connection.Database;
        public override string DataSource => _connection.DataSource;
        public override string ServerVersion => _connection.ServerVersion;
        public override ConnectionState State => _connection.State;
        public override int ConnectionTimeout => _connection.ConnectionTimeout;

        public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);
        public override void Open() => _connection.Open();
        public override void Close() => _connection.Close();
        public override DataTable GetSchema() => _connection.GetSchema();
        public override DataTable GetSchema(string collectionName) => _connection.GetSchema(collectionName);
        public override DataTable GetSchema(string collectionName, string[] restrictionValues) => _connection.GetSchema(collectionName, restrictionValues);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);
        /// <summary>
        /// The command's Connection is the inner OleDbConnection or SqlConnection, not this
        /// wrapper.
        /// </summary>
        protected override DbCommand CreateDbCommand() => _connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            // The inner connection is released only on an explicit Dispose; base.Dispose runs in
            // both cases.
            if (disposing)
                _connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
