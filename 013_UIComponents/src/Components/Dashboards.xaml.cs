using System;
using System.Windows;

namespace UIComponents.Components
{
    /// <summary>
    /// Shows the dashboard pages (HTML) in a browser whose scripts reach this window through
    /// WebBrowserZoomable: ZoomIn opens one chart page on its own, ZoomOut goes back to the
    /// dashboard.
    /// </summary>
    public partial class Dashboards : Window
    {
        private readonly Uri dashboardPage;

        public Dashboards(string dashboardPage)
        {
            InitializeComponent();
            this.dashboardPage = new Uri(dashboardPage);
            webBrowser.ObjectForScripting = new WebBrowserZoomable(this);
            webBrowser.Navigate(this.dashboardPage);
        }

        /// <summary>
        /// The page is named relative to the dashboard page.
        /// </summary>
        public void ZoomIn(string page)
        {
            webBrowser.Navigate(new Uri(dashboardPage, page));
        }

        public void ZoomOut(string page)
        {
            webBrowser.Navigate(dashboardPage);
        }
    }
}
