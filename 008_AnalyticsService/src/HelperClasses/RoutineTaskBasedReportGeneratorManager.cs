/*
 * Drives routine reporting for one facility. It fetches the facility's routine tasks from the
 * remote service, then runs each task in turn through its own new RoutineTaskBasedReportGenerator.
 * Each generator is kept in RoutineTaskBasedReportGenerators, so its Result stays reachable
 * afterwards. TaskProcessed reports progress after each task that does not throw. The constructor
 * does the same dataset, connection and migration setup as the generators, and each generator
 * repeats that setup for itself.
 */
using Analytics.Service.Models;
using CoreComponents.Logging;
using DataModels.Databases;
using DataModels.Models.Reporting;
using DataModels.Models.Sync;
using DataSeeding.Migrations;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Text;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses
{
  public class RoutineTaskBasedReportGeneratorManager : ReportGenerator
  {
    private string _connectionString;
    private List<Period> periods;
    private List<Period> targetPeriods;
    protected Logger logger;

    #region AnalyticsService
    private TELBEZO2Connection telbezo2Connection;
    private string baseServiceUrl;
    #endregion

    public List<Type> ReportTypes { get; } = new List<Type>();

    private object _periodLocker = new object();

    private AutomaticReportManager _automaticReportManager;

    /// <summary>
    /// Kept so that each per-task generator can be built with the same configuration.
    /// </summary>
    private CoreComponents.Models.GlobalConfigurations _globalConfigurations;

    private List<ReportContainer> reportContainers = new List<ReportContainer>();
    /// <summary>
    /// One entry per task whose generator constructor succeeded, in task order; results live in
    /// each generator's Result and not in this manager's.
    /// </summary>
    public List<RoutineTaskBasedReportGenerator> RoutineTaskBasedReportGenerators { get; } = new List<RoutineTaskBasedReportGenerator>();

    public RoutineTaskBasedReportGeneratorManager(string connectionString, CoreComponents.Models.GlobalConfigurations globalConfigurations, AutomaticReportManager automaticReportManager)
    {
      _connectionString = connectionString;
      _automaticReportManager = automaticReportManager;
      logger = new Logger("RoutineTaskBasedReportGeneratorManager");
      GenericTools.GetExportForAnalysisLocatorConfig();

      #region AnalyticsService
      dataset = Dataset.GetDatasetFromLocalDb(_connectionString);
      telbezo2Connection = TELBEZO2Connection.GetTELBEZO2ConnectionTokenBased(dataset.SQL_Server_ConnectionString, dataset.FacilityLocationInfo.HFRCode);

      db = GenericTools.GetLocalDatabase(telbezo2Connection.HFRCode);
      MigrateDatabase(db);

      Result.Info.HFRCode = telbezo2Connection.HFRCode;
      _globalConfigurations = globalConfigurations;
      Result.Info.TELBEZO2Version = dataset.FacilityLocationInfo.DBVersion;
      Result.Info.DACVersion = $"{globalConfigurations.BuildConfigurationVersion}";
      baseServiceUrl = globalConfigurations.RemoteServerAddress + "/" + globalConfigurations.RemoteApplicationName;
      #endregion
    }

    /// <summary>
    /// Returns true only when pending migrations were applied; it returns false when none are
    /// pending or when the update fails.
    /// </summary>
    public bool MigrateDatabase(DACDbContext db)
    {
      DbMigrator dbMigrator = new DbMigrator(new Configuration(), db);
      IEnumerable<string> pendingMigrations = dbMigrator.GetPendingMigrations();

      if (pendingMigrations.Count() > 0)
      {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("Assembly Migrations");
        foreach (string migration in dbMigrator.GetLocalMigrations())
        {
          stringBuilder.AppendLine(migration);
        }
        stringBuilder.AppendLine();

        stringBuilder.AppendLine("Pending Migrations");
        foreach (string pendingMigration in pendingMigrations)
        {
          stringBuilder.AppendLine(pendingMigration);
        }

        string message = stringBuilder.ToString();
        logger.Log(message);

        try
        {
          dbMigrator.Update();
          logger.Info("Pending migrations applied successfully");
          GenericTools.MakeFileAccessibleToEveryone(db.Database.Connection.DataSource);
          return true;
        }
        catch (Exception ex)
        {
          string details = GenericTools.ExceptionDetails(ex);
          logger.Error(details);
          logger.Warning("Failed to apply Pending migrations");
          return false;
        }
      }
      return false;
    }

    /// <summary>
    /// Uses the server address and application name joined in the constructor, with this facility's
    /// HFRCode.
    /// </summary>
    private List<RoutineTask> GetRoutineTasks()
    {
      var result = ServerRequest.GetRoutineTasks(baseServiceUrl, telbezo2Connection.HFRCode);
      return result;
    }

    /// <summary>
    /// TaskIndex is 1-based, so the last event for a run has TaskIndex equal to TotalTasks.
    /// </summary>
    public class TaskProcessedEventArgs : EventArgs
    {
      public int TaskIndex { get; }
      public int TotalTasks { get; }

      public TaskProcessedEventArgs(int taskIndex, int totalTasks)
      {
        TaskIndex = taskIndex;
        TotalTasks = totalTasks;
      }
    }

    public event EventHandler<TaskProcessedEventArgs> TaskProcessed;

    /// <summary>
    /// Tasks run one after another on the calling thread, and each GenerateRoutineReports call
    /// blocks until its containers finish. A failure while fetching the task list is not caught
    /// here. A failing task is logged, gets no TaskProcessed event, and does not stop the remaining
    /// tasks.
    /// </summary>
    public override void GenerateReports()
    {
      logger.Log(dataset.FacilityName + ": Generating routine reports");
      List<RoutineTask> routineTasks = GetRoutineTasks();
      int totalTasks = routineTasks.Count;
      for (int i = 0; i < routineTasks.Count; i++)
      {
        RoutineTask routineTask = routineTasks[i];
        try
        {
          // A new generator per task keeps each task's periods, containers and Result separate
          // from the others.
          RoutineTaskBasedReportGenerator generator = new RoutineTaskBasedReportGenerator(_connectionString, _globalConfigurations, _automaticReportManager);
          RoutineTaskBasedReportGenerators.Add(generator);
          generator.GenerateRoutineReports(routineTask);
          // Notify the progress
          TaskProcessed?.Invoke(this, new TaskProcessedEventArgs(i + 1, totalTasks));
        }
        catch (Exception ex)
        {
          string details = GenericTools.ExceptionDetails(ex);
          logger.Error(details);
        }
      }
    }
  }
}
