/*
 * Shows monthly reporting for the given datasets, and can also run an automatic report generator.
 * While the generator exists, closing only minimizes the window and hides it from the taskbar, so
 * the window stays alive; StopGenerator must be called first for a close to go through.
 */
using DataModels.Models.Reporting;

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using UIComponents.HelperClasses;
using UIComponents.Models;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for MonthlyReportGeneratorAndReporter.xaml
    /// </summary>
    public partial class MonthlyReportGeneratorAndReporter : Window
    {
        /// <summary>
        /// Null unless the window was built with the generator; non-null means closing is blocked.
        /// </summary>
        MonthlyReportGeneratorEx monthlyReportGeneratorEx;

        public MonthlyReportGeneratorAndReporter(IList<Dataset> datasets, bool withGenerator = false)
        {
            this.InitializeComponent();

            // The reporting control is given both the datasets and the known queries from the
            // analytics files.
            Dictionary<string, Query> knownQueries = AnalyticsFileManager.GetQueries();

            this.monthlyReporting.Update(datasets, knownQueries);

            if (withGenerator)
            {
                this.monthlyReportGeneratorEx = new MonthlyReportGeneratorEx(datasets, true);
            }         
        }

        public void StopGenerator()
        {
            if (this.monthlyReportGeneratorEx != null)
            {
                this.monthlyReportGeneratorEx.Dispose();
                // Clearing the field lets the next close request pass the check in Window_Closing.
                this.monthlyReportGeneratorEx = null;
            }
        }

        //  Prevent window from closing if auto report generation is enabled.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.monthlyReportGeneratorEx != null)
            {
                e.Cancel = true;

                this.ShowInTaskbar = false;

                this.WindowState = WindowState.Minimized;
            }
        }
    }
}
