/*
 * Runs every report in PeriodReports for one period, type by type, then marks itself Done and
 * notifies its ReportContainer. Callers must fill PeriodReports before calling Run. An exception
 * from any report stops the loop, so Done stays false and the container is never told.
 */
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;

namespace Analytics.Service.HelperClasses
{
    public class ReportThread
    {
        public ReportContainer _reportContainer;
        public Period Period { get; set; }
        public bool Done { get; private set; }
        public Dictionary<Type, List<IPeriodReport>> PeriodReports { get; } = new Dictionary<Type, List<IPeriodReport>>();
        public ReportThread(Period period, ReportContainer reportContainer)
        {
            _reportContainer = reportContainer;
            Period = period;
        }

        public void Run()
        {
            foreach (Type type in PeriodReports.Keys)
            {
                foreach (IPeriodReport report in PeriodReports[type])
                {
                    report.Run(Period);
                }
            }

            Done = true;
            // The container is notified only after Done is set, so it sees this thread as finished
            // when ReportDone runs.
            _reportContainer.ReportDone(this);
        }

    }
}
