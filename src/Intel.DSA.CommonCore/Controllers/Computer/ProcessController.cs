using System;
using System.Collections.Generic;
using System.Diagnostics;
using Intel.DSA.CommonCore.Global;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Starts programs and waits for them; keeps the processes it started so their exit codes can be read
    /// </summary>
    public class ProcessController
    {
        private static readonly ProcessController _instance = new ProcessController();
        private readonly Dictionary<int, Process> _started = new Dictionary<int, Process>();

        public static ProcessController GetInstance()
        {
            return _instance;
        }

        public int Start(string fileName, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            lock (_started)
            {
                _started[process.Id] = process;
            }
            return process.Id;
        }

        /// <summary>
        /// Waits for the process to exit and returns its exit code, or -1 when it can't wait for it
        /// </summary>
        public int WaitForProcess(int processId)
        {
            try
            {
                Process process;
                lock (_started)
                {
                    if (_started.TryGetValue(processId, out process))
                    {
                        _started.Remove(processId);
                    }
                }
                process = process ?? Process.GetProcessById(processId);
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                Logging.TraceError($"Unable to wait for process {processId}", ex, GetType());
                return -1;
            }
        }
    }
}
