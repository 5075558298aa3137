/*
 * Drives CompatibleMsAccesObjectsCreator.CreateDatabaseObjects through a subclass whose
 * CreateSystemDataCompatibleConnection override returns an in-memory RecordingDatabase. That
 * object acts as both the connection and the command. It answers "SELECT COUNT" existence checks
 * from its Existing list, throws for statements containing FailingText, and records every other
 * statement in Executed. The tests then assert on how many statements of each kind were recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UIComponents.HelperClasses.Migration;
using Xunit;

namespace DAC.Tests.UIComponents
{
    /// <summary>
    /// The Access-compatibility objects (indexes, DateSerial, DateValue, DropConnections) that
    /// 012 adds to an imported database, run against a recording connection.
    /// </summary>
    public class CompatibleMsAccesObjectsCreatorTests
    {
        /// <summary>
        /// Nothing exists and nothing fails, so all 14 index statements, both functions and the
        /// procedure are recorded.
        /// </summary>
        [Fact]
        public void NewDatabaseGetsTheIndexesFunctionsAndProcedure()
        {
            var database = new RecordingDatabase();
            new Creator(database).CreateDatabaseObjects();

            Assert.Equal(14, database.Executed.Count(c => c.StartsWith("CREATE INDEX")));
            Assert.Contains(database.Executed, c => c.StartsWith("CREATE FUNCTION dbo.DateSerial"));
            Assert.Contains(database.Executed, c => c.StartsWith("CREATE FUNCTION dbo.DateValue"));
            Assert.Contains(database.Executed, c => c.StartsWith("CREATE PROCEDURE dbo.DropConnections"));
        }

        [Fact]
        public void ExistingFunctionIsKeptAndAFailingIndexDoesNotStopTheRest()
        {
            // Every index statement on tblappointments throws. The count drops from 14 to 11, so
            // three statements fail and the creator still runs the rest.
            var database = new RecordingDatabase { FailingText = "ON tblappointments(" };
            // The existence query for dbo.DateValue now counts 1. The test expects the creator to
            // skip that function in that case.
            database.Existing.Add("dbo.DateValue");
            new Creator(database).CreateDatabaseObjects();

            Assert.Equal(11, database.Executed.Count(c => c.StartsWith("CREATE INDEX")));
            Assert.DoesNotContain(database.Executed, c => c.StartsWith("CREATE FUNCTION dbo.DateValue"));
            Assert.Contains(database.Executed, c => c.StartsWith("CREATE FUNCTION dbo.DateSerial"));
            Assert.Contains(database.Executed, c => c.StartsWith("CREATE PROCEDURE dbo.DropConnections"));
        }

        private class Creator : CompatibleMsAccesObjectsCreator
        {
            private readonly RecordingDatabase database;

            /// <summary>
            /// The override below supplies the connection, so this connection string is never
            /// opened.
            /// </summary>
            public Creator(RecordingDatabase database) : base("Data Source=unused", 30)
            {
                this.database = database;
            }

            protected override ISystemDataCompatibleConnection CreateSystemDataCompatibleConnection() => database;
        }

        /// <summary>
        /// Stands in for SQL Server: the existence checks count the objects it already has, every
        /// other statement is recorded as executed unless it matches FailingText.
        /// </summary>
        private class RecordingDatabase : ISystemDataCompatibleConnection, ISystemDataCompatibleCommand
        {
            public List<string> Existing { get; } = new List<string>();
            public List<string> Executed { get; } = new List<string>();
            public string FailingText { get; set; }
            public string CommandText { get; set; }
            public int CommandTimeout { get; set; }

            public void Open() { }
            /// <summary>
            /// Returning itself means the CommandText the creator sets is the one ExecuteScalar
            /// reads. ExecuteScalar is the only execute method, so every statement passes through
            /// it.
            /// </summary>
            public ISystemDataCompatibleCommand CreateCommand() => this;
            public void Dispose() { }

            public object ExecuteScalar()
            {
                // The existence check comes before the FailingText test, so existence queries
                // never throw. For example, a count query containing "dbo.DateValue" returns 1
                // when that name is in Existing, otherwise 0.
                if (CommandText.StartsWith("SELECT COUNT"))
                    return Existing.Count(name => CommandText.Contains(name));
                // A failing statement is not added to Executed, so Executed lists only the
                // statements that succeeded.
                if (FailingText != null && CommandText.Contains(FailingText))
                    throw new InvalidOperationException("Invalid object name");
                Executed.Add(CommandText);
                return null;
            }
        }
    }
}
