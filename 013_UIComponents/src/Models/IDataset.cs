/*
 * Carries a connection string template and two further connection strings, all read-write.
 */
namespace UIComponents.Models
{
    public interface IDataset
    {
        string ConnectionStringTemplate { get; set; }
        string SQL_Server_ConnectionString { get; set; }
        string MSAccess_Server_ConnectionString { get; set; }
    }
}
