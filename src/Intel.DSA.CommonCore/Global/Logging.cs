/*
 * Formats each message as one line with a local timestamp, a level and a Type.method source. Each
 * line goes to the console and is appended to the service log file in the data directory's Logs
 * folder. A single lock serializes file access between log writes and SaveLogFile.
 */
using System;
using System.IO;
using Intel.DSA.CommonCore.Controllers.Computer;

namespace Intel.DSA.CommonCore.Global
{
    /// <summary>
    /// Writes the service's log to the Logs folder of the data directory
    /// </summary>
    public static class Logging
    {
        private const string LOG_FILE_NAME = "DSAService.log";
        private static readonly object _lock = new object();

        /// <summary>
        /// Recomputed on each access from the settings' data directory.
        /// </summary>
        private static string LogDirectory => Path.Combine(SettingsReadController.DsaDataDirectory, "Logs");

        public static void TraceInformation(string message, Type type, string method = null)
        {
            Write("INFO", message, type, method);
        }

        public static void TraceError(string message, Type type, string method = null)
        {
            Write("ERROR", message, type, method);
        }

        public static void TraceError(string message, Exception exception, Type type, string method = null)
        {
            // The exception's ToString adds its type, message and stack trace to the line.
            Write("ERROR", message + ": " + exception, type, method);
        }

        public static void TraceError(Exception exception, Type type, string method = null)
        {
            Write("ERROR", exception.ToString(), type, method);
        }

        public static void SaveLogFile(string content, string fileName)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(LogDirectory);
                // WriteAllText replaces any file of that name; unlike Write, a failure here
                // reaches the caller.
                File.WriteAllText(Path.Combine(LogDirectory, fileName), content);
            }
        }

        private static void Write(string level, string message, Type type, string method)
        {
            // E.g. type ProcessController and method WaitForProcess give
            // "ProcessController.WaitForProcess".
            var source = method == null ? type?.Name : type?.Name + "." + method;
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {source}: {message}";
            Console.WriteLine(line);
            try
            {
                lock (_lock)
                {
                    // CreateDirectory does nothing when the folder already exists, so calling it
                    // before every append keeps logging working after the folder is deleted.
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, LOG_FILE_NAME), line + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                // A failing file write is reported only on the console, so it does not reach the
                // code that was logging.
                Console.WriteLine($"Unable to write the log file: {ex.Message}");
            }
        }
    }
}
