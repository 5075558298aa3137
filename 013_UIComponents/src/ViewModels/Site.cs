using DataModels.Models.Reporting;
using UIComponents.Models;

namespace UIComponents.ViewModels
{
    /// <summary>
    /// A leaf of the remote datasets tree: one dataset uploaded to the server.
    /// </summary>
    public class Site : SelectableView
    {
        public UploadedDataset Data { get; set; }
    }
}
