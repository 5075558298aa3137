/*
 * Lazily loads and caches a linking configuration. On access while the static cache is null, the
 * property getter decrypts a stored application setting and deserializes the resulting JSON into
 * the cache.
 */
using DataModels.Models.Reporting;
using DataModels.Security;
using Newtonsoft.Json;
using UIComponents.Models.Configurations;

namespace Analytics.HelperClasses
{
    public class GlobalConfigurationManager
    {
        static string _Secret;
        static LinkingTELBEZO2DatasetsConfig _LinkingTELBEZO2DatabasetsConfig;
        static GlobalConfigurationManager()
        {
            _Secret = Analytics.Properties.Settings.Default.Architect;
        }
        public static LinkingTELBEZO2DatasetsConfig LinkingTELBEZO2DatabasetsConfig
        {
            get
            {
                if (_LinkingTELBEZO2DatabasetsConfig == null)
                {
                    GetLinkingTELBEZO2DatabasetsConfig();
                }
                return _LinkingTELBEZO2DatabasetsConfig;
            }
        }

        static void GetLinkingTELBEZO2DatabasetsConfig()
        {
            var text = DataTransformation.Decrypt(Analytics.Properties.Settings.Default.LinkingTELBEZO2DatabasetsConfig);
            // If the decrypted text is blank, the cache stays null, so the getter returns null and
            // retries the load on every later access.
            if (string.IsNullOrWhiteSpace(text)) { return; }
            _LinkingTELBEZO2DatabasetsConfig =
                JsonConvert.DeserializeObject<LinkingTELBEZO2DatasetsConfig>(text);
        }
    }

}
