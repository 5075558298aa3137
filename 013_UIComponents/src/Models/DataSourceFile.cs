namespace UIComponents.Models
{
    /// <summary>
    /// One converted data file of the local data source file; the connection string is kept
    /// encrypted.
    /// </summary>
    public class DataSourceFile
    {
        public string FacilityName { get; set; }
        public string AccessFilePath { get; set; }
        public string SQL_Sever_ConnectionString { get; set; }
        public string ExceptionMessage { get; set; }
        public string LongExceptionMessage { get; set; }
        public bool? UnLinked { get; set; }
    }
}
