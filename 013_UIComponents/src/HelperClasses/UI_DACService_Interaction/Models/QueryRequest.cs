/*
 * One query to run: the connection to use, the SQL text, the name given to its result table, and a
 * parameter list that starts empty rather than null.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using UIComponents.HelperClasses.UI_DACService_Interaction.Interfaces;

namespace UIComponents.HelperClasses.UI_DACService_Interaction.Models
{
    public class QueryRequest : IQuery
    {
        public string ConnectionString { get; set; }
        public string CommandText { get; set; }
        public string CommandName { get; set; }
        public List<QueryParameter> Parameters { get; set; } = new List<QueryParameter>();
    }
}
