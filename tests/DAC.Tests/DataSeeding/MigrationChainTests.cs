using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using System.Text.RegularExpressions;
using DataModels.Databases;
using DataSeeding.Migrations;
using Xunit;

namespace DAC.Tests.DataSeeding
{
    public class MigrationChainTests
    {
        private const string ConnectionString = "Data Source=(local);Initial Catalog=DAC;Integrated Security=True";

        // EF asks the server for its version unless it is given a manifest token; with one it scripts offline.
        private class SqlServer2008Token : IManifestTokenResolver
        {
            public string ResolveManifestToken(DbConnection connection) => "2008";
        }

        [Fact]
        public void ScriptFromAnEmptyDatabaseCreatesEveryTableAndColumnTheContextMaps()
        {
            // EF fixes its configuration once per AppDomain: a fresh one takes the token whatever ran before.
            AppDomain domain = AppDomain.CreateDomain("migrations", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ScriptWholeChain);
                var mapped = (string[])domain.GetData("mapped");
                var missing = (string[])domain.GetData("missing");
                var missingColumns = (string[])domain.GetData("missingColumns");

                Assert.True(mapped.Length > 30, string.Join(", ", mapped));
                Assert.Empty(missing);
                Assert.True(missingColumns.Length == 0, string.Join(", ", missingColumns));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ScriptWholeChain()
        {
            DbConfiguration.Loaded += (sender, e) => e.ReplaceService<IManifestTokenResolver>((service, key) => new SqlServer2008Token());

            var configuration = new Configuration { TargetDatabase = new DbConnectionInfo(ConnectionString, "System.Data.SqlClient") };
            var migrator = new DbMigrator(configuration);
            // No target: EF scripts up to the last migration and then checks that its snapshot equals the model.
            string script = new MigratorScriptingDecorator(migrator).ScriptUpdate("0", null);

            // The columns each table has once the script has run: created, added, renamed, dropped.
            // SQL Server compares names without case (ReportSubmissions keeps the key ID that maps Id).
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(script, @"CREATE TABLE \[dbo\]\.\[(?<t>\w+)\] \((?:\s+\[(?<c>\w+)\][^\n]*)+"
                + @"|ALTER TABLE \[dbo\]\.\[(?<t>\w+)\] (?:ADD |(?<drop>DROP COLUMN ))\[(?<c>\w+)\]"
                + @"|N'dbo\.(?<t>\w+)\.(?<old>\w+)', @newname = N'(?<c>\w+)', @objtype = N'COLUMN'"))
            {
                string table = m.Groups["t"].Value + ".";
                columns.Remove(table + m.Groups["old"].Value);
                foreach (Capture column in m.Groups["c"].Captures)
                {
                    if (m.Groups["drop"].Success) columns.Remove(table + column.Value); else columns.Add(table + column.Value);
                }
            }

            // Reading the mapping must not make EF create the database.
            Database.SetInitializer<DACDbContext>(null);
            using (var db = new DACDbContext(ConnectionString))
            {
                var sets = ((IObjectContextAdapter)db).ObjectContext.MetadataWorkspace
                    .GetItems<EntityContainer>(DataSpace.SSpace).Single().EntitySets;
                string[] mapped = sets.Select(s => s.Table ?? s.Name).Distinct().ToArray();
                AppDomain.CurrentDomain.SetData("mapped", mapped);
                AppDomain.CurrentDomain.SetData("missing", mapped.Where(t => !script.Contains("CREATE TABLE [dbo].[" + t + "]")).ToArray());
                AppDomain.CurrentDomain.SetData("missingColumns", sets.SelectMany(s => s.ElementType.Properties.Select(p => (s.Table ?? s.Name) + "." + p.Name))
                    .Where(c => !columns.Contains(c)).ToArray());
            }
        }
    }
}
