// Helpers the tests share: the UI thread the forms live on, reflection, the program's data files,
// the stand-in server and the built program.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Calranex.Unity.Connection.UserDataDump;
using Calranex.Utility;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UserDataDump.Tests
{
    /// <summary>
    /// One UI thread with a message loop, as in the program. A timer on it answers message boxes
    /// (recording their text) and works other modal dialogs as Drive says.
    /// </summary>
    static class Ui
    {
        static readonly Control Marshal;
        static readonly List<string> Shown = new List<string>();
        static readonly HashSet<Form> Answered = new HashSet<Form>();
        /// <summary>Box text -> button to press; other boxes get "No", else their first button.</summary>
        public static readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
        static Func<Form, bool> _driver;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control c = null;
            var t = new Thread(() =>
            {
                c = new Control();
                c.CreateControl();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => Tick();
                timer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            ready.WaitOne();
            Marshal = c;
        }

        static void Tick()
        {
            foreach (var f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name == "MessageBoxForm" && Answered.Add(f))
                {
                    var text = (string)Priv.Get(f, "msgbox_text");
                    Shown.Add(text);
                    var buttons = f.Controls.OfType<Button>().ToList();
                    string want;
                    Replies.TryGetValue(text, out want);
                    (buttons.FirstOrDefault(b => b.Text == want) ?? buttons.FirstOrDefault(b => b.Text == "No") ?? buttons[0]).PerformClick();
                }
                else if (f.Modal && f.Visible && _driver != null && _driver(f))
                {
                    _driver = null;
                }
            }
        }

        /// <summary>
        /// Works the next modal T dialog once it shows, outside the timer's tick so that message
        /// boxes it opens are answered; closes it if the work fails.
        /// </summary>
        public static void Drive<T>(Action<T> pWork) where T : Form
        {
            _driver = f =>
            {
                var t = f as T;
                if (t != null) t.BeginInvoke(new Action(() =>
                {
                    try { pWork(t); }
                    catch (Exception) { t.Close(); }
                }));
                return t != null;
            };
        }

        /// <summary>Runs the action on the UI thread; gives up after 90 s (a dialog left open).</summary>
        public static void Do(Action a)
        {
            Exception err = null;
            Action run = () =>
            {
                try { a(); }
                catch (Exception e) { err = e is TargetInvocationException ? e.InnerException : e; }
            };
            if (!Marshal.InvokeRequired)
                run();
            else if (!Marshal.BeginInvoke(run).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(90)))
                throw new TimeoutException("the UI thread is still busy");
            if (err != null) ExceptionDispatchInfo.Capture(err).Throw();
        }

        public static T Get<T>(Func<T> f)
        {
            var r = default(T);
            Do(() => r = f());
            return r;
        }

        /// <summary>Forgets the boxes shown, the replies and a dialog not driven.</summary>
        public static void Reset()
        {
            Do(() =>
            {
                Shown.Clear();
                Replies.Clear();
                _driver = null;
            });
        }

        /// <summary>The message boxes shown since the last call.</summary>
        public static List<string> Boxes()
        {
            return Get(() => { var l = Shown.ToList(); Shown.Clear(); return l; });
        }

        public static bool Seen(string pText)
        {
            return Get(() => Shown.Contains(pText));
        }

        public static void WaitFor(Func<bool> pCondition, int pSeconds = 60)
        {
            var end = DateTime.Now.AddSeconds(pSeconds);
            while (!pCondition())
            {
                if (DateTime.Now > end) throw new TimeoutException("waited " + pSeconds + " s");
                Thread.Sleep(50);
            }
        }
    }

    static class Priv
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        static Type T(object o) { return o as Type ?? o.GetType(); }

        public static object Call(object o, string pName, params object[] pArgs)
        {
            return T(o).GetMethod(pName, All).Invoke(o is Type ? null : o, pArgs);
        }

        public static object Get(object o, string pName)
        {
            var f = T(o).GetField(pName, All);
            return f != null ? f.GetValue(o is Type ? null : o) : T(o).GetProperty(pName, All).GetValue(o is Type ? null : o);
        }

        public static void Set(object o, string pName, object pValue)
        {
            var f = T(o).GetField(pName, All);
            if (f != null) f.SetValue(o is Type ? null : o, pValue);
            else T(o).GetProperty(pName, All).SetValue(o is Type ? null : o, pValue);
        }
    }

    /// <summary>The program set up in this process as after a login to the stand-in server.</summary>
    static class Env
    {
        public const string Server = "localhost";
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Root = FindRoot(Bin);
        public static readonly string ExeDir = Path.Combine(Root, "src", "bin", "Debug", "net48");
        /// <summary>/tmp/udd-tests/PID; folders of runs whose process is gone are removed.</summary>
        public static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "udd-tests", Process.GetCurrentProcess().Id.ToString());
        public static string ItemsPath;
        static int _temps;

        static string FindRoot(string pDir)
        {
            while (!File.Exists(Path.Combine(pDir, "UserDataDump.sln"))) pDir = Path.GetDirectoryName(pDir.TrimEnd('/'));
            return pDir;
        }

        static Env()
        {
            foreach (var pOld in Directory.Exists(Path.GetDirectoryName(TempRoot)) ? Directory.GetDirectories(Path.GetDirectoryName(TempRoot)) : new string[0])
                if (!Directory.Exists("/proc/" + Path.GetFileName(pOld))) Directory.Delete(pOld, true);
            // My.Settings.Save() of this test host goes to a throwaway folder, not the user's.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Temp());
            GlobalItems.CLIArguments = "";
            // Application.ExecutablePath is the test host here, so items.mdb (a copy, for the tests'
            // own rows) is opened on the program's connection directly.
            ItemsPath = Path.Combine(Temp(), "items.mdb");
            File.Copy(Path.Combine(Bin, "items.mdb"), ItemsPath);
            var pItems = Priv.Get(typeof(ItemsSettingsAccessDatabaseFunctions), "ItemsMdbConnection");
            Priv.Set(pItems, "ConnectionString", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ItemsPath);
            Priv.Call(pItems, "Open");
            Assert.True(SettingsAccessDatabaseFunctions.OpenDatabase());
            Assert.True(ExtendedSettingsAccessDatabaseFunctions.AttachToDatabase(SettingsAccessDatabaseFunctions.OleDbConnection));
            Lite(Path.Combine(Bin, "settings.mdb"), "DELETE FROM SelectedUsers; DELETE FROM SelectedSettings; DELETE FROM EmailNotification; DELETE FROM ServerLogins");
        }

        /// <summary>Logged in to the stand-in server (again after a test's failed login).</summary>
        public static void Ready()
        {
            Ui.Do(() =>
            {
                string pError;
                if (GlobalItems.CurrentConnectionServer.CxnDbConnection == null)
                    Assert.True(GlobalItems.CurrentConnectionServer.LoginDatabase(Server, "cxnadmin", "cxnadmin", out pError), pError);
            });
            Ui.Reset();
        }

        public static string Temp()
        {
            var pDir = Path.Combine(TempRoot, (++_temps).ToString());
            Directory.CreateDirectory(pDir);
            return pDir;
        }

        /// <summary>Runs SQL on a SQLite file (items.mdb, settings.mdb); returns the first value.</summary>
        public static object Lite(string pFile, string pSql, params object[] pArgs)
        {
            using (var c = new SqliteConnection("Data Source=" + pFile + ";Version=3"))
            {
                c.Open();
                var cmd = new SqliteCommand(pSql, c);
                for (var i = 0; i < pArgs.Length; i++) cmd.Parameters.AddWithValue("@p" + i, pArgs[i]);
                return cmd.ExecuteScalar();
            }
        }

        public static object Settings(string pSql, params object[] pArgs)
        {
            return Lite(Path.Combine(Bin, "settings.mdb"), pSql, pArgs);
        }

        /// <summary>Runs SQL on the stand-in server, values as ? parameters.</summary>
        public static void Sql(string pSql, params object[] pArgs)
        {
            using (var c = new OdbcConnection(ConnectionServer.GetConnectionString(Server, "cxnadmin", "cxnadmin")))
            {
                c.Open();
                var cmd = new OdbcCommand(pSql, c);
                foreach (var a in pArgs) cmd.Parameters.AddWithValue("?", a);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A new shared instance of a form (Default), the old one disposed.</summary>
        public static T Fresh<T>() where T : Form
        {
            return Ui.Get(() =>
            {
                var pOld = (Form)Priv.Get(typeof(T), "_defaultInstance");
                Priv.Set(typeof(T), "_defaultInstance", null);
                if (pOld != null) pOld.Dispose();
                return (T)Priv.Get(typeof(T), "Default");
            });
        }

        public static string Id(string pAlias)
        {
            return Ui.Get(() => GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                "SELECT ObjectID FROM vw_GlobalUser WHERE Alias=?", false, "", pAlias));
        }

        /// <summary>The grid's rows as alias, with "+" in front of a ticked one.</summary>
        public static string Rows(DataGridView pGrid)
        {
            return Ui.Get(() => string.Join(" ", pGrid.Rows.Cast<DataGridViewRow>()
                .Select(r => (true.Equals(r.Cells["selected"].Value) ? "+" : "") + r.Cells["alias"].Value)));
        }
    }
}
