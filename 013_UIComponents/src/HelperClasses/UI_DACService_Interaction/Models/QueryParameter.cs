/*
 * One named query parameter with an untyped value, which ServiceQueryProcessor applies through
 * AddWithValue.
 */
namespace UIComponents.HelperClasses.UI_DACService_Interaction.Models
{
    public class QueryParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }
}
