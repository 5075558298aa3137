/*
 * Contract for running a command to completion, killing a process along with its children, and
 * listing child process IDs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Analytics
{
    public interface IProcessManager
    {
        Task RunCommand(string executable, string arguments, string workingDirectory);
        Task KillProcessTreeAsync(Process parentProcess);
        List<int> GetChildProcesses(int parentId);
    }
}
