/*
 * Sets out a small connection and command contract: open a connection, create a command from it,
 * set its text and timeout, and read a single scalar result. Both the connection and the command
 * are disposable.
 */
using System;

namespace UIComponents.HelperClasses.Migration
{
    public interface ISystemDataCompatibleConnection : IDisposable
    {
        void Open();
        ISystemDataCompatibleCommand CreateCommand();
    }
    public interface ISystemDataCompatibleCommand:IDisposable
    {
        string CommandText { get; set; }
        object ExecuteScalar();
        int CommandTimeout { get; set; }
    }
}
