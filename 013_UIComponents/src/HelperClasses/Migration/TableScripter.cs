using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace UIComponents.HelperClasses.Migration
{
    /// <summary>
    /// Scripts SQL Server tables for the columns of a DataTable, so that rows of a generic report
    /// table can be bulk-copied into a table of the same shape.
    /// </summary>
    public static class TableScripter
    {
        /// <summary>
        /// The column names of the table; empty when there is no such table.
        /// </summary>
        public static List<string> GetAllColumnNamesOfATable(string tableName, SqlConnection connection)
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
            var columnNames = new List<string>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName ORDER BY ORDINAL_POSITION";
                command.Parameters.AddWithValue("@tableName", tableName);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        columnNames.Add(reader.GetString(0));
                }
            }
            return columnNames;
        }

        public static string[] BuildCreateTableScript(DataTable table)
        {
            var columns = table.Columns.Cast<DataColumn>().Select(c => QuoteName(c.ColumnName) + " " + GetSqlType(c.DataType) + " NULL");
            return new[] { "CREATE TABLE " + QuoteName(table.TableName) + " (" + string.Join(", ", columns) + ")" };
        }

        /// <summary>
        /// One ALTER TABLE ... ADD per column, on the table each column belongs to.
        /// </summary>
        public static string[] AddsColumnsToATable(List<DataColumn> columns)
        {
            return columns.Select(c => "ALTER TABLE " + QuoteName(c.Table.TableName) + " ADD " + QuoteName(c.ColumnName) + " " + GetSqlType(c.DataType) + " NULL").ToArray();
        }

        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string GetSqlType(Type type)
        {
            if (type == typeof(int)) return "int";
            if (type == typeof(long)) return "bigint";
            if (type == typeof(short)) return "smallint";
            if (type == typeof(byte)) return "tinyint";
            if (type == typeof(bool)) return "bit";
            if (type == typeof(DateTime)) return "datetime";
            if (type == typeof(double)) return "float";
            if (type == typeof(float)) return "real";
            if (type == typeof(decimal)) return "decimal(38, 10)";
            if (type == typeof(Guid)) return "uniqueidentifier";
            if (type == typeof(byte[])) return "varbinary(max)";
            return "nvarchar(max)";
        }
    }
}
