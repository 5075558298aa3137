using System;
using System.Data;

namespace DataModels.Models.Reporting.ETL
{
    /// <summary>
    /// A report table whose columns come from the query or the report file rather than from a
    /// class; its rows are DynamicRecordRow.
    /// </summary>
    public class DynamicDataTable : DataTable
    {
        /// <summary>
        /// Used by Clone and Copy, which create the table through its type.
        /// </summary>
        private DynamicDataTable()
        {
        }

        public DynamicDataTable(string tableName)
            : base(tableName)
        {
        }

        /// <summary>
        /// isGeneric marks a table of a generic report, whose columns are read from a stored schema
        /// afterwards.
        /// </summary>
        public DynamicDataTable(string tableName, bool isGeneric)
            : base(tableName)
        {
        }

        public DynamicRecordRow this[int index]
        {
            get { return (DynamicRecordRow)Rows[index]; }
        }

        public DynamicRecordRow GetNewRow()
        {
            return (DynamicRecordRow)NewRow();
        }

        protected override Type GetRowType()
        {
            return typeof(DynamicRecordRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new DynamicRecordRow(builder);
        }

        protected override DataTable CreateInstance()
        {
            return new DynamicDataTable();
        }
    }
}
