using System.Data;

namespace UIComponents.Models
{
    /// <summary>
    /// Keeps a DataTable until its resources are released.
    /// </summary>
    public class CachedDataTable
    {
        public CachedDataTable(DataTable dataTable)
        {
            DataTable = dataTable;
        }

        public DataTable DataTable { get; private set; }

        public void ReleaseResources()
        {
            if (DataTable != null)
            {
                DataTable.Dispose();
                DataTable = null;
            }
        }
    }
}
