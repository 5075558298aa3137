/*
 * Handles Access .mdb exports as a ReportDataSource by overriding its hooks for the export folder,
 * the file pattern, file relocation, the connection string and conversion to LocalDB. A found file
 * can be moved into the application data folder under a timestamped, unique name, with retries
 * while it is still locked. The connection string is first tested with the Jet provider, and ACE
 * is used when that test fails. The resulting connection string goes to a converter, which yields
 * a LocalDB connection string; LocalDbCreatedEventArgs carries such a string to event handlers.
 */
using CoreComponents.Logging;
using System;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.Migration;

namespace Analytics.Service.HelperClasses
{
  public class LocalDbCreatedEventArgs : System.EventArgs
  {
    public string ConnectionString { get; }

    public LocalDbCreatedEventArgs(string connectionString)
    {
      ConnectionString = connectionString;
    }
  }

  public class ExportForAnalysisDataSource : ReportDataSource
  {
    /// <summary>
    /// Argument 0 is the current time rendered as year, abbreviated month name, day, then
    /// hour-minute-second; argument 1 is a fresh Guid, so two moves in the same second still get
    /// different names.
    /// </summary>
    private const string EXPORT_FILE_INTERNAL_FILENAME_TEMPLATE = "{0:yyyyMMMdd_HHmmss}-{1}.mdb";
    private Logger logger;
    /// <summary>
    /// When false, MoveFileToAppDataFolder leaves the file where it was found and returns its
    /// original path.
    /// </summary>
    private bool _moveFile = true;
    public ExportForAnalysisDataSource(bool moveFile = true)
    {
      _moveFile = moveFile;
      logger = new Logger("ExportForAnalysisDataSource");
    }

    public override string Extension
    {
      get { return "*.mdb"; }
    }

    public override string Directory
    {
      get { return @"C:\OBLAREX\ExportTELBEZO2"; }
    }
  
    /// <summary>
    /// Makes up to 60 attempts and sleeps 30 seconds after each failure, so a locked file can block
    /// the caller for about 30 minutes. Returns the new path on success, the unchanged path when
    /// moving is off, and an empty string once every attempt has failed.
    /// </summary>
    protected override string MoveFileToAppDataFolder(string filepath)
    {
      if(!_moveFile)
      {
        return filepath;
      }

      string errorMessage = string.Empty;
      string appDataFolder = UIComponents.HelperClasses.GenericTools.GetAppDataFolder();
      // The target name is computed once, so every retry aims at the same destination path.
      string newFilename = string.Format(EXPORT_FILE_INTERNAL_FILENAME_TEMPLATE, DateTime.Now, Guid.NewGuid());
      string newFilePath = Path.Combine(appDataFolder, newFilename);

      int moveAttempt = 0;
      while (moveAttempt < 60)
      {
        try
        {
          System.IO.File.Move(filepath, newFilePath);
          // A failure to widen permissions is only logged as a warning; the move has already
          // happened and the new path is still returned.
          try
          {
            GenericTools.MakeFileAccessibleToEveryone(newFilePath);
          }
          catch (Exception permissionEx)
          {
            logger.Warning(GenericTools.ExceptionDetails(permissionEx));
          }
          logger.Info("Moved '" + filepath + "' to '" + newFilePath + "'");
          return newFilePath;
        }
        catch (Exception ex)
        {
          errorMessage = GenericTools.ExceptionDetails(ex);
          Thread.Sleep(30 * 1000);
          moveAttempt += 1;
        }
      }
      if (!string.IsNullOrWhiteSpace(errorMessage))
      {
        logger.Error(errorMessage);
        logger.Warning("Failed to move '" + filepath + "' to '" + newFilePath + "'");
      }
      return string.Empty;
    }

    /// <summary>
    /// Opens and immediately disposes a Jet connection purely as a probe. Any failure switches the
    /// provider to ACE, and that ACE string is returned without being tested.
    /// </summary>
    public override string GetConnectionString(string filePath)
    {

      OleDbConnectionStringBuilder ocsb = new OleDbConnectionStringBuilder();
      ocsb.DataSource = filePath;
      ocsb.Provider = "Microsoft.Jet.OLEDB.4.0";
      try
      {
        using (OleDbConnection connection = new OleDbConnection(ocsb.ToString()))
        {
          connection.Open();
        }
      }
      catch
      {
        ocsb.Provider = "Microsoft.ACE.OLEDB.12.0";
      }
      return ocsb.ToString();
    }
  
    protected override string ConvertSourceDataSourceToLocalDb(string originalDbConnectionString)
    {
      // Assigns the dataBaseConverter field inherited from the base class, so the converter stays
      // reachable after this call returns.
      dataBaseConverter = new AccessToLocalDBSqlServerDataBaseConverter(originalDbConnectionString, "telbezo_a_source");
      dataBaseConverter.RunConversion();
      return dataBaseConverter.DestinationConnectionString;
    }
  }
}
