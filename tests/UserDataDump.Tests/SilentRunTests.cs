// Jobs 8 and 11: the silent (scheduled) run of the built program, with every item, e-mailing
// to an SMTP sink the test runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Calranex.Unity.Connection.UserDataDump;
using Calranex.Utility;
using Xunit;

namespace UserDataDump.Tests
{
    /// <summary>Takes mail on 127.0.0.1 with just enough SMTP.</summary>
    sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free loopback port, which Port reads back once Start has
        /// run.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Each entry is the body of one DATA command; the receiving thread adds to it under a lock
        /// on the list itself.
        /// </summary>
        public readonly List<string> Mails = new List<string>();

        public SmtpSink()
        {
            // The listener starts before the constructor returns, so Port is valid at once, and
            // the background thread does not keep the test process alive.
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Clients are served one at a time. After the 220 greeting, every command other than DATA
        /// or QUIT gets 250, so HELO, MAIL FROM and RCPT TO are accepted without any checks.
        /// </summary>
        void Serve()
        {
            try
            {
                while (true)
                    using (var c = _listener.AcceptTcpClient())
                    {
                        var r = new StreamReader(c.GetStream(), Encoding.ASCII);
                        var w = new StreamWriter(c.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        w.WriteLine("220 sink");
                        string pLine;
                        // The session ends on QUIT or when the client closes the stream, where
                        // ReadLine returns null.
                        while ((pLine = r.ReadLine()) != null && !pLine.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!pLine.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                            {
                                w.WriteLine("250 ok");
                                continue;
                            }
                            w.WriteLine("354 go on");
                            var pMail = new StringBuilder();
                            // The body runs to a line holding a lone "."; dot-stuffing is undone,
                            // so "..x" is stored as ".x". AppendLine ends lines with
                            // Environment.NewLine, so the tests split mails on both "\r\n" and
                            // "\n".
                            while ((pLine = r.ReadLine()) != null && pLine != ".")
                                pMail.AppendLine(pLine.StartsWith("..") ? pLine.Substring(1) : pLine);
                            lock (Mails) Mails.Add(pMail.ToString());
                            w.WriteLine("250 ok");
                        }
                        w.WriteLine("221 bye");
                    }
            }
            catch (Exception)
            {
                // the listener stopped
            }
        }

        public void Dispose()
        {
            // Stop makes the blocked AcceptTcpClient throw, and the catch in Serve then ends the
            // thread.
            _listener.Stop();
        }
    }

    /// <summary>
    /// Saves, with the program's own functions, the login, the user jsmith, every item and the
    /// e-mail settings for localhost, then runs the built exe with /Silent=[localhost] from a copy
    /// of its folder holding that settings.mdb.
    /// </summary>
    public class SilentRun
    {
        /// <summary>
        /// A new folder under Env.TempRoot; the copied program runs here and writes its CSV and WAV
        /// files into it.
        /// </summary>
        public readonly string Dir = Env.Temp();
        public readonly string Output;
        public readonly string[] Csv;
        public readonly List<string> Mails;

        /// <summary>
        /// As a class fixture this runs once for all of SilentRunTests. The sink starts first so
        /// its port can be saved, the settings are written to Env.Bin's settings.mdb and only then
        /// copied into Dir, and Mails is copied before the sink is disposed.
        /// </summary>
        public SilentRun()
        {
            Env.Ready();
            using (var pSink = new SmtpSink())
            {
                Ui.Do(() =>
                {
                    Assert.True(SettingsAccessDatabaseFunctions.SaveServerLogin(Env.Server, "cxnadmin", "cxnadmin"));
                    // The columns are named selected and ObjectID. AllowUserToAddRows is off, so
                    // the grid holds only the two rows added and no empty new row.
                    var g = new DataGridView { AllowUserToAddRows = false };
                    g.Columns.Add("selected", "");
                    g.Columns.Add("ObjectID", "");
                    g.Rows.Add(true, Env.Id("jsmith"));
                    // a user deleted since: an error in the run, so the log goes into the zip too
                    g.Rows.Add(true, "a1000000-0000-4000-8000-0000000000ff");
                    Assert.True(ExtendedSettingsAccessDatabaseFunctions.SaveUsersSelectedForOutput(Env.Server, g));
                    var l = new CheckedListBox();
                    // Lists every output item of the current server, then ticks all of them, so
                    // the run exports each item.
                    ItemsSettingsAccessDatabaseFunctions.PopulateListBoxWithOutputItems(GlobalItems.CurrentConnectionServer, l);
                    for (var i = 0; i < l.Items.Count; i++) l.SetItemChecked(i, true);
                    Assert.True(ExtendedSettingsAccessDatabaseFunctions.SaveItemsSelectedForOutput(Env.Server, l));
                    // Empty user and password, the sink's port, and a subject whose
                    // %Connection_Server% the Job8 test expects as "localhost".
                    ExtendedSettingsAccessDatabaseFunctions.SaveEmailNotificationSettings("127.0.0.1", "", "", pSink.Port,
                        "UDD %Connection_Server%", "udd@example.com", "ops@example.com", true, false);
                });
                // CSV, WAV and ZIP files from the build folder are skipped, so the CSV pattern and
                // the WAV checks see only this run's files.
                foreach (var f in Directory.GetFiles(Env.ExeDir).Where(f => !Regex.IsMatch(f, @"\.(CSV|WAV|ZIP)$", RegexOptions.IgnoreCase)))
                    File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
                // Overwrite is on because the loop above may already have copied a settings.mdb
                // from the build folder.
                File.Copy(Path.Combine(Env.Bin, "settings.mdb"), Path.Combine(Dir, "settings.mdb"), true);
                Output = Run(Dir, Env.Server);
                Csv = Directory.GetFiles(Dir, "CSV_Output_localhost_*.CSV").Select(File.ReadAllText).ToArray();
                Mails = pSink.Mails.ToList();
            }
        }

        /// <summary>Runs the exe silently as the README says; its standard output and error.</summary>
        public static string Run(string pDir, string pServer)
        {
            // The argument is quoted so /Silent=[server] reaches the exe as one argument.
            var pStart = new ProcessStartInfo("mono", "UserDataDump.exe \"/Silent=[" + pServer + "]\"")
            {
                WorkingDirectory = pDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // With MONO_IOMAP=all, Mono ignores case in paths and accepts backslashes.
            pStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The stubs folder goes first on PATH, so programs the exe starts are looked up there
            // before anywhere else.
            pStart.EnvironmentVariables["PATH"] = Path.Combine(Env.Root, "stubs") + ":" + pStart.EnvironmentVariables["PATH"];
            using (var p = Process.Start(pStart))
            {
                // Both streams are read asynchronously before the wait, so a full pipe cannot
                // block the child while WaitForExit waits on it.
                var pError = p.StandardError.ReadToEndAsync();
                var pOutput = p.StandardOutput.ReadToEndAsync();
                // 180000 ms is three minutes. After Kill, the pending reads end with whatever was
                // written, and the "(timeout)" prefix lets callers detect the kill.
                if (!p.WaitForExit(180000))
                {
                    p.Kill();
                    return "(timeout) " + pOutput.Result + pError.Result;
                }
                // The outputs are not interleaved: all standard output comes first, then standard
                // error.
                return pOutput.Result + pError.Result;
            }
        }
    }

    /// <summary>
    /// The program runs once for all facts. Two facts run it again in the same Dir, and those runs
    /// must add no CSV file.
    /// </summary>
    public class SilentRunTests : IClassFixture<SilentRun>
    {
        readonly SilentRun _run;

        public SilentRunTests(SilentRun pRun)
        {
            _run = pRun;
        }

        /// <summary>A line's cells: the header's names, or the data values (quoted ones whole).</summary>
        static List<string> Cells(string pLine, bool pHeader)
        {
            // Parsing starts with one empty cell, so an empty line gives [""]. Quotes only toggle
            // in data lines and stay in the cell's text, so 'x,"a,b"' gives x and "a,b" with its
            // quotes. In a header, a quoted comma still splits.
            var pCells = new List<string> { "" };
            var pQuoted = false;
            foreach (var c in pLine)
            {
                if (c == '"' && !pHeader) pQuoted = !pQuoted;
                if (c == ',' && !pQuoted) pCells.Add("");
                else pCells[pCells.Count - 1] += c;
            }
            return pCells.Select(s => s.Trim()).ToList();
        }

        Dictionary<string, string> Row()
        {
            // Single requires exactly one CSV file. After empty lines are dropped, the file must
            // be a header and exactly one data row.
            var pLines = _run.Csv.Single().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, pLines.Length);
            var pHeader = Cells(pLines[0], true);
            var pData = Cells(pLines[1], false);
            Assert.Equal(pHeader.Count, pData.Count);
            // ToDictionary throws if two header cells share a name.
            return pHeader.Zip(pData, (h, d) => new { h, d }).ToDictionary(x => x.h, x => x.d);
        }

        [Fact]
        public void Job8_SilentRunExportsTheSavedUsersAndItemsAndMailsTheZippedCsv()
        {
            Assert.Equal("jsmith", Row()["Alias"]);
            var pMail = _run.Mails.Single();
            Assert.Contains("Subject: UDD localhost", pMail);
            // the attachment: base64 lines after the part's headers, up to the boundary
            var pLines = pMail.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            // This finds the part header naming a .zip. SkipWhile then passes the rest of that
            // part's headers, Skip(1) drops the blank line, and the base64 lines run up to the
            // next "--" boundary.
            var pAt = pLines.FindIndex(l => l.Contains("name=") && l.ToUpper().Contains(".ZIP"));
            var pZip = Convert.FromBase64String(string.Concat(pLines.Skip(pAt).SkipWhile(l => l.Length > 0).Skip(1).TakeWhile(l => !l.StartsWith("--"))));
            using (var z = new ZipArchive(new MemoryStream(pZip)))
            {
                // The CSV in the zip must match the file left in Dir character for character.
                using (var e = new StreamReader(z.Entries.Single(x => x.Name.StartsWith("CSV_Output_localhost_")).Open()))
                    Assert.Equal(_run.Csv.Single(), e.ReadToEnd());
                // the export's log, not the e-mail step's
                using (var e = new StreamReader(z.Entries.Single(x => x.Name.EndsWith(".log")).Open()))
                    Assert.Contains("Processing output for user Alias=jsmith", e.ReadToEnd());
            }
        }

        [Fact]
        public void Page4_EveryItemWritesAsManyValuesAsItsHeaderHasColumnsAndNoError()
        {
            // Each failing cell is reported as name=value, so a failure shows which columns wrote
            // an error.
            var pErrors = Row().Where(c => c.Value.Contains("(error")).Select(c => c.Key + "=" + c.Value);
            Assert.Empty(pErrors);
        }

        [Fact]
        public void Job11_VoiceNameWavFilesAndTheAxlSyncStateComeFromTheirStandIns()
        {
            var pRow = Row();
            // The three values are joined with | so that one assertion shows all of them when it
            // fails.
            Assert.Equal("jsmith_VOICE_NAME.WAV|1001.WAV|1", pRow["VoiceNameWAVByAlias"] + "|" + pRow["VoiceNameWAVByExtension"] + "|" + pRow["CallManagerIDSyncState"]);
            foreach (var f in new[] { "jsmith_VOICE_NAME.WAV", "1001.WAV" })
                Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(_run.Dir, f)), 0, 4));
        }

        [Fact]
        public void Job11_SilentRunExitsWithoutExportingWhenAxlCannotBeReached()
        {
            // The table is renamed only for this run and renamed back in finally, so the other
            // facts find it even if the assertion throws.
            Env.Sql("ALTER TABLE EndUserAppServerMap RENAME TO EndUserAppServerMapOff");
            try
            {
                // The run must end by itself within the three-minute limit in Run.
                Assert.DoesNotContain("(timeout)", SilentRun.Run(_run.Dir, Env.Server));
            }
            finally
            {
                Env.Sql("ALTER TABLE EndUserAppServerMapOff RENAME TO EndUserAppServerMap");
            }
            // Only the fixture's CSV may exist, which shows that this run exported nothing.
            Assert.Single(Directory.GetFiles(_run.Dir, "CSV_Output_localhost_*.CSV"));
        }

        [Fact]
        public void Job8_SilentRunWithoutASavedLoginLogsTheErrorAndExits()
        {
            // Env's static constructor emptied ServerLogins and the fixture saved only localhost,
            // so this server has no login.
            Assert.Contains("(error) no saved login found in settings.mdb for server [nosuchserver]", SilentRun.Run(_run.Dir, "nosuchserver"));
        }
    }
}
