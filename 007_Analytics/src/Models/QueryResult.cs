/*
 * Holds a query's outcome: error messages and the resulting data table.
 */
using System.Collections.Generic;
using System.Data;

namespace Analytics.Models
{
    public class QueryResult
    {
        public List<string> Errors { get; set; }
        public DataTable DataTable { get; set; }
    }
}
