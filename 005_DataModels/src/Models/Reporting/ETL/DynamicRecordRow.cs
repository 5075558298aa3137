/*
 * Gives a DataTable row typed report fields, storing each one in a row column named after its
 * property. Getters go through GetField, which treats a missing column, DBNull and blank text
 * alike as no value, then convert stored text with the invariant culture. Setters go through
 * SetField, which adds the column on first write and stores null as DBNull. A DateTime written
 * into a text column uses the same millisecond format that GetDateTime parses back, so a value
 * survives a round trip through a text-only table.
 */
using System;
using System.Data;
using System.Globalization;

namespace DataModels.Models.Reporting.ETL
{
    /// <summary>
    /// A row of a DynamicDataTable. Its report fields live in the row's own columns, so they travel
    /// with the table; a field whose column is missing reads as empty and adds the column when set.
    /// Text columns (as read back from a report file) are parsed into the field's type.
    /// </summary>
    public class DynamicRecordRow : DataRow, IQuickData
    {
        /// <summary>
        /// Rows are made only from the builder the table passes in; DynamicDataTable does this in
        /// NewRowFromBuilder, so each NewRow of that table yields this type.
        /// </summary>
        protected internal DynamicRecordRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        /// <summary>
        /// Folds a missing column, DBNull and blank text into null, so each typed getter needs one
        /// null check; a cell holding "  " reads as null instead of failing to parse.
        /// </summary>
        private object GetField(string column)
        {
            if (!Table.Columns.Contains(column))
                return null;
            object value = this[column];
            if (value == DBNull.Value)
                return null;
            if (value is string text && string.IsNullOrWhiteSpace(text))
                return null;
            return value;
        }

        private string GetString(string column)
        {
            return GetField(column)?.ToString();
        }

        private int? GetInt(string column)
        {
            object value = GetField(column);
            if (value == null)
                return null;
            // Text cells, as read back from a file, are parsed with the invariant culture; text
            // that is not an integer throws FormatException.
            if (value is string text)
                return int.Parse(text, CultureInfo.InvariantCulture);
            // Other cell types go through Convert, which rounds a fractional value to the nearest
            // even integer, so 2.5 becomes 2.
            return Convert.ToInt32(value);
        }

        private DateTime? GetDateTime(string column)
        {
            object value = GetField(column);
            if (value == null)
                return null;
            if (value is string text)
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            // A non-text cell must already hold a DateTime; any other type fails the cast.
            return (DateTime)value;
        }

        /// <summary>
        /// type is used only when the column is created; an existing column keeps its own type and
        /// the value is shaped to it.
        /// </summary>
        private void SetField(string column, object value, Type type)
        {
            // Rows already in the table get DBNull in a newly added column, which GetField reads
            // back as null.
            if (!Table.Columns.Contains(column))
                Table.Columns.Add(column, type);
            DataColumn dataColumn = Table.Columns[column];
            // Null, including an empty nullable, is stored as DBNull, which is why columns are
            // created with the non-nullable type.
            if (value == null)
                this[column] = DBNull.Value;
            else if (dataColumn.DataType == typeof(string) && value is DateTime date)
                this[column] = date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            else if (dataColumn.DataType == typeof(string))
                this[column] = Convert.ToString(value, CultureInfo.InvariantCulture);
            else
                this[column] = value;
        }

        public string Duration
        {
            get { return GetString(nameof(Duration)); }
            set { SetField(nameof(Duration), value, typeof(string)); }
        }

        public string report_year_month
        {
            get { return GetString(nameof(report_year_month)); }
            set { SetField(nameof(report_year_month), value, typeof(string)); }
        }

        /// <summary>
        /// The column is created as DateTime, not DateTime?, since a missing date is stored as
        /// DBNull.
        /// </summary>
        public DateTime? report_date
        {
            get { return GetDateTime(nameof(report_date)); }
            set { SetField(nameof(report_date), value, typeof(DateTime)); }
        }

