/*
 * Borderless, zero-size, minimized form that keeps the report manager it is given, so a Windows
 * message loop has a form to run.
 */
using Analytics.Service.HelperClasses;
using System.Windows.Forms;

namespace Analytics.Service
{
    public partial class HiddenMessagePumpForm : Form
    {
        private readonly AutomaticReportManager reportManager;
        public HiddenMessagePumpForm(AutomaticReportManager _reportManager)
        {
            InitializeComponent();
            this.reportManager = _reportManager;
        }
    }
}
