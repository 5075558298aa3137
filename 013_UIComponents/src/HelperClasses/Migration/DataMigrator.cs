/*
 * Copies a database's table structure by reading schema metadata from a source connection and
 * running matching DDL on a destination. `GenerateDdl` lists source tables, attaches column
 * descriptions to each, and joins every table's `GenerateDdlCommand` output into one batch that it
 * executes once. Column details come from OLE DB typed fields when the source is an
 * `OleDbConnection`. Otherwise they come from SQL Server-style string fields via
 * `SqlServerDatabaseColumn`, which adjusts nullability, type text and length for DDL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using DataModels.Databases;

namespace UIComponents.HelperClasses.Migration
{
    class DataMigrator
    {
        /// <summary>
        /// Replaced wholesale on each `GenerateDdl` call, so it reflects only the most recent
        /// source.
        /// </summary>
        public List<DatabaseTable> Tables { get; private set; } = new List<DatabaseTable>();
        public void GenerateDdl(DbConnection sourceConnection, DbConnection destConnection)
        {
            // Connections are opened if needed but never closed here, so the caller still owns
            // them.
            if (!(sourceConnection.State == ConnectionState.Open))
                sourceConnection.Open();

            if (!(destConnection.State == ConnectionState.Open))
                destConnection.Open();

            var columnMetaDataTable = sourceConnection.GetSchema("Columns").AsEnumerable();
            var tableDataTable = sourceConnection.GetSchema("Tables").AsEnumerable();
             // Keeps any row whose `TABLE_TYPE` contains "TABLE" (such as "BASE TABLE") and drops
             // views.
             Tables = tableDataTable.Where(t => t.Field<string>("TABLE_TYPE").Contains("TABLE"))
                .Select(product => new DatabaseTable { TableName = product.Field<string>("TABLE_NAME") }).ToList();

            foreach (var table in Tables)
            {
				// OLE DB schema rows expose length as `long`, nullability as `bool` and type as an
				// `int` code. Every other connection type is read as strings and `int`s instead.
				if (typeof(OleDbConnection).IsAssignableFrom(sourceConnection.GetType()))
					table.Columns.AddRange(columnMetaDataTable.Where(s => s.Field<string>("TABLE_NAME") == table.TableName)
					   .Select(s => new DatabaseColumn {
						   Length = s.Field<long?>("CHARACTER_MAXIMUM_LENGTH"),
						   IsNullable = s.Field<bool>("IS_NULLABLE"),
						   DataType = s.Field<int>("DATA_TYPE"),
						   Name = s.Field<string>("COLUMN_NAME")
					}).ToList());
				else
					table.Columns.AddRange(columnMetaDataTable.Where(s => s.Field<string>("TABLE_NAME") == table.TableName)
					   .Select(s => new SqlServerDatabaseColumn
					   {
						   Length = s.Field<int?>("CHARACTER_MAXIMUM_LENGTH"),
						   SqlIsNullable = s.Field<string>("IS_NULLABLE"),
						   SqlDataType = s.Field<string>("DATA_TYPE"),
						   NumericPrecision = s.IsNull("NUMERIC_PRECISION") ? (int?)null : Convert.ToInt32(s["NUMERIC_PRECISION"]),
						   NumericScale = s.IsNull("NUMERIC_SCALE") ? (int?)null : Convert.ToInt32(s["NUMERIC_SCALE"]),
						   Name = s.Field<string>("COLUMN_NAME")
					}).ToList());
			}

			// Tables whose columns could not be matched in the column metadata are dropped, so no
			// empty CREATE statements are produced.
			Tables.RemoveAll(table => table.Columns.Count == 0);


			// Each command gets a newline and commands are separated by ";". For example, two
			// tables give "cmdA\n;cmdB\n".
			var ddl = string.Join(";",
				Tables.Where(s => s.Columns.Count > 0)
				.Select(s => s.GenerateDdlCommand() + Environment.NewLine).ToList());

            // The whole batch goes to the destination in one `ExecuteNonQuery`, so it runs as a
            // single command text.
            using (var command = destConnection.CreateCommand())
            {
                command.CommandText = ddl;
                command.ExecuteNonQuery();
            }
		}
    }

    class SqlServerDatabaseColumn : DatabaseColumn
    {
        public string SqlIsNullable { get; set; }
        public string SqlDataType { get; set; }
        public int? NumericPrecision { get; set; }
        public int? NumericScale { get; set; }
        /// <summary>
        /// The getter is derived only from `SqlIsNullable` ("yes" in any case means true). Values
        /// passed to the setter reach the base but are not read back here, and the getter needs
        /// `SqlIsNullable` to be set.
        /// </summary>
        public override bool IsNullable
        {
            get
            {
                if (SqlIsNullable.ToLower() == "yes")
                    return true;
                return false;
            }
            set => base.IsNullable = value;
        }

        /// <summary>
        /// "ntext" becomes NVARCHAR, and decimal/numeric with a known precision and scale gain
        /// them, so "decimal" with 18 and 2 gives "decimal(18,2)". Any other type text passes
        /// through unchanged.
        /// </summary>
        protected override string TranslateDataType()
        {
            var translatedDataType = SqlDataType;

            if(translatedDataType.ToLower() == "ntext")
                return "NVARCHAR";

            // decimal and numeric keep the source precision and scale.
            if ((translatedDataType.ToLower() == "decimal" || translatedDataType.ToLower() == "numeric")
                && NumericPrecision.HasValue && NumericScale.HasValue)
                return $"{translatedDataType}({NumericPrecision},{NumericScale})";

            return translatedDataType;
        }

        /// <summary>
        /// For ntext columns this always reports 0 regardless of the stored length. Other types
        /// return the stored value.
        /// </summary>
        public override long? Length
        {
            get
            {
                if (SqlDataType.ToLower() == "ntext")
                    return 0;
                
                return base.Length;
            }

            set => base.Length = value;
        }
    }
}
