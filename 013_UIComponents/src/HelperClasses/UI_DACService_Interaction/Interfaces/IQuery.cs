/*
 * Holds a query's connection string, command text and command name as read-write strings.
 */
namespace UIComponents.HelperClasses.UI_DACService_Interaction.Interfaces
{
    public interface IQuery
    {
        string ConnectionString { get; set; }
        string CommandText { get; set; }
        string CommandName { get; set; }
    }
}
