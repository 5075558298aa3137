using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace DAC.Tests.StandIns
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer) on the server of the tests' DefaultConnection, with a data
    /// folder of its own, for the tests of the collection below; they make their databases through it.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process server;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid().ToString("N"));

        // Read from the file: on Mono, once System.Web's HttpUtility has been used in the test domain
        // (ServerRequest, tested elsewhere), ConfigurationManager there reads an empty configuration.
        public static readonly string DefaultConnection = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
            .Descendants("add").First(e => (string)e.Attribute("name") == "DefaultConnection").Attribute("connectionString").Value;

        public SqlServerFixture()
        {
            string dataSource = new SqlConnectionStringBuilder(DefaultConnection).DataSource;
            string port = dataSource.Contains(",") ? dataSource.Split(',')[1] : "1433";
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..");
            server = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{Path.Combine(root, "stubs", "SqlServer", "bin", "Debug", "SqlServerStandIn.dll")}\" --data \"{DataFolder}\" --port {port}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine(); // "... listening on 127.0.0.1:<port>"
        }

        public static string ConnectionString(string database) => new SqlConnectionStringBuilder(DefaultConnection) { InitialCatalog = database }.ToString();

        /// <summary>Runs a batch on a database of the stand-in.</summary>
        public static void Execute(string database, string sql)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a script file on a database of the stand-in, batch by batch (batches end at lines that are only GO).</summary>
        public static void ExecuteScript(string database, string file)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            {
                connection.Open();
                foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0) continue;
                    using (var command = new SqlCommand(batch, connection)) command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs a job's steps in an AppDomain of its own, where the programs' configuration is read as they
        /// read it (see DefaultConnection above); the caller reads what the steps SetData, then unloads it.
        /// </summary>
        public static AppDomain Run(string name, CrossAppDomainDelegate steps)
        {
            var domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(steps);
            return domain;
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
