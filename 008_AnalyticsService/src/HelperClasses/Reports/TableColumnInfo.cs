namespace Analytics.Service.HelperClasses.Reports
{
    /// <summary>
    /// One column of a report table: its name, SQL Server data type and whether it takes nulls.
    /// </summary>
    public class TableColumnInfo
    {
        public string Name { get; set; }

        public string SqlDataType { get; set; }

        public bool IsNullable { get; set; }
    }
}
