// Stand-in for the maker's utility library (Calranex.Utility), which can't be had. It stands in for
// the Windows Task Scheduler too, a host this machine lacks: a task is recorded as a text file
// (its command line and description) in the user's application data folder, under
// "<application> Scheduled Tasks", where a user or a cron job can find it.
using System;
using System.IO;
using System.Reflection;

namespace Calranex.Utility
{
    public class Scheduler : IDisposable
    {
        private readonly string _serverName;
        private readonly string _taskName;

        /// <summary>The folder the tasks are recorded in.</summary>
        public string TaskFolder { get; }

        public Scheduler(string pServerName, string pApplicationName, string pTaskName)
        {
            _serverName = pServerName;
            _taskName = pTaskName;
            TaskFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), pApplicationName + " Scheduled Tasks");
        }

        /// <summary>
        /// Records the task; an existing task of the same name for this server is replaced only
        /// with pReplaceExisting. False when the task is not recorded.
        /// </summary>
        public bool ScheduleNewTask(string pExePath, string pArguments, string pDescription, bool pReplaceExisting)
        {
            var pTaskFile = Path.Combine(TaskFolder, _taskName + " - " + _serverName + ".task");
            // Under Mono the process's main module is the runtime itself; the exe then follows it,
            // run with the backslash paths the README's start command allows.
            var pEntryAssembly = Assembly.GetEntryAssembly()?.Location;
            var pCommand = "\"" + pExePath + "\" ";
            if (!string.IsNullOrEmpty(pEntryAssembly) && Path.GetFileName(pExePath) != Path.GetFileName(pEntryAssembly))
            {
                pCommand = "env MONO_IOMAP=all " + pCommand + "\"" + pEntryAssembly + "\" ";
            }
            try
            {
                Directory.CreateDirectory(TaskFolder);
                if (File.Exists(pTaskFile) && !pReplaceExisting)
                {
                    Logger.Log("(warning) scheduled task already exists: " + pTaskFile, true, true);
                    return false;
                }
                File.WriteAllLines(pTaskFile, new[]
                {
                    "Description=" + pDescription,
                    "Command=" + pCommand + pArguments,
                    "Created=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                });
                Logger.Log("Scheduled task recorded in " + pTaskFile, true, true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("(error) recording scheduled task " + pTaskFile + ": " + ex.Message, true, true);
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
