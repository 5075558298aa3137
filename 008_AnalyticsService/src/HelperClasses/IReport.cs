/*
 * Shared state every report carries: a query map keyed by title, the dataset queries run on,
 * connection details, a connection string and a database context.
 */
using System.Collections.Generic;
using UIComponents.Models;
using Analytics.Service.Models;
using DataModels.Databases;

namespace Analytics.Service.HelperClasses
{
    public interface IReport
    {
        Dictionary<string, DataModels.Models.Reporting.Query> queries { get; set; }

        UIComponents.Models.Dataset dataset { get; set; }

        Analytics.Service.Models.TELBEZO2Connection TELBEZO2Connection { get; set; }

        string ConnectionString { get; set; }
        DACDbContext db { get; set; }
        
    }
}
