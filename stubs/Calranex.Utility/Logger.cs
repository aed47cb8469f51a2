// Stand-in for the maker's utility library (Calranex.Utility), which can't be had: the program's
// log, written from what its callers need.
using System;
using System.IO;
using System.Windows.Forms;

namespace Calranex.Utility
{
    /// <summary>
    /// The program's log: one file at a time in the Logs folder beside the exe, optionally mirrored
    /// to a RichTextBox. Lines that begin "(error)" or "(warning)" are counted for the whole run.
    /// CurrentLogFileName is the open log ("" once stopped); MostRecentLogFileName is the last one
    /// started, open or not.
    /// </summary>
    public static class Logger
    {
        private static readonly object LogLock = new object();
        private static StreamWriter _logWriter;
        private static RichTextBox _textBox;

        public static string CurrentLogFileName { get; private set; } = "";
        public static string MostRecentLogFileName { get; private set; } = "";
        public static DateTime LoggingStartTime { get; private set; } = DateTime.Now;
        public static string ApplicationName { get; set; } = "UserDataDump";
        public static bool SuppressPopups { get; set; }
        public static bool DebugMode { get; set; }
        public static int ErrorCount { get; private set; }
        public static int WarningCount { get; private set; }

        /// <summary>
        /// Opens a new log file named after pLogName, the server and the time. When pDaysToKeep is
        /// above 0, log files older than that many days are removed first.
        /// </summary>
        public static bool StartLogging(string pLogName, string pServerName, int pDaysToKeep)
        {
            StopLogging();
            var pFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            try
            {
                Directory.CreateDirectory(pFolder);
                if (pDaysToKeep > 0)
                {
                    foreach (var pOldFile in Directory.GetFiles(pFolder, "*.log"))
                    {
                        if (File.GetLastWriteTime(pOldFile) < DateTime.Now.AddDays(-pDaysToKeep))
                        {
                            File.Delete(pOldFile);
                        }
                    }
                }
                // The run's start: the first log of the process, not a later one such as the e-mail step's.
                if (MostRecentLogFileName == "")
                {
                    LoggingStartTime = DateTime.Now;
                }
                var pFileName = Path.Combine(pFolder, string.Format("{0}_{1}_{2:yyyyMMdd_HHmmss_fff}.log", pLogName, pServerName, DateTime.Now));
                lock (LogLock)
                {
                    _logWriter = new StreamWriter(pFileName, true) { AutoFlush = true };
                    CurrentLogFileName = pFileName;
                    MostRecentLogFileName = pFileName;
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("(error) starting log in " + pFolder + ": " + ex.Message);
                return false;
            }
        }

        public static void StopLogging()
        {
            lock (LogLock)
            {
                if (_logWriter == null)
                {
                    return;
                }
                _logWriter.Dispose();
                _logWriter = null;
                CurrentLogFileName = "";
            }
        }

        public static void AttachRichTextEditControl(RichTextBox pControl)
        {
            _textBox = pControl;
        }

        /// <param name="pText">The line to log.</param>
        /// <param name="pShowInTextBox">Also show it in the attached RichTextBox.</param>
        /// <param name="pWriteToFile">Write it to the open log file.</param>
        /// <param name="pWriteToConsole">Also write it to standard output.</param>
        /// <param name="pIsDebug">A debug line: logged only when DebugMode is on.</param>
        /// <param name="pShowPopup">Show it in a MessageBox unless SuppressPopups.</param>
        /// <param name="pWriteToEventLog">Also write it to standard error, where a scheduled run's host sees it.</param>
        /// <param name="pNoTimestamp">Write the line to the file without its time.</param>
        public static void Log(string pText, bool pShowInTextBox = true, bool pWriteToFile = true, bool pWriteToConsole = false,
            bool pIsDebug = false, bool pShowPopup = false, bool pWriteToEventLog = false, bool pNoTimestamp = false)
        {
            if (pIsDebug && !DebugMode)
            {
                return;
            }
            if (pText.StartsWith("(error)", StringComparison.OrdinalIgnoreCase))
            {
                ErrorCount++;
            }
            else if (pText.StartsWith("(warning)", StringComparison.OrdinalIgnoreCase))
            {
                WarningCount++;
            }

            if (pWriteToFile)
            {
                lock (LogLock)
                {
                    _logWriter?.WriteLine(pNoTimestamp ? pText : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " : " + pText);
                }
            }
            if (pWriteToConsole)
            {
                Console.WriteLine(pText);
            }
            if (pWriteToEventLog)
            {
                Console.Error.WriteLine(ApplicationName + ": " + pText);
            }
            if (pShowInTextBox && _textBox != null && !_textBox.IsDisposed)
            {
                AppendToTextBox(pText);
            }
            if (pShowPopup && !SuppressPopups)
            {
                MessageBox.Show(pText, ApplicationName);
            }
        }

        private static void AppendToTextBox(string pText)
        {
            if (_textBox.InvokeRequired)
            {
                _textBox.Invoke(new Action<string>(AppendToTextBox), pText);
                return;
            }
            _textBox.AppendText(pText + Environment.NewLine);
            _textBox.ScrollToCaret();
        }
    }
}
