/*
 * Runs a command to completion and tears down process trees on Windows, using WMI queries against
 * Win32_Process to find parent and child IDs. KillProcessTreeAsync first calls GetChildProcesses,
 * then kills each child before the parent. Lookup and kill errors are caught and dropped, so
 * callers get an empty list, -1 or a silent return instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Threading.Tasks;

namespace Analytics
{
    public class ProcessManager : IProcessManager
    {
        public async Task RunCommand(string executable, string arguments, string workingDirectory)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "python.exe",
                Arguments = arguments,
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (Process process = new Process { StartInfo = startInfo })
            {
                process.Start();

                // Standard output and standard error are drained together, so neither pipe can
                // fill and block the process while the other is read.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();
                string output = await outputTask;
                string error = await errorTask;

                // WaitForExit runs on a pool thread so the caller's await does not block; the
                // using block disposes the process only after it has exited.
                await Task.Run(() => process.WaitForExit());
            }
        }

        private int GetParentProcessId(int processId)
        {
            try
            {
                var query = $"SELECT * FROM Win32_Process WHERE ProcessId = {processId}";
                var searcher = new ManagementObjectSearcher(query);

                // Only the first matching row is read, since a process ID matches at most one live
                // process; -1 is returned when nothing matches or the query fails.
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    return Convert.ToInt32(managementObject["ParentProcessId"]);
                }
            }
            catch (Exception)
            {
            }

            return -1; // Indicate failure to find parent process ID
        }

        public async Task KillProcessTreeAsync(Process parentProcess)
        {
            // Only direct children of the parent are listed; processes those children spawned are
            // not looked up here.
            var childProcessIds = GetChildProcesses(parentProcess.Id);

            foreach (var pid in childProcessIds)
            {
                try
                {
                    var childProcess = Process.GetProcessById(pid);
                    if (!childProcess.HasExited)
                    {
                        // Children are stopped before the parent. If a child exits between the
                        // lookup and this point, GetProcessById or Kill throws, and the catch
                        // moves on to the next ID.
                        childProcess.Kill();
                        childProcess.WaitForExit();
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                if (!parentProcess.HasExited)
                {
                    parentProcess.Kill();
                    parentProcess.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        public List<int> GetChildProcesses(int parentPid)
        {
            var childProcessIds = new List<int>();

            try
            {
                using (var searcher =
                       new ManagementObjectSearcher($"SELECT ProcessId FROM Win32_Process WHERE ParentProcessId={parentPid}"))
                {
                    using (var results = searcher.Get())
                    {
                        foreach (var obj in results)
                        {
                            // WMI returns ProcessId as an unsigned integer, so Convert is used
                            // because a direct cast of the boxed value to int would throw.
                            var childPid = Convert.ToInt32(obj["ProcessId"]);
                            childProcessIds.Add(childPid);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return childProcessIds;
        }
    }
}
