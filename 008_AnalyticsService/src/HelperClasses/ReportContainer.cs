/*
 * Runs a group of report threads, one per period, and holds no more threads than a limit read from
 * the Windows registry. The expected order of calls is AddReportThread for each period, then
 * AddReportToBeGenerated for each report type, then Run. AddReportToBeGenerated creates reports
 * only for the threads that already exist when it is called. Run starts each thread in the
 * background, and a thread calls ReportDone when it finishes. ReportDone raises ThreadFinished
 * with that thread's reports and sets State to FinishedRunning once no thread is left undone.
 */
using Analytics.Service.HelperClasses.Reports;
using Analytics.Service.Models;
using DataModels.Databases;
using DataModels.Models.Reporting;
using DataModels.Models.Sync;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Analytics.Service.HelperClasses
{
  public class ReportContainer
  {
    private const int DEFAULT_MAX_ALLOWED_THREADS = 1;
    private RoutineTaskBasedReportGenerator _periodBasedReportGenerator;
    public event EventHandler<ThreadFinishedEventArgs> ThreadFinished;

    public ReportContainerState State { get; private set; }
    Dictionary<string, Query> queries;

    public bool IsFull
    {
      get
      {
        // The check is equality, not greater-or-equal. With the fallback limit of 1, a container
        // is full after its first thread.
        return GetMaximumThreadsAllowed() == _threads.Count;
      }
    }

    public TELBEZO2Connection TELBEZO2Connection { get; }

    public void OnThreadFinished(Dictionary<Type, List<IPeriodReport>> reports)
    {
      ThreadFinished?.Invoke(this, new ThreadFinishedEventArgs(reports));
    }

    List<IPeriodReport> periodReports = new List<IPeriodReport>();
    private Dictionary<ReportThread, IQuickData> _threads = new Dictionary<ReportThread, IQuickData>();

    public ReportContainer(RoutineTaskBasedReportGenerator periodBasedReportGenerator, TELBEZO2Connection _TELBEZO2Connection, Dictionary<string, Query> _queries)
    {
      queries = _queries;
      TELBEZO2Connection = _TELBEZO2Connection;
      _periodBasedReportGenerator = periodBasedReportGenerator;
    }

    /// <summary>
    /// Takes the text after "MaxRequestThreads=" up to the end of the registry value and parses it;
    /// for example, a value ending in "MaxRequestThreads=16" gives 16. Any exception, such as a
    /// missing key or trailing text after the number, falls back to 1.
    /// </summary>
    protected int GetMaximumThreadsAllowed()
    {
      try
      {
        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Session Manager\SubSystems"))
        {
          object os = rk.GetValue("Windows");
          return int.Parse(os.ToString().Substring(os.ToString().IndexOf("MaxRequestThreads=") + "MaxRequestThreads=".Length));
        }
      }
      catch { }
      return DEFAULT_MAX_ALLOWED_THREADS;
    }

    public void AddReportThread(Period period)
    {
      // The dictionary value is always null; only the key, the thread, is used.
      _threads.Add(new ReportThread(period, this), null);
    }

    /// <summary>
    /// Creates a separate report instance per thread by reflection, which requires reportType to
    /// have a public parameterless constructor. GenericReport instances also take their name, table
    /// and parameter from routineTaskQuery.
    /// </summary>
    public void AddReportToBeGenerated(Type reportType, string connectionstring, DACDbContext db, int _routineTaskQueryId, int monthFactor, RoutineTaskQuery routineTaskQuery)
    {
      foreach (var kvp in _threads)
      {
        IPeriodReport periodReport = (IPeriodReport)reportType.Assembly.CreateInstance(reportType.FullName);
        periodReport.queries = queries;
        periodReport.ConnectionString = connectionstring;
        periodReport.ReportGenerator = _periodBasedReportGenerator;
        periodReport.MonthFactor = monthFactor;
        periodReport.RoutineTaskQueryId = _routineTaskQueryId;
        periodReport.TELBEZO2Connection = TELBEZO2Connection;

        var OthersReport = periodReport as GenericReport;
        if (OthersReport != null)
        {
          OthersReport.ReportName = routineTaskQuery.Description;
          OthersReport.TableName = routineTaskQuery.TableName;
          OthersReport.Param = routineTaskQuery.Param;
        }
        // Reports are grouped by type inside each thread, so a type added twice gives that thread
        // two instances in the same list.
        if (!kvp.Key.PeriodReports.ContainsKey(reportType))
        {
          kvp.Key.PeriodReports.Add(reportType, new List<IPeriodReport>());
        }
        kvp.Key.PeriodReports[reportType].Add(periodReport);
        periodReports.Add(periodReport);
      }
    }

    /// <summary>
    /// Invoked with a finished thread and raises ThreadFinished on that worker thread before the
    /// state check. The container switches to FinishedRunning only after every thread's Done flag
    /// is set.
    /// </summary>
    public void ReportDone(ReportThread reportThread)
    {
      OnThreadFinished(reportThread.PeriodReports);
      if (!_threads.Where(a => !a.Key.Done).Any())
      {
        State = ReportContainerState.FinishedRunning;
      }
    }

    public void Run()
    {
      // State changes before any thread starts, so a poller sees Running even while the threads
      // are still being launched.
      State = ReportContainerState.Running;
      foreach (var kvp in _threads)
      {
        Thread thread = new Thread(kvp.Key.Run) { IsBackground = true };
        thread.Start();
      }
    }
  }
}
