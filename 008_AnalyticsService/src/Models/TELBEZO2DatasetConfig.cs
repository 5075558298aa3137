/*
 * Holds the settings row of a TELBEZO2 database and derives its schema version. GetConfig selects
 * every column of tblConfig through TELBEZO2Connection.RunQuery without removing columns and takes
 * the first row. It copies each column, by reflection, into the public property with the same
 * name, ignoring case. DatabaseVersion then turns the numeric DBVersion into a Version, or
 * DBVersionMod2 when DBVersion is empty.
 */
using DataModels;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using UIComponents;
using UIComponents.Models;

namespace Analytics.Service.Models
{
    public sealed class TELBEZO2DatasetConfig : ModelBase
    {
        #region Properties

        public int? RegionCode { get; private set; }
        public int? DistrictCode { get; private set; }
        public int? FacilityCode { get; private set; }
        public double? DBVersion { get; private set; }
        public string HFRCode { get; private set; }
        public string HFRRegionCode { get; private set; }
        public string HFRDistrictCode { get; private set; }
        public string HFRFacilityCode { get; private set; }
        public string HFRHealthCentreCode { get; private set; }
        public DateTime? RowVersion { get; private set; }
        public int? ClientIDGenerationMode { get; private set; }
        public bool? UseFinger { get; private set; }
        public string FormNumber { get; private set; }
        public string FacilitySignature { get; private set; }
        public double? DBVersionMod2 { get; private set; }
        public string FacilityBiomServer { get; private set; }
        public string FacilityBiomPort { get; private set; }
        public string CentralBiomServer { get; private set; }
        public string CentralBiomPort { get; private set; }
        /// <summary>
        /// DBVersion wins when both are set. The result is null when neither is set or when the
        /// number cannot form a Version.
        /// </summary>
        public Version DatabaseVersion
        {
            get
            {
                if (this.DBVersion.HasValue)
                {
                    return TELBEZO2DatasetConfig.GetVersion(this.DBVersion.Value);
                }
                else if (this.DBVersionMod2.HasValue)
                {
                    return TELBEZO2DatasetConfig.GetVersion(this.DBVersionMod2.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Formats the number with invariant "g" and parses the text as a Version, which needs two
        /// to four parts. So 3.5 gives 3.5, and 3.15 gives minor 15, which ranks above 3.2. The
        /// double 3.10 prints as 3.1, and a whole number such as 4 prints as "4", which fails to
        /// parse and returns null.
        /// </summary>
        private static Version GetVersion( double fVersion )
        {
            if(Version.TryParse(fVersion.ToString("g", System.Globalization.CultureInfo.InvariantCulture), out Version version))
            {
                return version;
            }else
            {
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The query runs with no parameters and keeps every column. closeConnection keeps its
        /// default, so the connection stays open. The result is null when the entry has no
        /// connection or tblConfig has no rows.
        /// </summary>
        public static TELBEZO2DatasetConfig GetConfig(TELBEZO2Connection telbezo2Connection)
        {
            Query query = Query.Parse("SELECT * FROM tblConfig");
            return TELBEZO2DatasetConfig.GetConfig(TELBEZO2Connection.RunQuery(telbezo2Connection, query, null, null, null, false)); 
        }

        private static TELBEZO2DatasetConfig GetConfig(DataTable dataTable)
        {
            if (dataTable == null)
            {
                return null;
            }

            if (dataTable.Rows.Count == 0)
            {
                return null;
            }

            // Only the first row is read, and any further rows are ignored.
            DataRow configRow = dataTable.Rows[0];

            TELBEZO2DatasetConfig config = new TELBEZO2DatasetConfig();
            Type configType = config.GetType();

            BindingFlags bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
            List<PropertyInfo> properties = configType.GetProperties(bindingFlags).ToList();
            // Each matched property is removed from the list, so when two columns differ only by
            // case, the first one sets the property. Columns without a matching property are
            // ignored, and properties without a column stay null.
            foreach (DataColumn column in dataTable.Columns)
            {
                foreach (PropertyInfo property in properties)
                {
                    if (property.Name.Equals(column.ColumnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        object value = configRow[column];
                        if (value == DBNull.Value)
                        {
                            value = null;
                        }
                        // Values are assigned without conversion, so the column's type must fit
                        // the property type, for example an int column for an int? property.
                        // SetValue reaches the private setters.
                        property.SetValue(config, value);
                        properties.Remove(property);
                        break;
                    }
                }
            }

            return config;
        }
        #endregion
    }
}
