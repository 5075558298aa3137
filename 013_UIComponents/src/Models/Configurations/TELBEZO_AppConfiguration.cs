/*
 * Configuration deriving from BaseConfig that adds a query compatibility setting defaulting to
 * MSAccess.
 */
using Newtonsoft.Json;
using UIComponents.HelperClasses;

namespace UIComponents.Models.Configurations
{
    public class TELBEZO_AppConfiguration : BaseConfig
    {
        public QueryCompatibility QueryCompatibility { get; set; } = QueryCompatibility.MSAccess;
    }
}
