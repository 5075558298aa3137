/*
 * Pairs a facility name with the error text reported for it.
 */
namespace UIComponents.Models
{
    public class QueryError
    {
        public string FacilityName { get; set; }
        public string Error { get; set; }
    }
}
