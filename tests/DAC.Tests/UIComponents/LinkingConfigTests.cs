using System.IO;
using UIComponents.Components;
using UIComponents.HelperClasses;
using Xunit;

namespace DAC.Tests.UIComponents
{
    public class LinkingConfigTests
    {
        // On a fresh data folder the Analytics App hands LinkingTELBEZO2Datasets the configuration of
        // GetExportForAnalysisLocatorConfig: the default shipped in Config beside the program. Its
        // templates put the chosen file into an OleDb connection string, as LinkDataFile and
        // Dataset.GetDataset do. Opening it is left out: Mono's OleDbConnection throws, and its
        // finalizer then ends the test process.
        [Fact]
        public void ShippedConfigGivesAccessConnectionStringsForAChosenFile()
        {
            string dataConfig = Path.Combine(GenericTools.GetAppDataFolder(), "config");
            string existing = File.Exists(dataConfig) ? File.ReadAllText(dataConfig) : null;
            string file = Path.Combine(Path.GetTempPath(), "facility.mdb");
            try
            {
                if (existing != null) File.Delete(dataConfig);
                var config = GenericTools.GetExportForAnalysisLocatorConfig();

                Assert.Equal("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + file, string.Format(config.DATASET_CONNECTION_STRING_TEMPLATE_AFTER_v9, file, LinkingTELBEZO2Datasets.SECURED_MDW_FILENAME));
                Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file, string.Format(config.DATASET_CONNECTION_STRING_TEMPLATE_BEFORE_v9, file, LinkingTELBEZO2Datasets.SECURED_MDW_FILENAME));
            }
            finally
            {
                if (existing != null) File.WriteAllText(dataConfig, existing);
            }
        }
    }
}
