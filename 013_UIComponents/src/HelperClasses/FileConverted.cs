namespace UIComponents.HelperClasses
{
    /// <summary>
    /// The JSON result of one Access file converted to a SQL Server database, left in the
    /// converted-files folder for the analytics app.
    /// </summary>
    public class FileConverted
    {
        public string MSAccessFilePath { get; set; }
        public string SQL_Server_ConnectionString { get; set; }
        public string FacilityName { get; set; }
        public string ExceptionMessage { get; set; }
        public string LongExceptionMessage { get; set; }
    }
}
