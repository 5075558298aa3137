/*
 * Exposes ZoomIn and ZoomOut to COM through IWebBrowserZoomable. Each call is forwarded with its
 * page string to the Dashboards instance given at construction, and with a null Dashboards both
 * calls do nothing.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace UIComponents.Components
{
    [Guid("4f4e1f37-1879-4e40-a460-638b71ce4ccf")]
    [ComVisible(true)]
    public interface IWebBrowserZoomable
    {
        void ZoomIn(string page);
        void ZoomOut(string page);
    }

    /// <summary>
    /// ClassInterfaceType.None means COM clients see only IWebBrowserZoomable; the fixed GUIDs keep
    /// its COM identity stable.
    /// </summary>
    [ComVisible(true)]
    [Guid("fe674ad6-ae7f-417c-b78f-c4f9eb85a831")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WebBrowserZoomable : IWebBrowserZoomable
    {
        private Dashboards dashboards;

        public WebBrowserZoomable(Dashboards dashboards)
        {
            this.dashboards = dashboards;
        }

        public void ZoomIn(string page)
        {
            if (dashboards == null)
                return;
            dashboards.ZoomIn(page);
        }

        public void ZoomOut(string page)
        {
            if (dashboards == null)
                return;
            dashboards.ZoomOut(page);
        }
    }
}
