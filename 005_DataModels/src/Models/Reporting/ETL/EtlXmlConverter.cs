using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace DataModels.Models.Reporting.ETL
{
    /// <summary>
    /// Turns the ETL tables of a report into the XML payloads the exchange database loads, one
    /// document per table. The report's original data set supplies each table's column types
    /// ("T_schema_table": ColumnName, DataType) and schema hash ("T_schema_table_hash": HashValue).
    /// </summary>
    public class EtlXmlConverter
    {
        private readonly DataSet originalDataSet;

        public EtlXmlConverter(DataSet originalDataSet)
        {
            this.originalDataSet = originalDataSet;
        }

        /// <summary>
        /// &lt;ETLPayload TableName="T" SchemaHash="..."&gt; with the table's columns and its rows; a
        /// null cell is left out of its row. Schema tables and etl_tables carry no rows and are
        /// skipped.
        /// </summary>
        public List<XDocument> ConvertDataSetToXml(DataSet dataset)
        {
            var documents = new List<XDocument>();
            foreach (DataTable table in dataset.Tables)
            {
                if (table.TableName.Contains("_schema") || table.TableName == "etl_tables")
                    continue;

                DataTable schemaTable = originalDataSet?.Tables[table.TableName + "_schema_table"];
                DataTable hashTable = originalDataSet?.Tables[table.TableName + "_schema_table_hash"];

                var columns = new XElement("Columns");
                foreach (DataColumn column in table.Columns)
                {
                    string dataType = null;
                    if (schemaTable != null)
                        foreach (DataRow schemaRow in schemaTable.Rows)
                            if (schemaRow["ColumnName"].ToString() == column.ColumnName)
                                dataType = schemaRow["DataType"].ToString();
                    columns.Add(new XElement("Column", new XAttribute("Name", column.ColumnName), new XAttribute("DataType", dataType ?? string.Empty)));
                }

                var rows = new XElement("Rows");
                foreach (DataRow row in table.Rows)
                {
                    var rowElement = new XElement("Row");
                    foreach (DataColumn column in table.Columns)
                    {
                        object value = row[column];
                        if (value == DBNull.Value)
                            continue;
                        string text = value is DateTime date
                            ? date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)
                            : Convert.ToString(value, CultureInfo.InvariantCulture);
                        rowElement.Add(new XElement(XmlConvert.EncodeLocalName(column.ColumnName), text));
                    }
                    rows.Add(rowElement);
                }

                string schemaHash = hashTable != null && hashTable.Rows.Count > 0 ? hashTable.Rows[0][0].ToString() : null;
                var payload = new XElement("ETLPayload", new XAttribute("TableName", table.TableName), columns, rows);
                if (schemaHash != null)
                    payload.Add(new XAttribute("SchemaHash", schemaHash));
                documents.Add(new XDocument(payload));
            }
            return documents;
        }
    }
}
