namespace UIComponents.Models
{
    using System;

    /// <summary>
    /// Represents the weekly report parameters
    /// </summary>
    public class WeeklyReportParameter
    {
        /// <summary>
        /// Gets the week display.
        /// </summary>
        /// <value>
        /// The week display.
        /// </value>
        public string week_display { get; set; }

        /// <summary>
        /// Gets the report specific start monday day dates.
        /// </summary>
        /// <value>
        /// The report specific start monday day dates.
        /// </value>
        public string weekly_start_monday_day_dates { get; set; }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>
        /// The start date of the report time frame.
        /// </value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <value>
        /// The end date of the report time frame.
        /// </value>
        public DateTime EndDate { get; set; }
    }
}
