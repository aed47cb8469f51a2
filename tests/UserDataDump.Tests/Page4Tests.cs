// Jobs 5, 6 and 7: Page 4's export and options, and the rules of the export.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Calranex.Unity.Connection.UserDataDump;
using Xunit;
using Item = Calranex.Unity.Connection.UserDataDump.ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject;

namespace UserDataDump.Tests
{
    public class Page4Tests
    {
        public Page4Tests()
        {
            Env.Ready();
        }

        static Page4_Execute P4
        {
            // The page is fetched through Ui.Get on each use, so a test sees whatever
            // Page4_Execute.Default is at that moment.
            get { return Ui.Get(() => Page4_Execute.Default); }
        }

        /// <summary>
        /// Go on Page 4 after Page 1's folder and format, the users ticked on Page 2 and the items
        /// ticked on Page 3; returns the CSV file once the export ends.
        /// </summary>
        static string Go(int pFormat, string pAliases, int[] pItems, Action<Page4_Execute> pAfterGo = null)
        {
            // Each export gets its own temp folder, so the single CSV_Output_localhost_*.CSV found
            // at the end is the file this call wrote.
            var pDir = Env.Temp();
            var p4 = P4;
            Ui.Do(() =>
            {
                var p1 = Page1_MainForm.Default;
                p1.Show();
                p1.TxtCSVFolderPath.Text = pDir + "/";
                // Per the Job5 rows, format 0 writes no byte-order mark, 1 the UTF-8 mark and 2
                // the UTF-16 little-endian mark.
                p1.FileFormat = pFormat;
                var p2 = Page2_SelectUsers.Default;
                p2.Show();
                p2.comboSubscriberSelectionType.SelectedItem = "All local users";
                p2.ButtonAddUsersToGrid_Click(null, EventArgs.Empty);
                foreach (DataGridViewRow r in p2.GridSubscribers.Rows)
                    r.Cells["selected"].Value = (" " + pAliases + " ").Contains(" " + r.Cells["alias"].Value + " ");
                var p3 = Page3_SelectOutputItems.Default;
                p3.Show();
                for (var i = 0; i < p3.chkListItems.Items.Count; i++)
                    p3.chkListItems.SetItemChecked(i, pItems.Contains(((Item)p3.chkListItems.Items[i]).Id));
                p4.Show();
                // pAfterGo runs straight after the Go handler in the same Ui.Do, before the export
                // has finished; that is how the cancel test acts mid-export.
                p4.ButtonGo_Click(null, EventArgs.Empty);
                if (pAfterGo != null) pAfterGo(p4);
            });
            // The export ends by asking whether to view the CSV, so once that box is seen the file
            // is complete.
            Ui.WaitFor(() => Ui.Seen("View CSV output file now?"));
            return Directory.GetFiles(pDir, "CSV_Output_localhost_*.CSV").Single();
        }

        /// <summary>
        /// pStart is the opening bytes as BitConverter prints them, and pLines gives the expected
        /// file lines separated by '|'.
        /// </summary>
        [Theory]
        [InlineData(0, "41-6C", "Alias, DisplayName|jsmith, John Smith|lchen, Li Chen")]
        [InlineData(1, "EF-BB-BF-41", "Alias, DisplayName|jsmith, John Smith|lchen, Li Chen")]
        // with tabs a multi-column item's header names are tab-separated as its values are
        [InlineData(2, "FF-FE-41-00", "Alias\tBusyActionRule1\tBusyActionRule2\tBusyActionRule3|jsmith\t2\t0\t1|lchen\t2\t0\t1")]
        public void Job5_GoWritesAHeaderAndALinePerTickedUserInTheChosenFormat(int pFormat, string pStart, string pLines)
        {
            var pCommas = (ToolStripMenuItem)Ui.Get(() => Priv.Get(P4, "menuCSVOptionsSeperateItemsWithCommas"));
            // Tab output is chosen by unticking the commas menu whenever the expected lines hold
            // tabs. finally ticks it again, since other tests expect commas.
            var pTabs = pLines.Contains("\t");
            Ui.Do(() => pCommas.Checked = !pTabs);
            string pCsv;
            try
            {
                // With tabs, items 2 and 8 are used, and the header shows item 8 spreading over
                // three BusyActionRule columns.
                pCsv = Go(pFormat, "jsmith lchen", pTabs ? new[] { 2, 8 } : new[] { 2, 19 });
            }
            finally
            {
                Ui.Do(() => pCommas.Checked = true);
            }

            // n bytes print as 3n-1 characters, so Length/3+1 recovers n. For example,
            // 'EF-BB-BF-41' has 11 characters, and 11/3+1 = 4 bytes.
            Assert.Equal(pStart, BitConverter.ToString(File.ReadAllBytes(pCsv), 0, pStart.Length / 3 + 1));
            Assert.Equal(pLines.Split('|'), File.ReadAllLines(pCsv));
            // The progress bar ends at 2, the number of ticked users here.
            Assert.Equal(2, Ui.Get(() => P4.ProgressBar1.Value));
            Assert.Equal(new[] { "Complete - view log file now?", "View CSV output file now?" }, Ui.Boxes());
        }

