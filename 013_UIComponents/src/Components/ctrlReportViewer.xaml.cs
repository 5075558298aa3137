/*
 * Hosts a WeeklyReportViewer inside weeklyReportingControl and switches between the report and an
 * error panel as the viewer raises its events. The start and completion events hide the error
 * panel and show the report, while an error puts its text in lblError and collapses the report.
 * The retry button asks the viewer to validate again, and the outcome comes back through the same
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
 
namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for ctrlReportViewer.xaml
    /// </summary>
    public partial class ctrlReportViewer : UserControl
    {
        private WeeklyReportViewer weeklyReportViewer;

        public ctrlReportViewer()
        {
            InitializeComponent();

            // The viewer receives this control as its constructor argument.
            weeklyReportViewer = new WeeklyReportViewer(this);
            weeklyReportViewer.ReportProcessing += Reportviewer_ReportProcessing;
            weeklyReportViewer.ReportProcessingCompleted += Reportviewer_ReportProcessingCompleted;
            weeklyReportViewer.ReportProcessingError += Reportviewer_ReportProcessingError;

            //Assign the weeklyReportingControl Child to ReportViewer
            weeklyReportingControl.Child = this.weeklyReportViewer;
        }

        private void Reportviewer_ReportProcessingError(object sender, ReportProcessingError e)
        {
            lblError.Content = e.Text;
            pnlError.Visibility = Visibility.Visible;
            weeklyReportingControl.Visibility = Visibility.Collapsed;
        }

        private void Reportviewer_ReportProcessingCompleted(object sender, System.EventArgs e)
        {
            pnlError.Visibility = Visibility.Collapsed;
            weeklyReportingControl.Visibility = Visibility.Visible;
        }

        private void Reportviewer_ReportProcessing(object sender, System.EventArgs e)
        {
            // Dispatcher.Invoke runs the reset synchronously on the application's UI thread, so
            // this handler can be raised from another thread; it also clears any earlier error
            // text.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                lblError.Content = string.Empty;
                pnlError.Visibility = System.Windows.Visibility.Collapsed;
                weeklyReportingControl.Visibility = Visibility.Visible;
            }));
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            weeklyReportViewer.ValidateReport();
        }
    }
}
