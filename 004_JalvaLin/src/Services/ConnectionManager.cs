/*
 * Keeps at most one connection manager per ConnectionManagerType in a static dictionary, built on
 * the first GetManager call by the subclass that reads the matching configured connection string.
 * GetConnection opens the SqlConnection lazily and, for the DatimeExchange and DAC kinds, begins a
 * transaction that callers finish with Commit or RollBack. Dispose rolls back whatever transaction
 * is still held, drops the manager from the dictionary and closes the connection, so the next
 * GetManager call starts fresh. SchemaTableModel is a separate column name and type pair.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;

namespace JalvaLin.Services
{
    public class ConnectionManager : IDisposable
    {
        // Dictionary for managing the connection
        private static Dictionary<ConnectionManagerType, ConnectionManager> _connections = new Dictionary<ConnectionManagerType, ConnectionManager>();

        private ConnectionManagerType _connectionManagerType;

        private SqlConnection conn;

        private bool _disposed;

        // Assigned when a transactional connection is opened in GetConnection
        // and cleared again on Commit.
        public SqlTransaction Transaction { get; private set; }

        protected ConnectionManager(ConnectionManagerType connectionManagerType)
        {
            _connectionManagerType = connectionManagerType;
        }

        /// <summary>
        /// Two GetManager(DAC) calls return the same instance until it is disposed. The
        /// non-transaction kinds use the same subclasses as their transactional counterparts and
        /// differ only in GetConnection.
        /// </summary>
        public static ConnectionManager GetManager(ConnectionManagerType connectionManagerType)
        {
            // Need to create a new instance of the connection manager.
            if (!_connections.ContainsKey(connectionManagerType))
            {
                if (connectionManagerType == ConnectionManagerType.DatimeExchange)
                {
                    _connections.Add(connectionManagerType, new DatimeExchangeConnectionManager(connectionManagerType));
                }
                if (connectionManagerType == ConnectionManagerType.DatimeExchange_NonTransaction)
                {
                    _connections.Add(connectionManagerType, new DatimeExchangeConnectionManager(connectionManagerType));
                }
                if (connectionManagerType == ConnectionManagerType.DAC)
                {
                    _connections.Add(connectionManagerType, new DACConnectionManager(connectionManagerType));
                }
                if (connectionManagerType == ConnectionManagerType.DAC_NonTransaction)
                {
                    _connections.Add(connectionManagerType, new DACConnectionManager(connectionManagerType));
                }
                
            }

            return (_connections[connectionManagerType]);
        }

        /// <summary>
        /// After Commit the connection stays open with Transaction null, and GetConnection returns
        /// it without starting a new transaction.
        /// </summary>
        public void Commit()
        {
            this.Transaction?.Commit();
            this.Transaction?.Dispose();
            this.Transaction = null;
        }

        public void RollBack()
        {
            this.Transaction?.Rollback();
        }

        /// <summary>
        /// The _disposed flag makes repeated Dispose calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            try
            {
                this.Transaction?.Rollback();
            }
            catch
            {
                //Ignore rollback errors - means that an update has already been committed
            }
            finally
            {
                // Removing the entry stops GetManager from handing out this disposed instance.
                if (_connections.ContainsKey(_connectionManagerType))
                {
                    _connections.Remove(_connectionManagerType);
                }

                this.Transaction?.Dispose();
                conn?.Close();
                conn?.Dispose();

                if (conn!=null)
                {
                    conn = null;
                }
            }
        }

        /// <summary>
        /// Subclasses supply the string, and the constructor is protected, so only subclass
        /// instances exist.
        /// </summary>
        protected virtual String GetConnectionString()
        {
            throw new NotImplementedException();
        }

        public SqlConnection GetConnection()
        {
            // The connection is created and opened once, and a transaction is begun only at that
            // first open.
            if (this.conn == null)
            {
                this.conn = new SqlConnection(this.GetConnectionString());

                this.conn.Open();

                // Only the two transactional kinds get a transaction; the _NonTransaction kinds
                // return a plain open connection.
                if (_connectionManagerType == ConnectionManagerType.DatimeExchange || _connectionManagerType == ConnectionManagerType.DAC)
                {
                    this.Transaction = this.conn.BeginTransaction();
                }
            }

            return (this.conn);
        }
    }

    public enum ConnectionManagerType
    {
        DatimeExchange,
        DAC,
        DatimeExchange_NonTransaction,
        DAC_NonTransaction
    }

    public class DACConnectionManager : ConnectionManager
    {
        public DACConnectionManager(ConnectionManagerType connectionManagerType) 
            : base(connectionManagerType)
        {

        }

        protected override string GetConnectionString()
        {
            // Reads the "DefaultConnection" entry from the application configuration.
            return (ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString);
        }
    }

    public class DatimeExchangeConnectionManager : ConnectionManager
    {
        public DatimeExchangeConnectionManager(ConnectionManagerType connectionManagerType) 
            : base(connectionManagerType)
        {
        }

        protected override string GetConnectionString()
        {
            return (ConfigurationManager.ConnectionStrings["DATIMExchangeConnection"].ConnectionString);
        }
    }

    public class SchemaTableModel
    {
        public string ColumnName { get; set; }
        public string DataType { get; set; }
    }
}
