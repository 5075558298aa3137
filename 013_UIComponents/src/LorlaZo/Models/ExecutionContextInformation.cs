/*
 * Holds the settings for one execution: a bulk-copy destination with column mappings, a command
 * with parameters and a schema option, an input file path and a directory for results.
 */
using System;
using System.Collections.Generic;

namespace LorlaZo.Models
{
    public class ExecutionContextInformation
    {
        #region BulkCopyDestination
        public string BulkCopyTableName { get; set; }
        public string DestinationConnectionString { get; set; }
        /// <summary>
        /// Both lists start empty, so callers can add entries without first creating the list.
        /// </summary>
        public List<DatabaseColumnMapping> DatabaseColumnMappings { get; set; } = new List<DatabaseColumnMapping>();
        public bool IsBulkCopy { get; set; }
        #endregion
        #region DataAccess
        public string CommandText { get; set; }
        public List<CommandParameter> CommandParameters { get; set; } = new List<CommandParameter>();
        public bool GetSchema { get; set; }
        public string SchemaName { get; set;}
        #endregion

        public string FilePath { get; set; }
        /// <summary>
        /// Each instance gets its own path, a new GUID-named subfolder under the temp folder; the
        /// folder is not created here.
        /// </summary>
        public string ResultDirectory { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(),Guid.NewGuid().ToString());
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
