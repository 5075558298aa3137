/*
 * Describes one job that Program reads from JSON: build a schema dump, bulk copy into SQL Server,
 * or run a parameterized query against an Access file. Collections and ResultDirectory start
 * non-null, so JSON keys that are left out still leave usable defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorlaZo.Models
{
    public class ExecutionContextInformation
    {
        public string BulkCopyTableName { get; set; }

        public string DestinationConnectionString { get; set; }

        public bool IsBulkCopy { get; set; }

        public List<DatabaseColumnMapping> DatabaseColumnMappings { get; set; } = new List<DatabaseColumnMapping>();

        public string CommandText { get; set; }

        public bool GetSchema { get; set; }

        public string SchemaName { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// Defaults to a new GUID-named folder under the temp path, so each run that sets no
        /// directory writes to a folder of its own.
        /// </summary>
        public string ResultDirectory { get; set; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public List<CommandParameter> CommandParameters { get; set; } = new List<CommandParameter>();
    }

    public class DatabaseColumnMapping
    {
        public string Name { get; set; }
    }

    public class CommandParameter
    {
        public string ParameterName { get; set; }

        public object Value { get; set; }
    }
}
