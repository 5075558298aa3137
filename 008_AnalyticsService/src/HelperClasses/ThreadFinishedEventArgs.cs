/*
 * Event data holding period reports keyed by report type, the same shape as
 * ReportThread.PeriodReports. It keeps the dictionary it was given rather than a copy.
 */
using System;
using System.Collections.Generic;

namespace Analytics.Service.HelperClasses
{
    public class ThreadFinishedEventArgs : EventArgs
    {
        public Dictionary<Type, List<IPeriodReport>> Reports { get; }

        public ThreadFinishedEventArgs(Dictionary<Type, List<IPeriodReport>> reports)
        {
            Reports = reports;
        }
    }
}
