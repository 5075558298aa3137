/*
 * A named batch of QueryRequest items, which ServiceQueryProcessor reads from JSON; the list
 * starts empty.
 */
using System.Collections.Generic;

namespace UIComponents.HelperClasses.UI_DACService_Interaction.Reports
{
    public class WeeklyReport
    {
        public string QueryName { get; set; }
        public List<Models.QueryRequest> Requests { get; set; } = new List<Models.QueryRequest>();

    }
}
