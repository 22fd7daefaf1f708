using System.Diagnostics;

namespace iDoctorFTP
{
    /// <summary>
    /// The trace of the FTP helper and its client: each line goes to every listener and is flushed,
    /// so that a log file holds it although nobody closes the file.
    /// </summary>
    public static class Trace
    {
        /// <summary>
        /// Listeners are only ever added, so adding the same one twice writes each line twice.
        /// </summary>
        public static void AddListener(TraceListener listener) {
            System.Diagnostics.Trace.Listeners.Add(listener);
            // AutoFlush is a process-wide setting, set again on every call.
            System.Diagnostics.Trace.AutoFlush = true;
        }

        public static void WriteLine(string message) {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
