/*
 * Produces the routine reports for one routine task. It walks back from the most recently
 * completed period to build a chain of target periods. It then packs one report thread per period
 * into ReportContainers and adds one report instance per task query to every thread. The
 * containers run one at a time, and a caller thread polls them every five seconds. As worker
 * threads finish, their reports are merged into the inherited Result under a lock. The constructor
 * must run first: it loads the dataset, obtains the connection, opens and migrates the local
 * database, and fills Result.Info.
 */
using Analytics.Service.HelperClasses.Reports;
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
using System.Threading;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses
{
  public class RoutineTaskBasedReportGenerator : ReportGenerator
  {
    /// <summary>
    /// Connection string to the converted local source; it is passed on to every report instance.
    /// </summary>
    private string _connectionString;
    /// <summary>
    /// Cache of resolved periods, created on first use and guarded by _periodLocker.
    /// </summary>
    private List<Period> periods;
    private List<Period> targetPeriods;
    protected Logger logger;

    #region AnalyticsService
    private TELBEZO2Connection telbezo2Connection;
    private string baseServiceUrl;
    #endregion

    public List<Type> ReportTypes { get; } = new List<Type>();

    private object _periodLocker = new object();

    /// <summary>
    /// Guards every write to Result made from worker threads in ReportContainer_ThreadFinished.
    /// </summary>
    private object _resultLocker = new object();

    private AutomaticReportManager _automaticReportManager;

    /// <summary>
    /// Containers in creation order; RunContainersSequentially starts them in this same order.
    /// </summary>
    private List<ReportContainer> reportContainers = new List<ReportContainer>();
    private DataModels.Models.Sync.RoutineTask _routineTask;

    /// <summary>
    /// Prefix joined with each query's QueryType to form a type name for Type.GetType. Without an
    /// assembly name, that lookup covers only the calling assembly and the core library.
    /// </summary>
    private string _reportNamespace = "Analytics.Service.HelperClasses.Reports.";

    public RoutineTaskBasedReportGenerator(string connectionString, CoreComponents.Models.GlobalConfigurations globalConfigurations, AutomaticReportManager automaticReportManager)
    {
      _connectionString = connectionString;
      _automaticReportManager = automaticReportManager;
      logger = new Logger("RoutineTaskBasedReportGenerator");
      GenericTools.GetExportForAnalysisLocatorConfig();

      #region AnalyticsService
      // The order matters: the dataset supplies the server connection string and facility code,
      // the connection supplies HFRCode, and the local database is chosen by that code and
      // migrated before any use.
      dataset = Dataset.GetDatasetFromLocalDb(_connectionString);
      telbezo2Connection = TELBEZO2Connection.GetTELBEZO2ConnectionTokenBased(dataset.SQL_Server_ConnectionString, dataset.FacilityLocationInfo.HFRCode);

      db = GenericTools.GetLocalDatabase(telbezo2Connection.HFRCode);
      MigrateDatabase(db);
      Result.Info.HFRCode = telbezo2Connection.HFRCode;
      Result.Info.TELBEZO2Version = dataset.FacilityLocationInfo.DBVersion;
      Result.Info.DACVersion = $"{globalConfigurations.BuildConfigurationVersion}";
      baseServiceUrl = globalConfigurations.RemoteServerAddress + "/" + globalConfigurations.RemoteApplicationName;
      #endregion
    }

    /// <summary>
    /// Returns true only when pending migrations existed and were applied. It returns false both
    /// when nothing is pending and when the update fails. Both the full migration list and the
    /// pending list are logged before updating.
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
          // Widens file permissions on the database file only after a successful update.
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

    protected string GetPeriodType(int monthFactor)
    {
      switch (monthFactor)
      {
        case 1: return "MONTHLY";
        case 3: return "QUARTERLY";
        case 6: return "SIXMONTHLY";
        case 9: return "NINEMONTHLY";
        default: throw new ArgumentException("Invalid month factor");
      };
    }

    /// <summary>
    /// Resolves periods through a shared cache keyed by start date, end date and period type name,
    /// and loads a missing entry through GenericTools. The lock lets concurrent callers share the
    /// cache; because entries are added only after a miss, SingleOrDefault never sees duplicates.
    /// </summary>
    public Period GetPeriod(Period period)
    {
      lock (_periodLocker)
      {
        if (periods == null)
        {
          periods = new List<Period>();
        }
        var result = periods.Where(
          p => p.StartDate == period.StartDate && p.EndDate == period.EndDate && p.PeriodType.Name == period.PeriodType.Name).SingleOrDefault();
        if (result == null)
        {
          PeriodType periodType = GenericTools.GetPeriodType(db, period.PeriodType.Name);
          result = GenericTools.GetPeriod(db, period.StartDate, period.EndDate, periodType);
          periods.Add(result);
        }
        return result;
      }
    }

    /// <summary>
    /// Each step goes 10 days before the current start, snaps to that month's last day, then goes
    /// back monthFactor - 1 months to day 1. For example, with factor 3 a 1 April–30 June period
    /// gives 22 March, then 31 March, then 31 January, then 1 January, so the next period is 1
    /// January–31 March. The last period built in the loop is never resolved or added.
    /// </summary>
    private void CreateTargetPeriods(Period mostRecentStartingPeriod, int targetReportCount, int monthFactor)
    {
      Period period = mostRecentStartingPeriod;
      targetPeriods = new List<Period>();
      for (int i = 0; i < targetReportCount; i++)
      {
        period = GetPeriod(period);
        targetPeriods.Add(period);
        DateTime oldEndDate = period.StartDate.AddDays(-10);
        int daysInMonth = DateTime.DaysInMonth(oldEndDate.Year, oldEndDate.Month);
        // Builds the last day of the month through a "yyyy-MM-dd" string parsed by DateTime.Parse.
        DateTime newEndDate = DateTime.Parse($"{oldEndDate:yyyy-MM}-{daysInMonth}");
        DateTime newStartDate = newEndDate.AddMonths(((monthFactor - 1) * -1));
        newStartDate = new DateTime(newStartDate.Year, newStartDate.Month, 1);
        period = new Period() { PeriodType = period.PeriodType, StartDate = newStartDate, EndDate = newEndDate };
      }
    }

    /// <summary>
    /// Accepts only factors 1, 3, 6 and 9, the same mapping as GetPeriodType; any other factor
    /// throws ArgumentException.
    /// </summary>
    private Period CreateStartingPeriod(int monthFactor)
    {
      string periodTypeName;
      switch (monthFactor)
      {
        case 1: periodTypeName = "MONTHLY"; break;
        case 3: periodTypeName = "QUARTERLY"; break;
        case 6: periodTypeName = "SIXMONTHLY"; break;
        case 9: periodTypeName = "NINEMONTHLY"; break;
        default: throw new ArgumentException("Invalid month factor");
      };
      return GetPeriodStartAndEndDate(periodTypeName, monthFactor);
    }

    /// <summary>
    /// Starts at 31 December of the current year and steps back monthFactor months until the month
    /// end plus one day is no later than now. For factor 3 in mid-May, the end moves Dec 31→Sep
    /// 30→Jun 30→Mar 30 and the start moves Sep 30→Jun 30→Mar 30→Dec 30 of the previous year. The
    /// result is the latest fully ended period.
    /// </summary>
    private Period GetPeriodStartAndEndDate(string periodTypeName, int monthFactor)
    {
      DateTime startDate;
      DateTime endDate;

      DateTime currentDate = _automaticReportManager.CurrentTime;

      endDate = new DateTime(currentDate.Year, 12, 31);
      startDate = endDate.AddMonths(-1 * monthFactor);

      // Find the closest startDate and endDate pair with a month factor of "monthFactor" just before the current date
      while (new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month)).AddDays(1) > currentDate)
      {
        endDate = endDate.AddMonths(-1 * monthFactor);
        startDate = startDate.AddMonths(-1 * monthFactor);
      }

      // AddMonths clamps days (Sep 30 becomes Jun 30, then Mar 30). Adding 10 days pushes a
      // month-end start into the next month, and the two lines below snap the start to day 1 and
      // the end to the month's last day. The example gives 1 January–31 March.
      startDate = startDate.AddDays(10);
      endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
      startDate = new DateTime(startDate.Year, startDate.Month, 1);
      var periodType = GenericTools.GetPeriodType(db, periodTypeName);
      // Resolves directly through GenericTools, bypassing the cache; CreateTargetPeriods passes
      // the result through GetPeriod anyway.
      return GenericTools.GetPeriod(db, startDate, endDate, periodType);
    }

    private List<RoutineTask> GetRoutineTasks(string hfrCode)
    {
      var result = ServerRequest.GetRoutineTasks(baseServiceUrl, hfrCode);
      return result;
    }

    /// <summary>
    /// The steps must run in this order, because each one fills instance state used by the next. A
    /// null MonthFactor, an unknown factor or any later failure is logged and not rethrown.
    /// </summary>
    public void GenerateRoutineReports(DataModels.Models.Sync.RoutineTask routineTask)
    {
      _routineTask = routineTask;
      logger.Log(dataset.FacilityName + ": Generating routine reports");
      try
      {
        Period startingPeriod = CreateStartingPeriod(routineTask.MonthFactor.Value);
        CreateTargetPeriods(startingPeriod, routineTask.ReportCount, routineTask.MonthFactor.Value);
        var queries = GetQueries();
        CreateContainers(queries);
        AddReportsToBeGeneratedToContainers();
        RunContainersSequentially();
      }
      catch (Exception ex)
      {
        string details = GenericTools.ExceptionDetails(ex);
        logger.Error(details);
      }
    }

    /// <summary>
    /// Each pass scans the containers in order. Reaching a Running container ends the scan, a
    /// Waiting container is started and ends the scan, and finished containers are skipped, so at
    /// most one runs at a time. The loop blocks the caller until all containers report
    /// FinishedRunning.
    /// </summary>
    private void RunContainersSequentially()
    {
      while (true)
      {
        foreach (var container in reportContainers)
        {
          if (container.State != ReportContainerState.FinishedRunning)
          {
            if (container.State == ReportContainerState.Running)
            {
              break;
            }
            else if (container.State == ReportContainerState.Waiting)
            {
              container.Run();
              break;
            }
          }
        }

        if (!reportContainers.Where(a => !(a.State == ReportContainerState.FinishedRunning)).Any())
        {
          break;
        }
        else
        {
          Thread.Sleep(5000);
        }
      }
    }

    /// <summary>
    /// Every query is added to every container, and through it to every thread. A QueryType that
    /// resolves to no type gives null, and the exception that follows is caught by
    /// GenerateRoutineReports.
    /// </summary>
    private void AddReportsToBeGeneratedToContainers()
    {
      foreach (ReportContainer reportContainer in reportContainers)
      {
        foreach (DataModels.Models.Sync.RoutineTaskQuery routineTaskQuery in _routineTask.RoutineTaskQueries)
        {
          reportContainer.AddReportToBeGenerated(Type.GetType(_reportNamespace + routineTaskQuery.QueryType), _connectionString, db, routineTaskQuery.Id, _routineTask.MonthFactor.Value, routineTaskQuery);
        }
      }
    }

    private void CreateContainer(Dictionary<string, Query> queries, Period period)
    {
      // Fills the first non-full container before creating a new one. For example, five periods
      // with a thread limit of 2 give containers holding 2, 2 and 1 threads.
      ReportContainer reportContainer = reportContainers.Where(a => !a.IsFull).FirstOrDefault();
      if (reportContainer == null)
      {
        reportContainer = new ReportContainer(this, telbezo2Connection, queries);
        // The handler is subscribed once per container at creation, so each finished thread is
        // merged exactly once.
        reportContainer.ThreadFinished += ReportContainer_ThreadFinished;
        reportContainers.Add(reportContainer);
      }
      reportContainer.AddReportThread(period);
    }

    private void CreateContainers(Dictionary<string, Query> queries)
    {
      // A null IsPeriodic counts as periodic. A non-periodic task gets a single thread whose
      // period is null.
      if (_routineTask.IsPeriodic == null || _routineTask.IsPeriodic.Value)
      {
        foreach (Period period in targetPeriods)
        {
          CreateContainer(queries, period);
        }
      }
      else
      {
        CreateContainer(queries, null);
      }
    }

    /// <summary>
    /// Raised from worker threads. The Result lists are updated here under a lock.
    /// </summary>
    private void ReportContainer_ThreadFinished(object sender, ThreadFinishedEventArgs e)
    {
      lock (_resultLocker)
      {
        foreach (var kvp in e.Reports)
        {
          // Only these three report types are merged; reports of any other type are not added to
          // Result. NonCQI and CQI reports contribute through GetReport, while each PMTCT_EID
          // report adds six sub-reports to separate lists.
          if (kvp.Key == typeof(NonCQIPeriodReport))
          {
            Result.NonCQIDatas.AddRange(kvp.Value.Select(a => (NonCQIData)a.GetReport()).ToList());
          }
          else if (kvp.Key == typeof(CQIPeriodReport))
          {
            Result.CQIDatas.AddRange(kvp.Value.Select(a => (DataModels.Models.Reporting.QuickCQIData)a.GetReport()).ToList());
          }
          else if (kvp.Key == typeof(PMTCT_EIDReport))
          {
            List<PMTCT_EIDReport> pMTCT_EIDReports = kvp.Value.Select(a => (PMTCT_EIDReport)a).ToList();
            foreach (PMTCT_EIDReport pMTCT_EIDReport in pMTCT_EIDReports)
            {
              Result.DBSCollection12Months.Add(pMTCT_EIDReport.DBSCollection12MonthPeriodicReport.Report);
              Result.WomenDeliveredToHEIRegistrations.Add(pMTCT_EIDReport.WomenDeliveredToHEIRegistrationPeriodicReport.Report);
              Result.DBSCollection2Months.Add(pMTCT_EIDReport.DBSCollection2MonthPeriodicReport.Report);
              Result.DBSSampleCollectionToResultsReturns.Add(pMTCT_EIDReport.DBSSampleCollectionToResultsReturnPeriodicReport.Report);
              Result.DBSCollection24Months.Add(pMTCT_EIDReport.DBSCollection24MonthPeriodicReport.Report);
              Result.FinalOutcomesHEI24MonthsAfterBirths.Add(pMTCT_EIDReport.FinalOutcomesHEI24MonthsAfterBirthPeriodicReport.Report);
            }
          }
        }
      }
    }
  }
}
