// Stand-in for the maker's utility library (Calranex.Utility), which can't be had: a second,
// independent log file, used for the CSV output and the CSV import's failure list.
using System;
using System.IO;
using System.Text;

namespace Calranex.Utility
{
    public class LoggingEx : IDisposable
    {
        private readonly string _folder;
        private StreamWriter _writer;

        /// <summary>The file last opened by StartLogging; still readable after StopLogging and Dispose.</summary>
        public string CurrentLogFileName { get; private set; } = "";

        public LoggingEx(string pFolder)
        {
            _folder = pFolder;
        }

        /// <summary>
        /// Creates PREFIX_SERVER_TIME.EXTENSION in the folder. With pAddTimeToName false the name is
        /// PREFIX_SERVER.EXTENSION and an earlier file of that name is replaced.
        /// </summary>
        public bool StartLogging(string pPrefix, string pServerName, string pExtension, bool pAddTimeToName, Encoding pEncoding = null)
        {
            StopLogging();
            var pName = pAddTimeToName
                ? string.Format("{0}_{1}_{2:yyyyMMdd_HHmmss}.{3}", pPrefix, pServerName, DateTime.Now, pExtension)
                : string.Format("{0}_{1}.{2}", pPrefix, pServerName, pExtension);
            try
            {
                CurrentLogFileName = Path.Combine(_folder, pName);
                _writer = new StreamWriter(CurrentLogFileName, false, pEncoding ?? Encoding.UTF8) { AutoFlush = true };
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("(error) creating file " + CurrentLogFileName + ": " + ex.Message, true, true);
                return false;
            }
        }

        public void Log(string pLine)
        {
            _writer?.WriteLine(pLine);
        }

        /// <summary>
        /// Writes the fields as one CSV row, with pReason as a last field when given. A field that
        /// holds a quote is put in quotes with its quotes doubled.
        /// </summary>
        public void LogAsCsv(string[] pFields, string pReason = null)
        {
            var pLine = new StringBuilder();
            foreach (var pField in pFields ?? new string[0])
            {
                pLine.Append(pField.Contains("\"") ? "\"" + pField.Replace("\"", "\"\"") + "\"" : pField).Append(',');
            }
            if (pReason == null && pLine.Length > 0)
            {
                pLine.Length--;
            }
            Log(pLine + (pReason ?? ""));
        }

        public void StopLogging()
        {
            _writer?.Dispose();
            _writer = null;
        }

        public void Dispose()
        {
            StopLogging();
        }
    }
}