        [Fact]
        public void Job5_CancelStopsTheExportAfterTheCurrentUser()
        {
            // The cancel question is answered Yes in advance. Low priority is switched on for this
            // export, and finally restores high priority.
            Ui.Replies["Are you sure you want to cancel?"] = "Yes";
            Ui.Do(() => Priv.Call(P4, "MenuPriorityLow_Click", null, EventArgs.Empty));
            try
            {
                var pCsv = Go(0, "adubois jsmith lchen mgarcia vmtemplate", new[] { 2 },
                    p => Priv.Call(p, "ButtonCancel_Click", null, EventArgs.Empty));

                // Five users are ticked. A header plus one to three user lines shows that the
                // export stopped after at least one user and before all five.
                Assert.InRange(File.ReadAllLines(pCsv).Length, 2, 4);
                Assert.Contains("users skipped", Ui.Get(() => P4.textProgress.Text));
            }
            finally
            {
                Ui.Do(() => Priv.Call(P4, "MenuPriorityHigh_Click", null, EventArgs.Empty));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Page4_MailboxItemsFindTheUsersMailstoreWhenThereAreSeveral(bool pSecondStore)
        {
            // For the true case a second mailstore row is added, and jsmith's mailbox item must
            // still read 1. finally removes that row by its ObjectID.
            if (pSecondStore) Env.Sql("INSERT INTO vw_MailboxStoreMap VALUES ('udt-store', 'Test store', 'UnityMbxDb2')");
            try
            {
                // Index 1 is the first user line, after the header.
                Assert.Equal("jsmith, 1", File.ReadAllLines(Go(0, "jsmith", new[] { 2, 31 }))[1]);
            }
            finally
            {
                Env.Sql("DELETE FROM vw_MailboxStoreMap WHERE ObjectID='udt-store'");
            }
        }

        [Theory]
        // lchen has no pager: its two cells are (error) and the devices after it still follow
        [InlineData("UPDATE vw_NotificationDevice SET DeviceName='x-Pager' WHERE DeviceName='Pager' AND SubscriberObjectID=?",
            "UPDATE vw_NotificationDevice SET DeviceName='Pager' WHERE DeviceName='x-Pager' AND SubscriberObjectID=?",
            5, "lchen, 0, , 1, 1003, (error), (error), 1, 5035550103, 0, li.chen@example.com, 1, li.chen@example.com")]
        // lchen has no mailbox: he is logged and left out, and the export ends
        [InlineData("UPDATE vw_Mailbox SET UserObjectID='x-'||UserObjectID WHERE UserObjectID=?",
            "UPDATE vw_Mailbox SET UserObjectID=substr(UserObjectID, 3) WHERE UserObjectID='x-'||?", 2, "jsmith")]
        public void Page4_AUserMissingARowKeepsTheLinesWhole(string pHide, string pRestore, int pItem, string pLastLine)
        {
            // lchen's object id fills the '?' in both the hide and the restore query. In the
            // mailbox row, substr from position 3 strips the 'x-' prefix, so 'x-abc' becomes 'abc'
            // again.
            var id = Env.Id("lchen");
            Env.Sql(pHide, id);
            try
            {
                // Last() is lchen's line when he is exported, and jsmith's line when lchen is left
                // out.
                Assert.Equal(pLastLine, File.ReadAllLines(Go(0, "jsmith lchen", new[] { 2, pItem })).Last());
            }
            finally
            {
                Env.Sql(pRestore, id);
            }
        }

        /// <summary>What the action adds to an empty output line.</summary>
        static string Line(Action<Page4_Execute> pAction)
        {
            return Ui.Get(() =>
            {
                // _csvOutputLine is the page's private line buffer. Clearing it first means the
                // returned text holds only what pAction appended.
                var pLine = (StringBuilder)Priv.Get(P4, "_csvOutputLine");
                pLine.Clear();
                pAction(P4);
                return pLine.ToString();
            });
        }

        /// <summary>
        /// By these rows, a value containing a comma is quoted even when tabs separate the values.
        /// Quote-all quotes every value, but header values stay bare ('A,B'). An empty first value
        /// becomes a single space, and an empty last value adds nothing after the separator.
        /// </summary>
        [Theory]
        [InlineData(true, false, false, "a|b,c|", "a, \"b,c\", ")]
        [InlineData(true, false, false, "|x", " , x")]
        [InlineData(false, false, false, "a|b,c", "a\t\"b,c\"")]
        [InlineData(true, true, false, "a|b", "\"a\", \"b\"")]
        [InlineData(true, true, true, "A,B|C", "A,B, C")]
        public void Page4_AddItemToOutputLineSeparatesAndQuotes(bool pCommas, bool pQuoteAll, bool pHeader, string pItems, string pLine)
        {
            Func<string, ToolStripMenuItem> menu = n => (ToolStripMenuItem)Priv.Get(P4, n);
            Ui.Do(() =>
            {
                menu("menuCSVOptionsSeperateItemsWithCommas").Checked = pCommas;
                menu("menuCSVOptionsAddQuotesAroundAllData").Checked = pQuoteAll;
            });
            try
            {
                Assert.Equal(pLine, Line(p =>
                {
                    foreach (var i in pItems.Split('|')) Priv.Call(p, "AddItemToOutputLine", i, pHeader);
                }));
            }
            finally
            {
                Ui.Do(() =>
                {
                    menu("menuCSVOptionsSeperateItemsWithCommas").Checked = true;
                    menu("menuCSVOptionsAddQuotesAroundAllData").Checked = false;
                });
            }
        }

        /// <summary>
        /// '?' stands for one digit and '*' for any run of digits, and a match may start anywhere.
        /// So 019123 matches 91??, while 912 is one digit short. The pattern '(' gives false.
        /// </summary>
        [Theory]
        [InlineData("9123", "91??", true)]
        [InlineData("019123", "91??", true)]
        [InlineData("912", "91??", false)]
        [InlineData("+4930123", "+49*", true)]
        [InlineData("9123", "(", false)]
        public void Page4_RestrictionPatternsMatchDigitsAnywhere(string pTransfer, string pPattern, bool pMatches)
        {
            // Passing a Type to Priv.Call reaches the static method, so no page instance is
            // involved.
            Assert.Equal(pMatches, Priv.Call(typeof(Page4_Execute), "TransferStringMatchesRestrictionPattern", pTransfer, pPattern));
        }

        /// <summary>
        /// Per these rows, '1' lets the transfer through and '0' stops it. The first matching
        /// pattern in sequence order decides; a digit count outside min–max stops it whatever the
        /// patterns are (9123 has 4 digits, against a max of 3 or a min of 5); with no match, the
        /// default flag decides.
        /// </summary>
        [Theory]
        [InlineData(1, 30, 0, "91??:1", "0")]
        [InlineData(1, 30, 1, "91??:0 *:1", "1")]
        [InlineData(1, 30, 0, "*:1", "0")]
        [InlineData(1, 3, 0, "", "0")]
        [InlineData(5, 30, 0, "", "0")]
        [InlineData(1, 30, 1, "8???:0", "0")]
        [InlineData(1, 30, 0, "8???:1", "1")]
        public void Page4_ATransferTo9123IsCheckedAgainstTheRestrictionTable(int pMin, int pMax, int pDefaultBlocked, string pPatterns, string pResult)
        {
            // one restriction table, class of service and transfer rule, all with this ID
            var id = "udt-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            try
            {
                Env.Sql("INSERT INTO vw_RestrictionTable VALUES (?, 'Test', ?, ?, ?, NULL)", id, pMin, pMax, pDefaultBlocked);
                var pSequence = 0;
                foreach (var pPattern in pPatterns.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    Env.Sql("INSERT INTO vw_RestrictionPattern VALUES (?, ?, ?, ?)", id, pSequence++, pPattern.Split(':')[0], int.Parse(pPattern.Split(':')[1]));
                Env.Sql("INSERT INTO vw_COS VALUES (?, 'Test', NULL, ?, 0)", id, id);
                Env.Sql("INSERT INTO vw_TransferOption VALUES (?, 'Standard', '9123', 1, 4, 0)", id);

                // The same id is passed as both arguments, since every row was inserted with it;
                // the text appended to the line is the result.
                Assert.Equal(pResult, Line(p => Priv.Call(p, "CheckTransferRulesAgainstRestrictionTables", id, id)));
            }
            finally
            {
                // The patterns are deleted by their table id first, then the table, class of
                // service and transfer option, each by its own id column.
                Env.Sql("DELETE FROM vw_RestrictionPattern WHERE RestrictionTableObjectID=?", id);
                foreach (var t in new[] { "vw_RestrictionTable WHERE ObjectID", "vw_COS WHERE ObjectID", "vw_TransferOption WHERE CallHandlerObjectID" })
                    Env.Sql("DELETE FROM " + t + "=?", id);
            }
        }

        static string Email()
        {
            // The nine stored values are read through the out parameters and joined with '|' in
            // the order the asserts spell out.
            return Ui.Get(() =>
            {
                string s, l, pw, subject, from, to;
                int port;
                bool on, ssl;
                Assert.True(ExtendedSettingsAccessDatabaseFunctions.GetEmailNotificationSettings(out s, out l, out pw, out port, out subject, out from, out to, out on, out ssl));
                return string.Join("|", s, l, pw, port, subject, from, to, on, ssl);
            });
        }

        static void EmailForm(Action<FrmEmailConfiguration> pWork)
        {
            // The work on FrmEmailConfiguration is set up before the menu handler opens the
            // dialog.
            Ui.Drive(pWork);
            Ui.Do(() => Priv.Call(P4, "MenuScheduledOptionsEmailNotifications_Click", null, EventArgs.Empty));
        }

        [Fact]
        public void Job6_EmailNotificationIsSavedWithThePasswordEncryptedAndReadBack()
        {
            Env.Settings("DELETE FROM EmailNotification");
            EmailForm(f =>
            {
                f.textSmtpServer.Text = "smtp.example.com";
                f.textSmtpLogin.Text = "mailer";
                f.textSmtpPassword.Text = "s3cret";
                f.numericSmtpPort.Value = 2525;
                f.textSubject.Text = "UDD %Connection_Server%";
                f.textFromAddress.Text = "udd@example.com";
                f.textToAddress.Text = "ops@example.com";
                f.checkEnabled.Checked = true;
                f.checkUseSsl.Checked = true;
                f.buttonSave.PerformClick();
            });

            // The password comes back as typed, while the stored column differs from it.
            Assert.Equal("smtp.example.com|mailer|s3cret|2525|UDD %Connection_Server%|udd@example.com|ops@example.com|True|True", Email());
            Assert.NotEqual("s3cret", Env.Settings("SELECT SMTPPassword FROM EmailNotification"));
            var pShown = "";
            // Reopening the form must show the saved password, port and SSL flag; Cancel then
            // closes it without saving.
            EmailForm(f =>
            {
                pShown = f.textSmtpPassword.Text + "|" + f.numericSmtpPort.Value + "|" + f.checkUseSsl.Checked;
                f.buttonCancel.PerformClick();
            });
            Assert.Equal("s3cret|2525|True", pShown);
        }

        [Fact]
        public void Page4_EmailNotificationHasDefaultsAndIsNotEnabledWithoutAServer()
        {
            Env.Settings("DELETE FROM EmailNotification");
            // With no row stored, every string is empty, the port is 25 and both flags are off.
            Assert.Equal("|||25||||False|False", Email());

            EmailForm(f =>
            {
                f.checkEnabled.Checked = true;
                f.textToAddress.Text = "ops@example.com";
                f.buttonSave.PerformClick();
                f.buttonCancel.PerformClick();
            });
            // Saving with notification enabled but no server is refused; Cancel then closes the
            // form, and no row is written.
            Assert.Equal(new[] { "Enter the SMTP server and at least one To address, or turn notification off." }, Ui.Boxes());
            Assert.Equal(0L, Env.Settings("SELECT COUNT(*) FROM EmailNotification"));
        }

        [Fact]
        public void Job7_ScheduleExportRecordsATaskThatRunsTheSilentExport()
        {
            var pConfig = Env.Temp();
            var pOld = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // XDG_CONFIG_HOME points at a temp folder while the handler runs, so the task file is
            // written there. finally restores the old value even if the handler throws.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", pConfig);
            try
            {
                Ui.Do(() => Priv.Call(P4, "MenuScheduledOptionsScheduleExport_Click", null, EventArgs.Empty));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", pOld);
            }

            Assert.Equal(new[] { "Task scheduled" }, Ui.Boxes());
            var pTask = File.ReadAllText(Path.Combine(pConfig, "UserDataDump Scheduled Tasks", "Scheduled Export - localhost.task"));
            // The task file is named after the server and runs the silent export for it.
            Assert.Contains("/Silent=[localhost]", pTask);
        }
    }
}
