using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DAC.Tests.StandIns
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer) on the port of the tests' DefaultConnection, with a data
    /// folder of its own, for the tests of the collection below; they make their databases through it.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process server;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid().ToString("N"));

        public SqlServerFixture()
        {
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString);
            string port = builder.DataSource.Contains(",") ? builder.DataSource.Split(',')[1] : "1433";
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..");
            server = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{Path.Combine(root, "stubs", "SqlServer", "bin", "Debug", "SqlServerStandIn.dll")}\" --data \"{DataFolder}\" --port {port}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine(); // "... listening on 127.0.0.1:<port>"
        }

        public static string ConnectionString(string database) =>
            new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString) { InitialCatalog = database }.ToString();

        /// <summary>Runs a batch on a database of the stand-in.</summary>
        public void Execute(string database, string sql)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(DataFolder, true);
        }
    }

    [CollectionDefinition("SQL Server stand-in")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture> { }
}