        public DateTime? report_end_date
        {
            get { return GetDateTime(nameof(report_end_date)); }
            set { SetField(nameof(report_end_date), value, typeof(DateTime)); }
        }

        public DateTime? report_week_end_date
        {
            get { return GetDateTime(nameof(report_week_end_date)); }
            set { SetField(nameof(report_week_end_date), value, typeof(DateTime)); }
        }

        public int? annual_facility_ip_assignment_id
        {
            get { return GetInt(nameof(annual_facility_ip_assignment_id)); }
            set { SetField(nameof(annual_facility_ip_assignment_id), value, typeof(int)); }
        }

        #region IQuickData
        public int? FacilityId
        {
            get { return GetInt(nameof(FacilityId)); }
            set { SetField(nameof(FacilityId), value, typeof(int)); }
        }

        public int? PeriodId
        {
            get { return GetInt(nameof(PeriodId)); }
            set { SetField(nameof(PeriodId), value, typeof(int)); }
        }

        public string Region
        {
            get { return GetString(nameof(Region)); }
            set { SetField(nameof(Region), value, typeof(string)); }
        }

        public string Council
        {
            get { return GetString(nameof(Council)); }
            set { SetField(nameof(Council), value, typeof(string)); }
        }

        public string Facility
        {
            get { return GetString(nameof(Facility)); }
            set { SetField(nameof(Facility), value, typeof(string)); }
        }

        /// <summary>
        /// IQuickData needs a non-nullable date, so a missing or blank value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime PeriodStartDate
        {
            get { return GetDateTime(nameof(PeriodStartDate)) ?? DateTime.MinValue; }
            set { SetField(nameof(PeriodStartDate), value, typeof(DateTime)); }
        }

        public DateTime PeriodEndDate
        {
            get { return GetDateTime(nameof(PeriodEndDate)) ?? DateTime.MinValue; }
            set { SetField(nameof(PeriodEndDate), value, typeof(DateTime)); }
        }

        public string DATIM_Uid
        {
            get { return GetString(nameof(DATIM_Uid)); }
            set { SetField(nameof(DATIM_Uid), value, typeof(string)); }
        }

        public string Agency
        {
            get { return GetString(nameof(Agency)); }
            set { SetField(nameof(Agency), value, typeof(string)); }
        }

        public string Partner
        {
            get { return GetString(nameof(Partner)); }
            set { SetField(nameof(Partner), value, typeof(string)); }
        }

        public int? Tier
        {
            get { return GetInt(nameof(Tier)); }
            set { SetField(nameof(Tier), value, typeof(int)); }
        }

        public string TELBEZO2Version
        {
            get { return GetString(nameof(TELBEZO2Version)); }
            set { SetField(nameof(TELBEZO2Version), value, typeof(string)); }
        }

        public string HFR_Code
        {
            get { return GetString(nameof(HFR_Code)); }
            set { SetField(nameof(HFR_Code), value, typeof(string)); }
        }

        public string TELBEZOAnalyticsVersion
        {
            get { return GetString(nameof(TELBEZOAnalyticsVersion)); }
            set { SetField(nameof(TELBEZOAnalyticsVersion), value, typeof(string)); }
        }

        public DateTime? DateReceived
        {
            get { return GetDateTime(nameof(DateReceived)); }
            set { SetField(nameof(DateReceived), value, typeof(DateTime)); }
        }

        public DateTime? DateGenerated
        {
            get { return GetDateTime(nameof(DateGenerated)); }
            set { SetField(nameof(DateGenerated), value, typeof(DateTime)); }
        }

        public int MonthFactor
        {
            // A missing count reads as 0, as does RoutineTaskQueryId below.
            get { return GetInt(nameof(MonthFactor)) ?? 0; }
            set { SetField(nameof(MonthFactor), value, typeof(int)); }
        }

        public int RoutineTaskQueryId
        {
            get { return GetInt(nameof(RoutineTaskQueryId)) ?? 0; }
            set { SetField(nameof(RoutineTaskQueryId), value, typeof(int)); }
        }
        #endregion
    }
}
