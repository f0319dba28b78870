/*
 * Sends Trace output to a log file in the temp directory and keeps the log of the run before as a
 * "previous_" copy. It also holds shared diagnostic objects for the host computer and USB.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ixriTo.Diagnostics
{
    static class DiagnosticsManager
    {
        // temporary directory to store log files.
        public static string Logfile;
        public static string LogfilePrevious;
        public static ComputerDiagnostics HostComputerDiagnostics = new ComputerDiagnostics();
        public static USBDiagnostics USB_diagnostics = new USBDiagnostics();

        public static void InitializeTrace(string filename)
        {
            // Path.GetTempPath ends with a separator, so plain concatenation works: "app.log"
            // gives "<temp>app.log" and "<temp>previous_app.log".
            Logfile = Path.GetTempPath() + filename;
            LogfilePrevious = Path.GetTempPath() + "previous_" + filename;

            // The old previous copy is deleted first because File.Copy without overwrite throws if
            // the target exists. Any failure is swallowed, leaving Trace without this listener.
            try
            {

                // if old previous log file present, delete it.
                if (File.Exists(LogfilePrevious))
                    File.Delete(LogfilePrevious);

                // if log file present, save as previous.
                if (File.Exists(Logfile))
                    File.Copy(Logfile, LogfilePrevious);

                // File.Create truncates an existing log, and the listener keeps the stream open.
                Stream logfileStreamWrite = File.Create(Logfile);
                TextWriterTraceListener textWriterTraceListener = new TextWriterTraceListener(logfileStreamWrite);
                Trace.Listeners.Add(textWriterTraceListener);
                // AutoFlush writes each trace call to the file at once.
                Trace.AutoFlush = true;
            }
            catch (Exception ex)
            {

            }
        }



    }
}
