using System;
using System.IO;
using System.Linq;
using DataModels.Security;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using UIComponents.Models;
using Xunit;

namespace DAC.Tests.Analytics
{
    [Collection("Data source file")]
    public class ConvertedFileTests
    {
        // 012 and the 013 converter leave a FileConverted record in the converted folder; the Analytics
        // App (a WPF Application, which Mono cannot load) takes it into the shared data source file as
        // ProcessConvertedFile does and reads it back as ReadDataSources does, through the same 013 pieces.
        [Fact]
        public void FirstConvertedFileBecomesTheDataSourcesEntry()
        {
            string dataSourcePath = GenericTools.GetAppDataSourceFilePath();
            string existing = File.Exists(dataSourcePath) ? File.ReadAllText(dataSourcePath) : null;
            string recordPath = Path.Combine(GenericTools.GetAppFacilitiesFileConvertedFolder(), Guid.NewGuid() + ".json");
            string connectionString = "Data Source=localhost;Initial Catalog=hfr_105213_local;Integrated Security=True";
            try
            {
                // The first conversion finds no data source file.
                if (existing != null) File.Delete(dataSourcePath);
                File.WriteAllText(recordPath, JsonConvert.SerializeObject(new FileConverted
                {
                    LongExceptionMessage = string.Empty,
                    ExceptionMessage = string.Empty,
                    MSAccessFilePath = @"C:\Data\Mwembeni.mdb",
                    SQL_Server_ConnectionString = connectionString,
                    FacilityName = "Mwembeni Dispensary"
                }));

                var convertedFile = JsonConvert.DeserializeObject<FileConverted>(File.ReadAllText(recordPath));
                var source = SafeDataSourceFileOperator.Instance.ReadDataSource();
                if (source == null)
                {
                    source = new DataSource();
                }
                if (!source.Files.Where(c => DataTransformation.Decrypt(c.SQL_Sever_ConnectionString) == convertedFile.SQL_Server_ConnectionString).Any())
                {
                    source.Files.Add(new DataSourceFile
                    {
                        FacilityName = convertedFile.FacilityName,
                        LongExceptionMessage = convertedFile.LongExceptionMessage,
                        ExceptionMessage = convertedFile.ExceptionMessage,
                        AccessFilePath = convertedFile.MSAccessFilePath,
                        SQL_Sever_ConnectionString = DataTransformation.Encrypt(convertedFile.SQL_Server_ConnectionString)
                    });
                }
                SafeDataSourceFileOperator.Instance.WriteDataSource(source);
                File.Delete(recordPath);

                var file = Assert.Single(SafeDataSourceFileOperator.Instance.ReadDataSource().Files, a => string.IsNullOrEmpty(a.ExceptionMessage));
                Assert.Equal(@"C:\Data\Mwembeni.mdb", file.AccessFilePath);
                Assert.Equal("Mwembeni Dispensary", file.FacilityName);
                Assert.Equal(connectionString, DataTransformation.Decrypt(file.SQL_Sever_ConnectionString));
                Assert.Null(file.UnLinked);
            }
            finally
            {
                if (File.Exists(recordPath)) File.Delete(recordPath);
                if (existing != null) File.WriteAllText(dataSourcePath, existing);
                else if (File.Exists(dataSourcePath)) File.Delete(dataSourcePath);
            }
        }
    }
}
