namespace UIComponents.Models
{
    /// <summary>
    /// A data file with the connection template that opened it and the resulting connection.
    /// </summary>
    public class ConnectionString
    {
        public string Filename { get; set; }
        public string Template { get; set; }
        public string Connection { get; set; }
    }
}
