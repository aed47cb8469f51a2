/*
 * Main login form that logs into a Connection server's database, either from the typed server,
 * login and password or, in a silent run, from the login saved for the server named on the command
 * line. The constructor reads the command line and turns on popup suppression. In silent mode,
 * SetVisibleCore keeps the form hidden and queues SilentLogin once on the message loop. Both paths
 * end in DoAfterLogin, which saves the login, starts logging, opens the local databases, hands
 * over to page 1 and then hides this form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// The application's main form: logs into the Connection server's database and opens the
    /// wizard. With /Silent=[server] on the command line it never shows itself and logs in with
    /// the login saved for that server.
    /// </summary>
    public class RemoteLoginForm : Form
    {
        /// <summary>
        /// The server named by /Silent=[server], or null for an interactive run.
        /// </summary>
        private readonly string _silentServerName;
        /// <summary>
        /// Guards SetVisibleCore so SilentLogin is queued once, however many times the form is
        /// asked to show.
        /// </summary>
        private bool _silentLoginStarted;

        /// <summary>
        /// The first instance built, from here or from Default, becomes the shared Default
        /// instance.
        /// </summary>
        public RemoteLoginForm()
        {
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }

            // Null arguments count as empty. For example, "/silent=[ srv1 ]" matches in any case
            // and gives "srv1" after Trim. "/Silent=srv1" without brackets does not match, so the
            // run stays interactive, while "/Silent=[]" matches with an empty server name.
            var silentMatch = Regex.Match(GlobalItems.CLIArguments ?? "", @"/Silent=\[([^\]]*)\]", RegexOptions.IgnoreCase);
            if (silentMatch.Success)
            {
                _silentServerName = silentMatch.Groups[1].Value.Trim();
                // Set here so it is already on when the wizard pages check it.
                Logger.SuppressPopups = true;
            }
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            labelServer = new Label();
            labelLogin = new Label();
            labelPassword = new Label();
            textServer = new TextBox();
            textLogin = new TextBox();
            textPassword = new TextBox();
            buttonLogin = new Button();
            buttonExit = new Button();
            SuspendLayout();

            labelServer.Location = new Point(12, 18);
            labelServer.Name = "labelServer";
            labelServer.Size = new Size(110, 20);
            labelServer.Text = @"Server (name or IP)";

            textServer.Location = new Point(128, 15);
            textServer.Name = "textServer";
            textServer.Size = new Size(220, 20);
            textServer.TabIndex = 0;

            labelLogin.Location = new Point(12, 48);
            labelLogin.Name = "labelLogin";
            labelLogin.Size = new Size(110, 20);
            labelLogin.Text = @"Login";

            textLogin.Location = new Point(128, 45);
            textLogin.Name = "textLogin";
            textLogin.Size = new Size(220, 20);
            textLogin.TabIndex = 1;

            labelPassword.Location = new Point(12, 78);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(110, 20);
            labelPassword.Text = @"Password";

            textPassword.Location = new Point(128, 75);
            textPassword.Name = "textPassword";
            textPassword.PasswordChar = '*';
            textPassword.Size = new Size(220, 20);
            textPassword.TabIndex = 2;

            buttonLogin.Location = new Point(142, 112);
            buttonLogin.Name = "buttonLogin";
            buttonLogin.Size = new Size(100, 30);
            buttonLogin.TabIndex = 3;
            buttonLogin.Text = @"&Login";
            buttonLogin.UseVisualStyleBackColor = true;
            buttonLogin.Click += ButtonLogin_Click;

            buttonExit.Location = new Point(248, 112);
            buttonExit.Name = "buttonExit";
            buttonExit.Size = new Size(100, 30);
            buttonExit.TabIndex = 4;
            buttonExit.Text = @"E&xit";
            buttonExit.UseVisualStyleBackColor = true;
            buttonExit.Click += ButtonExit_Click;

            AcceptButton = buttonLogin;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(362, 156);
            Controls.Add(labelServer);
            Controls.Add(textServer);
            Controls.Add(labelLogin);
            Controls.Add(textLogin);
            Controls.Add(labelPassword);
            Controls.Add(textPassword);
            Controls.Add(buttonLogin);
            Controls.Add(buttonExit);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "RemoteLoginForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = @"User Data Dump - Log in to Connection";
            ResumeLayout(false);
            PerformLayout();
        }

        internal Label labelServer;
        internal Label labelLogin;
        internal Label labelPassword;
        internal TextBox textServer;
        internal TextBox textLogin;
        internal TextBox textPassword;
        internal Button buttonLogin;
        internal Button buttonExit;

        private static RemoteLoginForm _defaultInstance;

        /// <summary>
        /// Shared per-process instance, created on first access and cleared when it closes.
        /// </summary>
        public static RemoteLoginForm Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new RemoteLoginForm();
                    _defaultInstance.FormClosed += DefaultInstance_FormClosed;
                }

                return _defaultInstance;
            }
        }

        private static void DefaultInstance_FormClosed(object sender, FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }

        /// <summary>
        /// In a silent run the form never becomes visible: the first request to show it creates
        /// the handle, queues the login on the message loop and stays hidden.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (value && _silentServerName != null)
            {
                if (!_silentLoginStarted)
                {
                    _silentLoginStarted = true;
                    if (!IsHandleCreated)
                    {
                        // BeginInvoke needs a window handle, which does not exist yet on the first
                        // show request.
                        CreateHandle();
                    }
                    BeginInvoke(new MethodInvoker(SilentLogin));
                }
                // In silent mode every show request becomes a hide request, including those made
                // after the login.
                value = false;
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Logs in with the login saved for the /Silent server. Any failure is logged and ends
        /// the program, since nobody is there to answer.
        /// </summary>
        private void SilentLogin()
        {
            string pLogin;
            string pPassword;
            string pError;

            // OpenDatabase must succeed before the saved login can be read; either failure ends in
            // the same message.
            if (!SettingsAccessDatabaseFunctions.OpenDatabase() ||
                !SettingsAccessDatabaseFunctions.GetServerLogin(_silentServerName, out pLogin, out pPassword))
            {
                Logger.Log(@"(error) no saved login found in settings.mdb for server [" + _silentServerName + @"] - log in once interactively to save one. Exiting application.",
                           true, true, false, false, false, true);
                GlobalItems.FinalExit(false);
                return;
            }

            if (!GlobalItems.CurrentConnectionServer.LoginDatabase(_silentServerName, pLogin, pPassword, out pError))
            {
                Logger.Log(@"(error) logging in to server [" + _silentServerName + @"] for a scheduled export failed: " + pError + @" - exiting application.",
                           true, true, false, false, false, true);
                GlobalItems.FinalExit(false);
                return;
            }

            if (!DoAfterLogin(_silentServerName, pLogin, pPassword))
            {
                GlobalItems.FinalExit(false);
            }
        }

        private void ButtonLogin_Click(object sender, EventArgs e)
        {
            string pServer = textServer.Text.Trim();
            string pError;

            // Only the server and login are required; an empty password is passed on.
            if (pServer.Length == 0 || textLogin.Text.Trim().Length == 0)
            {
                MessageBox.Show(@"Enter the server name or address and a login name.");
                return;
            }

            Cursor = Cursors.WaitCursor;
            buttonLogin.Enabled = false;
            // Repaints the wait cursor and disabled button before the login call blocks the UI
            // thread.
            Refresh();
            // The login is trimmed but the password is used exactly as typed, here and in
            // DoAfterLogin.
            bool pLoggedIn = GlobalItems.CurrentConnectionServer.LoginDatabase(pServer, textLogin.Text.Trim(), textPassword.Text, out pError);
            Cursor = Cursors.Default;
            buttonLogin.Enabled = true;

            if (!pLoggedIn)
            {
                Logger.Log(@"(error) logging in to server [" + pServer + @"]: " + pError, true, true, false, false, true);
                // The form stays open with its fields filled, so the user can correct them and try
                // again.
                return;
            }

            // A false result is not acted on here; the form simply stays visible.
            DoAfterLogin(pServer, textLogin.Text.Trim(), textPassword.Text);
        }

        private void ButtonExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves the login, starts the log, opens both local databases and moves on to page 1.
        /// Returns false when a local database cannot be opened; the cause is already logged.
        /// </summary>
        private bool DoAfterLogin(string pServer, string pLogin, string pPassword)
        {
            if (!SettingsAccessDatabaseFunctions.OpenDatabase())
            {
                Logger.Log(@"(error) could not open settings.mdb beside the application.", true, true, false, false, true, true);
                return false;
            }
            // Saved only after LoginDatabase succeeded, which is what lets a later /Silent run
            // find a login for this server.
            SettingsAccessDatabaseFunctions.SaveServerLogin(pServer, pLogin, pPassword);

            Logger.StartLogging("UserDataDump", pServer, 0);
            // The extended settings attach to the connection opened just above, so this must
            // follow OpenDatabase. When attaching fails, the items database is not opened.
            if (!ExtendedSettingsAccessDatabaseFunctions.AttachToDatabase(SettingsAccessDatabaseFunctions.OleDbConnection) ||
                !ItemsSettingsAccessDatabaseFunctions.OpenDatabase())
            {
                return false;
            }
            GlobalItems.DumpApplicationInfoToLog();

            Page1_MainForm.Default.Show();
            // Hide rather than Close, since closing would fire FormClosed and clear the shared
            // Default instance.
            Hide();
            return true;
        }
    }
}
