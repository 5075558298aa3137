/*
 * Runs the six PMTCT/EID cascade sub-reports for one starting period and folds their outcomes into
 * a single bool. Each sub-report is a get-only property created along with the parent, so the same
 * six instances are reused on every call. Run passes each one the parent's query map, dataset,
 * connection details, month factor and query id. The calls happen one after another in a fixed
 * order.
 */
using DataModels.Models.Reporting.PMTCT_EID;
using CoreComponents.Logging;

using UIComponents;
using UIComponents.HelperClasses;

using DataModels.Databases;
using DataModels.Models.Reporting;
using Analytics.Service.HelperClasses.Reports.PMTC_Reports;

namespace Analytics.Service.HelperClasses.Reports
{
    class PMTCT_EIDReport : PeriodReport<PMTCT_EIdModel>
    {
        internal DBSCollection12Month_PeriodicReport DBSCollection12MonthPeriodicReport { get; } = new DBSCollection12Month_PeriodicReport();
        internal DBSCollection2MonthPeriodicReport DBSCollection2MonthPeriodicReport { get; } = new DBSCollection2MonthPeriodicReport();
        internal DBSSampleCollectionToResultsReturnPeriodicReport DBSSampleCollectionToResultsReturnPeriodicReport { get; } = new DBSSampleCollectionToResultsReturnPeriodicReport();
        internal FinalOutcomesHEI24MonthsAfterBirthPeriodicReport FinalOutcomesHEI24MonthsAfterBirthPeriodicReport { get; } = new FinalOutcomesHEI24MonthsAfterBirthPeriodicReport();
        internal DBSCollection24MonthPeriodicReport DBSCollection24MonthPeriodicReport { get; } = new DBSCollection24MonthPeriodicReport();
        internal WomenDeliveredToHEIRegistrationPeriodicReport WomenDeliveredToHEIRegistrationPeriodicReport { get; } = new WomenDeliveredToHEIRegistrationPeriodicReport();

        /// <summary>
        /// mostRecentStartingPeriod is passed unchanged to every sub-report, so all six cover the
        /// same period.
        /// </summary>
        public override bool Run(Period mostRecentStartingPeriod)
        {
            // The first result seeds the flag, and later results are combined with the
            // non-short-circuiting &=. Every sub-report therefore still runs after an earlier one
            // fails. Example: results true, false, true, true, true, true leave allSucceeded
            // false.
            bool allSucceeded = DBSCollection12MonthPeriodicReport.Run(mostRecentStartingPeriod, queries, dataset, TELBEZO2Connection, ConnectionString, MonthFactor, RoutineTaskQueryId);
            allSucceeded &= DBSCollection2MonthPeriodicReport.Run(mostRecentStartingPeriod, queries, dataset, TELBEZO2Connection, ConnectionString, MonthFactor, RoutineTaskQueryId);
            allSucceeded &= DBSSampleCollectionToResultsReturnPeriodicReport.Run(mostRecentStartingPeriod, queries, dataset, TELBEZO2Connection, ConnectionString, MonthFactor, RoutineTaskQueryId);
            allSucceeded &= FinalOutcomesHEI24MonthsAfterBirthPeriodicReport.Run(mostRecentStartingPeriod, queries, dataset, TELBEZO2Connection, ConnectionString, MonthFactor, RoutineTaskQueryId);
            allSucceeded &= DBSCollection24MonthPeriodicReport.Run(mostRecentStartingPeriod, queries, dataset, TELBEZO2Connection, ConnectionString, MonthFactor, RoutineTaskQueryId);
            allSucceeded &= WomenDeliveredToHEIRegistrationPeriodicReport.Run(mostRecentStartingPeriod, queries, dataset, TELBEZO2Connection, ConnectionString, MonthFactor, RoutineTaskQueryId);

            // Returns false when any sub-report returned false, so a caller can tell from
            // this value whether every part succeeded.
            return allSucceeded;
        }
    }
}
