using System.Data;

namespace UIComponents.Models
{
    /// <summary>
    /// A query result with the dataset it came from.
    /// </summary>
    public class DatasetQueryResult
    {
        public Dataset Dataset { get; set; }
        public DataTable DataTable { get; set; }

        public virtual void ReleaseResources()
        {
            if (DataTable != null)
            {
                DataTable.Dispose();
                DataTable = null;
            }
        }
    }
}
