using System.Collections.Generic;

namespace CoreComponents.Models
{
    /// <summary>
    /// Facility mode: the data comes from the facility's own export service. AuthenticationKey is
    /// kept encrypted.
    /// </summary>
    public class FacilityModeConfiguration
    {
        public string AuthenticationKey { get; set; }

        public string ExportConnectionString { get; set; }

        public string ExportForAnalysisDatabase { get; set; }

        public string HFRCode { get; set; }
    }

    /// <summary>
    /// Non-facility mode: the data comes from linked data source files.
    /// </summary>
    public class NonFacilityModeConfiguration
    {
        public string Directory { get; set; }

        public List<DatasourceFileConfiguration> DatasourceFileConfigurations { get; set; }
    }

    /// <summary>
    /// One linked data source file; the connection string is kept encrypted.
    /// </summary>
    public class DatasourceFileConfiguration
    {
        public string MS_AccessFilePath { get; set; }

        public string ConnectionString { get; set; }

        public bool? Unlinked { get; set; }
    }
}
