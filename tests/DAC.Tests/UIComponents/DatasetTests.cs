/*
 * Writes a two-entry data source file through SafeDataSourceFileOperator and loads a Dataset for
 * the second entry. It then checks UnLink, ReLink and Delete against the file as read back and
 * against the deleted-dataset folder. The file's prior content and the folder's prior listing are
 * captured first, then restored or cleaned up in the finally block.
 */
using System;
using System.IO;
using System.Linq;
using DataModels.Security;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using UIComponents.Models;
using Xunit;

namespace DAC.Tests.UIComponents
{
    // Shares the machine's data source file with the Analytics converted-file test.
    [Collection("Data source file")]
    public class DatasetTests
    {
        // The Analytics "manage datasets" window unlinks, re-links and deletes converted datasets;
        // their entries live encrypted in the shared data source file.
        [Fact]
        public void UnlinkRelinkAndDeleteWorkOnTheDatasetsEntry()
        {
            string dataSourcePath = GenericTools.GetAppDataSourceFilePath();
            string existing = File.Exists(dataSourcePath) ? File.ReadAllText(dataSourcePath) : null;
            // A fresh GUID catalog makes this connection string unique, so only the Mwembeni entry
            // matches the dataset.
            string connectionString = "Data Source=localhost;Initial Catalog=" + Guid.NewGuid().ToString("N") + ";Integrated Security=True";
            // This snapshot lets the test count, and later remove, only the files added by Delete.
            string[] deletedBefore = Directory.GetFiles(GenericTools.GetAppDatasetDeletedFolder());
            try
            {
                var source = new DataSource();
                // Entries store their connection strings encrypted; the deleted entry is decrypted
                // below for comparison.
                source.Files.Add(new DataSourceFile { FacilityName = "Other", SQL_Sever_ConnectionString = DataTransformation.Encrypt("Data Source=localhost;Initial Catalog=other") });
                source.Files.Add(new DataSourceFile { FacilityName = "Mwembeni", SQL_Sever_ConnectionString = DataTransformation.Encrypt(connectionString) });
                SafeDataSourceFileOperator.Instance.WriteDataSource(source);
                var dataset = Dataset.GetDatasetFromLocalDb(connectionString);

                dataset.UnLink();
                // UnLinked is a bool?. The first entry stays null, showing UnLink changes only the
                // matching entry.
                Assert.Equal(new bool?[] { null, true }, SafeDataSourceFileOperator.Instance.ReadDataSource().Files.Select(f => f.UnLinked));
                dataset.ReLink();
                // ReLink sets the flag to false rather than back to null.
                Assert.False(SafeDataSourceFileOperator.Instance.ReadDataSource().Files[1].UnLinked);

                dataset.Delete();
                Assert.Equal("Other", Assert.Single(SafeDataSourceFileOperator.Instance.ReadDataSource().Files).FacilityName);
                // Delete must leave exactly one new file, a JSON copy of the removed entry.
                string entryFile = Assert.Single(Directory.GetFiles(GenericTools.GetAppDatasetDeletedFolder()).Except(deletedBefore));
                var entry = JsonConvert.DeserializeObject<DataSourceFile>(File.ReadAllText(entryFile));
                Assert.Equal(connectionString, DataTransformation.Decrypt(entry.SQL_Sever_ConnectionString));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(GenericTools.GetAppDatasetDeletedFolder()).Except(deletedBefore))
                    File.Delete(file);
                // If no file existed before, the one the test wrote is deleted.
                if (existing != null) File.WriteAllText(dataSourcePath, existing);
                else File.Delete(dataSourcePath);
            }
        }
    }
}
