/*
 * Describes source tables and columns and turns them into SQL Server CREATE TABLE text. A
 * DatabaseColumn maps its OLE DB type number to a SQL type name, then adds a length suffix and
 * nullability. DatabaseTable joins its columns' fragments into one drop-then-create batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UIComponents.HelperClasses.Migration
{
    internal class DatabaseColumn
    {
        public string Name { get; set; }
        public int DataType { get; set; }
        public virtual bool IsNullable { get; set; }
        public virtual Nullable<long> Length { get; set; }

        /// <summary>
        /// Compares DataType with OleDbType values cast to int. Integer and SmallInt both widen to
        /// bigint, UnsignedTinyInt is grouped with the floating types as float, and any type not
        /// listed falls back to nvarchar.
        /// </summary>
        protected virtual string TranslateDataType()
        {
            if (DataType == (int)System.Data.OleDb.OleDbType.WChar)
            {
                return "nvarchar";
            }
            else if (DataType == (int)System.Data.OleDb.OleDbType.Integer || DataType == (int)System.Data.OleDb.OleDbType.SmallInt)
            {
                return "bigint";
            }
            else if (DataType == (int)System.Data.OleDb.OleDbType.Date)
            {
                return "datetime";
            }
            else if (DataType == (int)System.Data.OleDb.OleDbType.Boolean)
            {
                return "bit";
            }
            else if (DataType == (int)System.Data.OleDb.OleDbType.Double || DataType == (int)System.Data.OleDb.OleDbType.Single || DataType == (int)System.Data.OleDb.OleDbType.UnsignedTinyInt)
            {
                return "float";
            }
            else if (DataType == (int)System.Data.OleDb.OleDbType.Guid)
            {
                return "uniqueidentifier";
            }
            else if (DataType == (int)System.Data.OleDb.OleDbType.Binary)
                return "VARBINARY";
            else
                return "nvarchar";
        }

        public string GetColumnNullability()
        {
            if (IsNullable)
                return "NULL";
            return "NOT NULL";
        }

        /// <summary>
        /// The rules apply in order: bit never gets a length; a Length of 0 gives (MAX) for any
        /// type; a char type with -1 or null also gives (MAX); any other non-null Length gives (n);
        /// otherwise nothing is added. E.g. WChar with 50 gives "(50)", and Date with null gives
        /// "".
        /// </summary>
        public string GetColumnLength()
        {
            if (this.TranslateDataType() == "bit")
                return String.Empty;
            if (this.Length == 0 || (this.TranslateDataType().Contains("char") && (this.Length == -1 || this.Length == null)))
                return "(MAX)";
            else if (this.Length != null)
                return string.Format("({0})", this.Length);
            return String.Empty;
        }

        public string GenerateDllStatementForColumn()
        {
            string columnType = this.TranslateDataType();
            string columnLength = this.GetColumnLength();
            string columnName = this.Name;
            string columnNullability = this.GetColumnNullability();
            // Example: Name "Notes", WChar, Length -1 and nullable gives "[Notes][nvarchar](MAX)
            // NULL".
            return $"[{ columnName }]" + $"[{ columnType }]" + columnLength + $" { columnNullability }";
        }

        public override string ToString()
        {
            return Name + " DataType " + DataType;
        }
    }

    internal class DatabaseTable
    {
        public string TableName { get; set; }
        public List<DatabaseColumn> Columns { get; } = new List<DatabaseColumn>();

        /// <summary>
        /// Drops any existing table of the same name before creating it, so its rows are lost;
        /// columns appear in list order, e.g. "drop table IF EXISTS [dbo].[T];CREATE TABLE
        /// [dbo].[T]([Id][bigint] NOT NULL)".
        /// </summary>
        public string GenerateDdlCommand()
        {
            // Generate ddl to create a corresponding sql table
            return $"drop table IF EXISTS [dbo].[{ this.TableName }];" +
                $"CREATE TABLE [dbo].[{ this.TableName }]({string.Join(",", Columns.Select(s => s.GenerateDllStatementForColumn()).ToList()) })";
        }
        public override string ToString()
        {
            return TableName;
        }
    }
}
