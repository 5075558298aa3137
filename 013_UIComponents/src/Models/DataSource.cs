using System.Collections.Generic;

namespace UIComponents.Models
{
    /// <summary>
    /// Contents of the local data source file: the converted files of one conversion session.
    /// </summary>
    public class DataSource
    {
        public string SessionId { get; set; }
        public List<DataSourceFile> Files { get; set; } = new List<DataSourceFile>();
    }
}
