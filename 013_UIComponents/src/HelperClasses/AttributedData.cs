/*
 * Holds a query result together with its source DataTable, which is kept wrapped in a
 * CachedDataTable, plus a list of attribute names and a string-to-string map of erroneous
 * attributes.
 */
using UIComponents.Models;
using System.Collections.Generic;
using System.Data;
using CoreComponents.Logging;

namespace UIComponents.HelperClasses
{
    public class AttributedData : DatasetQueryResult
    {
        CachedDataTable _CachedDataTable = null;

        public DataTable OriginalDataTable {
            get => _CachedDataTable.DataTable;
            set => _CachedDataTable = new CachedDataTable(value);
        }
        public IEnumerable<string> Attributes { get; set; }
        public Dictionary<string, string> ErroneousAttributes { get; set; }

        /// <summary>
        /// Expects OriginalDataTable to have been set first, since _CachedDataTable starts as null
        /// and is released before the base resources.
        /// </summary>
        public override void ReleaseResources()
        {
            _CachedDataTable.ReleaseResources();
            base.ReleaseResources();
        }
    }
}
