// Stand-in for Microsoft.Reporting.WinForms (the ReportViewer control): only the members that
// 013's WeeklyReportViewer uses. It renders no RDLC: each data source's table is one page, shown
// in a grid under a tool strip with the first/previous/next/last page buttons.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum PageCountMode
    {
        Estimate,
        Actual
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class ReportParameter
    {
        public string Name { get; set; }
        public StringCollection Values { get; set; } = new StringCollection();
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
        public string ReportPath { get; set; }
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class PageNavigationEventArgs : CancelEventArgs
    {
        public PageNavigationEventArgs(int newPage)
        {
            NewPage = newPage;
        }

        public int NewPage { get; }
    }

    public delegate void PageNavigationEventHandler(object sender, PageNavigationEventArgs e);

    public class BookmarkNavigationEventArgs : CancelEventArgs
    {
        public string BookmarkId { get; set; }
    }

    public delegate void BookmarkNavigationEventHandler(object sender, BookmarkNavigationEventArgs e);

    public class LocalReport
    {
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        /// <summary>The report definition (RDLC text) last loaded.</summary>
        public string ReportDefinition { get; private set; }

        public IList<ReportParameter> Parameters { get; private set; } = new List<ReportParameter>();

        /// <summary>
        /// Never raised in this stub, so no subreport handler runs, whereas the real LocalReport
        /// raises it for each subreport it processes.
        /// </summary>
        public event SubreportProcessingEventHandler SubreportProcessing;

        public void LoadReportDefinition(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                ReportDefinition = reader.ReadToEnd();
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            if (ReportDefinition == null)
                throw new InvalidOperationException("The report definition has not been specified");
            Parameters = parameters.ToList();
        }

        /// <summary>
        /// Does nothing here, whereas the real LocalReport processes and renders the report again.
        /// </summary>
        public void Refresh()
        {
        }
    }

    public class ReportViewer : UserControl
    {
        private readonly ToolStrip toolStrip;
        private readonly ToolStripLabel pageLabel;
        private readonly DataGridView grid;
        private int currentPage = 1;

        public ReportViewer()
        {
            toolStrip = new ToolStrip { Name = "toolStrip1", Dock = DockStyle.Top };
            foreach (var name in new[] { "firstPage", "previousPage", "nextPage", "lastPage" })
            {
                var button = new ToolStripButton(name) { Name = name };
                button.Click += OnPageNavButtonClick;
                toolStrip.Items.Add(button);
            }
            pageLabel = new ToolStripLabel();
            toolStrip.Items.Add(pageLabel);

            grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Controls.Add(grid);
            Controls.Add(toolStrip);
        }

        public LocalReport LocalReport { get; } = new LocalReport();

        public int CurrentPage => currentPage;

        public event PageNavigationEventHandler PageNavigation;

        /// <summary>
        /// Never raised in this stub, which has no bookmarks.
        /// </summary>
        public event BookmarkNavigationEventHandler BookmarkNavigation;

        public int GetTotalPages(out PageCountMode pageCountMode)
        {
            pageCountMode = PageCountMode.Actual;
            // One page per data source, never fewer than one, and always reported as Actual,
            // whereas the real viewer counts the pages of the rendered report.
            return Math.Max(1, LocalReport.DataSources.Count);
        }

        public void RefreshReport()
        {
            currentPage = 1;
            ShowPage();
        }

        private void OnPageNavButtonClick(object sender, EventArgs e)
        {
            var name = ((ToolStripItem)sender).Name;
            int total = GetTotalPages(out _);
            if (name == "firstPage") OnPageNavigation(1);
            else if (name == "previousPage") OnPageNavigation(currentPage - 1);
            else if (name == "nextPage") OnPageNavigation(currentPage + 1);
            else OnPageNavigation(total);
        }

        private void OnPageNavigation(int newPage)
        {
            int total = GetTotalPages(out _);
            newPage = Math.Max(1, Math.Min(newPage, total));
            var args = new PageNavigationEventArgs(newPage);
            PageNavigation?.Invoke(this, args);
            if (args.Cancel)
                return;
            currentPage = newPage;
            ShowPage();
        }

        private void ShowPage()
        {
            var source = LocalReport.DataSources.Skip(currentPage - 1).FirstOrDefault();
            grid.DataSource = source?.Value;
            pageLabel.Text = string.Format("{0} of {1} {2}", currentPage, GetTotalPages(out _), source?.Name);
        }
    }
}
