using System;
using System.Data;
using System.Globalization;

namespace UIComponents.Models
{
    /// <summary>
    /// Identifies the facility a dataset belongs to, from the first row of the dataset's config
    /// table, and finds it in the facility master list.
    /// </summary>
    public class FacilityLocationInfo
    {
        private const string HFR_CODE_COLUMN = "HFRCode";
        private const string DB_VERSION_COLUMN = "DBVersion";
        private const string DB_VERSION_MOD2_COLUMN = "DBVersionMod2";

        public string HFRCode { get; set; }

        /// <summary>
        /// Version of the dataset's database as written in its config table; null when absent.
        /// </summary>
        public double? DBVersion { get; set; }

        /// <summary>
        /// The facility of HFRCode in the master list; null when the list does not hold it.
        /// </summary>
        public HFRFacilityInfo HFRFacilityInfo { get; set; }

        /// <summary>
        /// Reads the facility of the dataset behind an open or closed connection. Returns null when
        /// the config table has no row or no HFR code.
        /// </summary>
        public static FacilityLocationInfo GetFacilityLocationDetails(IDbConnection connection, string configTableName)
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + configTableName;
                using (IDataReader reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    if (table.Rows.Count == 0)
                        return null;

                    DataRow row = table.Rows[0];
                    string hfrCode = GetText(row, HFR_CODE_COLUMN);
                    if (string.IsNullOrWhiteSpace(hfrCode))
                        return null;

                    return new FacilityLocationInfo
                    {
                        HFRCode = hfrCode,
                        DBVersion = GetNumber(row, DB_VERSION_COLUMN) ?? GetNumber(row, DB_VERSION_MOD2_COLUMN),
                        HFRFacilityInfo = HFRFacilityInfo.GetFacilityInfo(hfrCode)
                    };
                }
            }
        }

        private static string GetText(DataRow row, string columnName)
        {
            if (!row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value)
                return null;
            return Convert.ToString(row[columnName], CultureInfo.InvariantCulture).Trim();
        }

        private static double? GetNumber(DataRow row, string columnName)
        {
            double value;
            return double.TryParse(GetText(row, columnName), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }
    }
}
