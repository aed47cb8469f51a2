using Calranex.Utility;
using Calranex.UnityConnection.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace Calranex.Unity.Connection.UserDataDump
{
    public class Page4_Execute : FrmWizardPageBase
    {

        private readonly ConcurrentQueue<String> _usersToProcess = new ConcurrentQueue<string>();
        private Int32 _sleepTimeForExecutionPriority;
        private readonly StringBuilder _csvOutputLine = new StringBuilder();
        private Calranex.Utility.LoggingEx _csvOutputFile = null;
        private DataTable _dtSubscriber, _dtCallHandler;
        private DateTime _dateNow;
        private string _singleMailstoreName;
        private const string InformixDateFormatString = "yyyy-MM-dd HH:mm:ss";
        private bool _includeMailstoreItems;
        private delegate void FinishProcessingUsersDelegate();
        private delegate void UpdateProgressBarDelegate();

        /// <summary>
        /// The default instance is populated with the instance of the form
        /// when the form is first loaded.
        /// </summary>
        private static Page4_Execute _defaultInstance;


        /// <summary>
        /// The CSV output is disposed whether or not disposing is true; FinishedProcessingUsers may
        /// already have disposed it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (_csvOutputFile != null)
            {
                _csvOutputFile.Dispose();
            }
            base.Dispose(disposing);
        }

        internal Button buttonGO;
        internal ProgressBar ProgressBar1;
        internal RichTextBox textProgress;
        internal Label Label1;
        internal Button buttonOptions;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem menuScheduledRunOptions;
        private ToolStripMenuItem menuDebugMode;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem menuPriority;
        private ToolStripMenuItem menuPriorityHigh;
        private ToolStripMenuItem menuPriorityMedium;
        private ToolStripMenuItem menuPriorityLow;
        private ToolStripMenuItem menuCSVOutputOptions;
        private ToolStripMenuItem menuCSVOptionsAddQuotesAroundAllData;
        private ToolStripMenuItem menuCSVOptionsSeperateItemsWithCommas;
        private ToolStripMenuItem menuCSVOptionsSeperateItemsWithTabs;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuSaveSettings;
        internal Button buttonCancel;
        private ToolStripMenuItem menuScheduledOptionsScheduleExport;
        private ToolStripMenuItem menuScheduledOptionsEmailNotifications;
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page4_Execute));
            this.buttonGO = new System.Windows.Forms.Button();
            this.ProgressBar1 = new System.Windows.Forms.ProgressBar();
            this.textProgress = new System.Windows.Forms.RichTextBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.buttonOptions = new System.Windows.Forms.Button();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuScheduledRunOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.menuScheduledOptionsScheduleExport = new System.Windows.Forms.ToolStripMenuItem();
            this.menuScheduledOptionsEmailNotifications = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDebugMode = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPriority = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPriorityHigh = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPriorityMedium = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPriorityLow = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCSVOutputOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCSVOptionsAddQuotesAroundAllData = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuCSVOptionsSeperateItemsWithCommas = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCSVOptionsSeperateItemsWithTabs = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            this.buttonGO.Image = My.Resources.Resources.go_24;
            this.buttonGO.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonGO.Location = new System.Drawing.Point(14, 58);
            this.buttonGO.Name = "buttonGO";
            this.buttonGO.Size = new System.Drawing.Size(100, 30);
            this.buttonGO.TabIndex = 15;
            this.buttonGO.Text = "&Go";
            this.buttonGO.Click += new System.EventHandler(this.ButtonGo_Click);
            this.ProgressBar1.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.ProgressBar1.Location = new System.Drawing.Point(12, 381);
            this.ProgressBar1.Name = "ProgressBar1";
            this.ProgressBar1.Size = new System.Drawing.Size(732, 20);
            this.ProgressBar1.TabIndex = 16;
            this.textProgress.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.textProgress.DetectUrls = false;
            this.textProgress.HideSelection = false;
            this.textProgress.Location = new System.Drawing.Point(12, 111);
            this.textProgress.Name = "textProgress";
            this.textProgress.ReadOnly = true;
            this.textProgress.Size = new System.Drawing.Size(732, 261);
            this.textProgress.TabIndex = 17;
            this.textProgress.Text = "";
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(17, 91);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(51, 13);
            this.Label1.TabIndex = 18;
            this.Label1.Text = "Progress:";
            this.buttonOptions.ContextMenuStrip = this.contextMenuStrip;
            this.buttonOptions.Image = My.Resources.Resources.gear_24;
            this.buttonOptions.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonOptions.Location = new System.Drawing.Point(120, 58);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new System.Drawing.Size(101, 30);
            this.buttonOptions.TabIndex = 19;
            this.buttonOptions.Text = "&Options   ";
            this.buttonOptions.UseVisualStyleBackColor = true;
            this.buttonOptions.Click += new System.EventHandler(this.ButtonOptions_Click);
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuScheduledRunOptions,
            this.menuDebugMode,
            this.menuPriority,
            this.menuCSVOutputOptions,
            this.mnuSaveSettings});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.ShowCheckMargin = true;
            this.contextMenuStrip.ShowImageMargin = false;
            this.contextMenuStrip.Size = new System.Drawing.Size(199, 136);
            this.menuScheduledRunOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuScheduledOptionsScheduleExport,
            this.menuScheduledOptionsEmailNotifications});
            this.menuScheduledRunOptions.Name = "menuScheduledRunOptions";
            this.menuScheduledRunOptions.Size = new System.Drawing.Size(198, 22);
            this.menuScheduledRunOptions.Text = "Scheduled Run Options";
            this.menuScheduledOptionsScheduleExport.Name = "menuScheduledOptionsScheduleExport";
            this.menuScheduledOptionsScheduleExport.Size = new System.Drawing.Size(225, 22);
            this.menuScheduledOptionsScheduleExport.Text = "Schedule Export";
            this.menuScheduledOptionsScheduleExport.Click += new System.EventHandler(this.MenuScheduledOptionsScheduleExport_Click);
            this.menuScheduledOptionsEmailNotifications.Name = "menuScheduledOptionsEmailNotifications";
            this.menuScheduledOptionsEmailNotifications.Size = new System.Drawing.Size(225, 22);
            this.menuScheduledOptionsEmailNotifications.Text = "Configure Email Notification";
            this.menuScheduledOptionsEmailNotifications.Click += new System.EventHandler(this.MenuScheduledOptionsEmailNotifications_Click);
            this.menuDebugMode.CheckOnClick = true;
            this.menuDebugMode.Name = "menuDebugMode";
            this.menuDebugMode.Size = new System.Drawing.Size(198, 22);
            this.menuDebugMode.Text = "Debug Mode";
            this.menuDebugMode.Click += new System.EventHandler(this.MenuDebugMode_Click);
            this.menuPriority.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuPriorityHigh,
            this.menuPriorityMedium,
            this.menuPriorityLow});
            this.menuPriority.Name = "menuPriority";
            this.menuPriority.Size = new System.Drawing.Size(198, 22);
            this.menuPriority.Text = "Execution Priority";
            this.menuPriorityHigh.Checked = true;
            this.menuPriorityHigh.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuPriorityHigh.Name = "menuPriorityHigh";
            this.menuPriorityHigh.Size = new System.Drawing.Size(314, 22);
            this.menuPriorityHigh.Text = "High (runs faster, may impact Connection)";
            this.menuPriorityHigh.Click += new System.EventHandler(this.MenuPriorityHigh_Click);
            this.menuPriorityMedium.Name = "menuPriorityMedium";
            this.menuPriorityMedium.Size = new System.Drawing.Size(314, 22);
            this.menuPriorityMedium.Text = "Medium";
            this.menuPriorityMedium.Click += new System.EventHandler(this.MenuPriorityMedium_Click);
            this.menuPriorityLow.Name = "menuPriorityLow";
            this.menuPriorityLow.Size = new System.Drawing.Size(314, 22);
            this.menuPriorityLow.Text = "Low (runs slower, less impact on Connection)";
            this.menuPriorityLow.Click += new System.EventHandler(this.MenuPriorityLow_Click);
            this.menuCSVOutputOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuCSVOptionsAddQuotesAroundAllData,
            this.toolStripSeparator1,
            this.menuCSVOptionsSeperateItemsWithCommas,
            this.menuCSVOptionsSeperateItemsWithTabs});
            this.menuCSVOutputOptions.Name = "menuCSVOutputOptions";
            this.menuCSVOutputOptions.Size = new System.Drawing.Size(198, 22);
            this.menuCSVOutputOptions.Text = "CSV Output Options";
            this.menuCSVOptionsAddQuotesAroundAllData.CheckOnClick = true;
            this.menuCSVOptionsAddQuotesAroundAllData.Name = "menuCSVOptionsAddQuotesAroundAllData";
            this.menuCSVOptionsAddQuotesAroundAllData.Size = new System.Drawing.Size(226, 22);
            this.menuCSVOptionsAddQuotesAroundAllData.Text = "Add quotes around all data";
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(223, 6);
            this.menuCSVOptionsSeperateItemsWithCommas.Checked = true;
            this.menuCSVOptionsSeperateItemsWithCommas.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuCSVOptionsSeperateItemsWithCommas.Name = "menuCSVOptionsSeperateItemsWithCommas";
            this.menuCSVOptionsSeperateItemsWithCommas.Size = new System.Drawing.Size(226, 22);
            this.menuCSVOptionsSeperateItemsWithCommas.Text = "Seperate items with commas";
            this.menuCSVOptionsSeperateItemsWithCommas.Click += new System.EventHandler(this.MenuCsvOptionsSeperateItemsWithCommas_Click);
            this.menuCSVOptionsSeperateItemsWithTabs.Name = "menuCSVOptionsSeperateItemsWithTabs";
            this.menuCSVOptionsSeperateItemsWithTabs.Size = new System.Drawing.Size(226, 22);
            this.menuCSVOptionsSeperateItemsWithTabs.Text = "Seperate items with tabs";
            this.menuCSVOptionsSeperateItemsWithTabs.Click += new System.EventHandler(this.MenuCsvOptionsSeperateItemsWithTabs_Click);
            this.mnuSaveSettings.Name = "mnuSaveSettings";
            this.mnuSaveSettings.Size = new System.Drawing.Size(198, 22);
            this.mnuSaveSettings.Text = "Save Settings";
            this.mnuSaveSettings.Click += new System.EventHandler(this.MnuSaveSettings_Click);
            this.buttonCancel.ContextMenuStrip = this.contextMenuStrip;
            this.buttonCancel.Image = My.Resources.Resources.x_24;
            this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonCancel.Location = new System.Drawing.Point(227, 58);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(101, 30);
            this.buttonCancel.TabIndex = 20;
            this.buttonCancel.Text = "&Cancel   ";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Visible = false;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(756, 466);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOptions);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.textProgress);
            this.Controls.Add(this.ProgressBar1);
            this.Controls.Add(this.buttonGO);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Page4_Execute";
            this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
            this.Load += new System.EventHandler(this.Page4_Execute_Load);
            this.Shown += new System.EventHandler(this.Page4_Execute_Shown);
            this.Controls.SetChildIndex(this.buttonGO, 0);
            this.Controls.SetChildIndex(this.ProgressBar1, 0);
            this.Controls.SetChildIndex(this.textProgress, 0);
            this.Controls.SetChildIndex(this.Label1, 0);
            this.Controls.SetChildIndex(this.buttonOptions, 0);
            this.Controls.SetChildIndex(this.buttonCancel, 0);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        /// <summary>
        /// The first instance built becomes the Default instance. Later instances do not replace
        /// it.
        /// </summary>
        public Page4_Execute()
        {
            // This call is required by the designer.
            InitializeComponent();

            // Add any initialization after the InitializeComponent() call.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        /// <summary>
        /// Lazily creates the shared page and clears it when that form closes, so the next access
        /// builds a fresh one.
        /// </summary>
        public static Page4_Execute Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page4_Execute();
                    _defaultInstance.FormClosed += DefaultInstanceFormClosed;
                }

                return _defaultInstance;
            }
        }

        private static void DefaultInstanceFormClosed(Object sender, FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }

        #region #### Custom methods ####

        /// <summary>
        /// This is the last page: there is no next page and Previous returns to item selection.
        /// </summary>
        private void ReloadData()
        {
            FormPrev = Page3_SelectOutputItems.Default;
            FormNext = null;
            buttonNext.Enabled = false;
            buttonPrevious.Enabled = true;
            textProgress.Text = "";
            ProgressBar1.Value = 0;
        }

        /// <summary>
        /// Starts one export run. Order matters: the CSV file must exist before the header is
        /// written, the mailstore flag must be set before any user is processed, and the queue must
        /// be filled before the worker starts, or the worker would find it empty and finish at
        /// once.
        /// </summary>
        private void DoExport()
        {
            //Start the export process
            _dateNow = DateTime.Now;
            // A server with a single mailstore uses the fixed store name for every user and skips
            // the per-user lookup.
            _singleMailstoreName =
                GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetMailstoresList().Count == 1 ? "UnityMbxDb1" : "";

            // The bar maximum comes from the saved selection count, while the queue comes from the
            // grid. UpdateProgressBar stops at the maximum if the two differ.
            ProgressBar1.Maximum =
                ExtendedSettingsAccessDatabaseFunctions.GetSelectedUserCount(GlobalItems.CurrentConnectionServer
                    .DatabaseServerName);
            textProgress.Clear();
            ProgressBar1.Minimum = 0;
            ProgressBar1.Value = 0;

            Logger.DebugMode = menuDebugMode.Checked;

            //Priority options
            if (menuPriorityHigh.Checked)
            {
                _sleepTimeForExecutionPriority = 5;
            }
            else if (menuPriorityMedium.Checked)
            {
                _sleepTimeForExecutionPriority = 100;
            }
            else
            {
                _sleepTimeForExecutionPriority = 200;
            }

            Logger.Log("Starting export for selected users and items", true, true);

            //Start the CSV output file
            _csvOutputFile = new LoggingEx(Page1_MainForm.Default.TxtCSVFolderPath.Text);
            // FileFormat 0 is ASCII, 1 is UTF-8 and any other value is UTF-16 (Encoding.Unicode).
            var encodingType = Page1_MainForm.Default.FileFormat == 0
                ? Encoding.ASCII
                : Page1_MainForm.Default.FileFormat == 1 ? Encoding.UTF8 : Encoding.Unicode;
            if (
                !_csvOutputFile.StartLogging("CSV_Output", GlobalItems.CurrentConnectionServer.DatabaseServerName, "CSV",
                    true, encodingType))
            {
                //Unexpected error starting output - exiting program
                Logger.Log("Failed to open CSV file for output, exiting application.", true, true, false, false, true);
                // Exits the application when the CSV file cannot be opened, since every later step
                // writes to it.
                GlobalItems.FinalExit(false);
            }

            //Set the mailstore name if mailstore fetch is needed
            CheckIfMailstoreNameIsNeeded();

            //Get list of items to fetch
            OutputHeaderLine();

            //Get list of users to (optionally) fetch
            AddUsersToProcessingQueue();

            //Fetch output - threaded
            Logger.Log("Starting process of users to CSV.", true, true);
            // Users are processed on a thread-pool task so the UI stays responsive. All UI updates
            // from it go through Invoke.
            Task.Factory.StartNew(ProcessUsers);
        }

        /// <summary>
        /// Copies the ObjectIDs of checked grid rows into the queue. It expects the queue to be
        /// empty; leftovers are logged, break into an attached debugger, and are kept.
        /// </summary>
        private void AddUsersToProcessingQueue()
        {
            Logger.Log("Fetching users to be processed from selection grid", true, true);

            if (!_usersToProcess.IsEmpty)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                Logger.Log("(error) _UsersToProcess queue is not empty in AddUserToProcessingQueue on Page4_Execute",
                    true, true, false, false, true);
            }

            foreach (DataGridViewRow dgr in Page2_SelectUsers.Default.GridSubscribers.Rows)
            {
                // Equals(true) is false rather than an exception when the cell holds something
                // other than a boxed true, but a null Value would throw.
                if (dgr.Cells["Selected"].Value.Equals(true))
                {
                    var objectId = dgr.Cells["ObjectID"].Value.ToString();
                    _usersToProcess.Enqueue(objectId);
                }
            }

            Logger.Log(_usersToProcess.Count + " users added to processing queue for output.", true, true);
        }

        /// <summary>
        /// The header uses the same CheckedItems order as the data lines, with quoting suppressed
        /// so multi-column header strings pass through as given, their commas made tabs in tab mode.
        /// </summary>
        private void OutputHeaderLine()
        {
            _csvOutputLine.Clear();
            for (var i = 0; i < Page3_SelectOutputItems.Default.chkListItems.CheckedItems.Count; i++)
            {
                var currentItem =
                    (ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject)
                    Page3_SelectOutputItems.Default.chkListItems.CheckedItems[i];
                AddItemToOutputLine(menuCSVOptionsSeperateItemsWithCommas.Checked ? currentItem.HeaderString : currentItem.HeaderString.Replace(",", "\t"), true);
            }

            _csvOutputFile.Log(_csvOutputLine.ToString());
        }

        /// <summary>
        /// Runs on the worker, so it re-enters itself on the UI thread first. After that every
        /// statement runs on the UI thread.
        /// </summary>
        private void FinishedProcessingUsers()
        {
            if (buttonCancel.InvokeRequired)
            {
                buttonCancel.Invoke(new FinishProcessingUsersDelegate(FinishedProcessingUsers));
                return;
            }
            //Wait briefly for CSV to finish writing.
            Thread.Sleep(400 - _sleepTimeForExecutionPriority);

            Logger.Log("Data export complete", true, true, false, false, false, true);
            buttonCancel.Visible = false;
            buttonExit.Enabled = true;
            buttonOptions.Enabled = true;


            // The CSV is closed before any zipping or viewing so its contents are complete on
            // disk.
            _csvOutputFile.StopLogging();
            _csvOutputFile.Dispose();

            // The log file name is read before StopLogging, and that name is opened below.
            var logFileName = Logger.CurrentLogFileName;
            Logger.StopLogging();
            // In silent (scheduled) runs the email goes out and the program exits without any
            // prompt.
            if (Logger.SuppressPopups)
            {
                SendEmailNotificationOfResults();
                GlobalItems.FinalExit(false);
                return;
            }
            if (
                MessageBox.Show("Complete - view log file now?", "Complete", MessageBoxButtons.YesNo) ==
                DialogResult.Yes)
            {
                Process.Start("notepad.exe", logFileName);
            }

            //View the completed CSV output file
            if (
                MessageBox.Show("View CSV output file now?", "View CSV File", MessageBoxButtons.YesNo) ==
                DialogResult.Yes)
            {
                // The file is disposed by now, but its CurrentLogFileName is still read here.
                Process.Start("notepad.exe", _csvOutputFile.CurrentLogFileName);
            }
        }

        private void UpdateProgressBar()
        {
            if (ProgressBar1.InvokeRequired)
            {
                ProgressBar1.Invoke(new UpdateProgressBarDelegate(UpdateProgressBar));
                return;
            }
            // The value never passes Maximum, because ProgressBar throws on values outside its
            // range.
            if (ProgressBar1.Value < ProgressBar1.Maximum)
            {
                ProgressBar1.Value++;
            }
        }

        //Email notification of results
        //-----------------------------
        private void SendEmailNotificationOfResults()
        {
            string exportLogFileName = Logger.MostRecentLogFileName;

            //Start a new log
            Logger.StartLogging("DiagEmail", GlobalItems.CurrentConnectionServer.DatabaseServerName, 0);
            Logger.DebugMode = true;
            Logger.Log("Starting email notification sequence from scheduled run", true, true);

            //Reset working directory to be directory of EXE.
            Logger.Log("Setting new folder location", true, true);
            // The working directory is moved to the EXE folder so relative paths resolve there
            // under a task scheduler, whose starting directory may differ.
            var tmpExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(tmpExePath))
            {
                Logger.Log("(warning) unable to get path to currently executing EXE", true, true);
            }
            else
            {
                Environment.CurrentDirectory = tmpExePath;
            }
            Logger.Log("Current directory=" + Environment.CurrentDirectory, true, true);


            //Load email options from database
            string smtpServer;
            string smtpLogin;
            string smtpPassword;
            int smtpPort;
            string emailSubject;
            string emailSenderEmailAddress;
            string recipients;
            bool useSsl;
            bool useEmailNotificationEnabled;

            //Load email configuration from the Settings database.
            var emailInformationFetched = ExtendedSettingsAccessDatabaseFunctions.GetEmailNotificationSettings(
                out smtpServer, out smtpLogin, out smtpPassword, out smtpPort, out emailSubject, out emailSenderEmailAddress, out recipients,
                out useEmailNotificationEnabled, out useSsl);
            // Sending needs both stored settings and the enabled flag. Either one missing ends the
            // email step quietly apart from the log line.
            if (!emailInformationFetched)
            {
                //No configuration data - no email to be sent
                Logger.Log("No email notificaiton options found configured", true, true);
                return;
            }
            Logger.Log("Sending email to " + recipients + " via server " + smtpServer + " using login " + smtpLogin, true, true);

            if (!useEmailNotificationEnabled)
            {
                //Email notification is not enabled.
                Logger.Log("Notification is not enabled, exiting email sequence", true, true);
                return;
            }

            //Now send email
            var emailSubjectUpdated = emailSubject.Replace("%Connection_Server%", GlobalItems.CurrentConnectionServer.DatabaseServerName);
            Logger.Log("Email subject=" + emailSubjectUpdated, true, true);

            //Start working on the body of the email to be sent
            var emailBody = "Calranex Unity Connection User Data Dump output:\n";
            emailBody += "Started at:" + Logger.LoggingStartTime + "\n";
            emailBody += "Finished at:" + DateTime.Now + "\n";
            emailBody += "Run against Connection server:" + GlobalItems.CurrentConnectionServer.DatabaseServerName + "\n";
            Logger.Log("Fetching current Windows Identity", true, true);
            var wi = WindowsIdentity.GetCurrent();
            if (wi != null)
            {
                emailBody += "Launched by:" + wi.Name + "\n";
            }
            emailBody += "Executed on:" + Environment.MachineName + "\n";
            emailBody += "Errors encountered in export:" + Logger.ErrorCount + "\n";
            emailBody += "Warnings encountered in export:" + Logger.WarningCount + "\n";
            Logger.Log("Body:" + Environment.NewLine + emailBody, true, true);

            //Get the location of the current log file, and create the zip file for email attachment.
            string csvFileZipname = null;
            String emailErrorMessage = null;
            try
            {


                csvFileZipname =
                    Directory.GetParent(Logger.MostRecentLogFileName) + @"\UserDataDump_Output_"
                    + GlobalItems.CurrentConnectionServer.DatabaseServerName + ".ZIP";

                // Any earlier zip for this server is deleted first, so the attachment holds only
                // this run.
                if (File.Exists(csvFileZipname))
                {
                    Logger.Log("Deleting existing zip file:" + csvFileZipname, true, true);
                    File.Delete(csvFileZipname);
                }
                Logger.Log("Adding attachment to email", true, true);

                bool zipFileCreated;
                // The log is attached only when the run logged warnings or errors. A clean run
                // sends just the CSV.
                if (Logger.WarningCount > 0 || Logger.ErrorCount > 0)
                {
                    Logger.Log("Compressing log file and csv for emailing", true, true);
                    zipFileCreated = CompressedFiles.CompressFilesToZip(csvFileZipname, false, "",
                        _csvOutputFile.CurrentLogFileName, exportLogFileName);
                }
                else
                {
                    Logger.Log("Compressing csv for emailing", true, true);
                    zipFileCreated = CompressedFiles.CompressFilesToZip(csvFileZipname, false, "",_csvOutputFile.CurrentLogFileName);
                }
                // A failed zip still sends the email, with a note in the body. The zip path passed
                // below may then not exist.
                if (!zipFileCreated)
                {
                    Logger.Log("(error) ZIP of log and/or CSV file failed", true, true, false, false, false, true);
                    emailBody +=
                        "\n\r(error) Failed zipping log and CSV file for inclusion in the email - check the User Data Dump log files for details";
                }

                //Send email
                if (
                    !EmailNotifications.SendMail(smtpServer, smtpLogin, smtpPassword,
                        smtpPort, recipients, emailSubjectUpdated, emailBody,
                        emailSenderEmailAddress, csvFileZipname, ref emailErrorMessage, useSsl, false))
                {
                    Logger.Log("(error) Email notification of UDD output failed:" + emailErrorMessage, true, true,
                        false, false, false, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("(error) constructing and sending email notification of UDD output:" + ex, true, true, false,
                    false, false, true);
            }
        }

        /// <summary>
        ///     Method used by processingthread to output data.  Pulls items off of the processing queue, and executes
        ///     methods in this class to output the correct value.
        /// </summary>
        private void ProcessUsers()
        {
            string nextUserToProcess;

            while (_usersToProcess.TryDequeue(out nextUserToProcess))
            {
                Logger.Log("[debug] fetching data for user with ObjectID=" + nextUserToProcess, true, false, false, true);
                ExportDataForUser(nextUserToProcess);
                UpdateProgressBar();
                //For the priority control
                Thread.Sleep(_sleepTimeForExecutionPriority);
            }
            FinishedProcessingUsers();
        }

        /// <summary>
        ///     Adds a string ot the current output line.  Items containing commas are enclosed in quotes so
        ///     they do not break the CSV output.
        /// </summary>
        /// <param name="item">String value to be written to CSV output line</param>
        /// <param name="suppressQuoting">
        ///     Optional - Prevents quoting some entries that Connection may have enclosed items within
        ///     such as AvailableLdapServers which encloses in quotes a string value of (for example) {x}{y}{z},
        ///     which contains multiple values within (combining for a poorly readable item if you enclose it in another set of
        ///     quotes)
        /// </param>
        private void AddItemToOutputLine(string item, bool suppressQuoting = false)
        {
            if (_csvOutputLine.Length == 0 && item.Length == 0)
            {
                _csvOutputLine.Append(" ");
                return;
            }


            if (_csvOutputLine.Length > 0)
            {
                _csvOutputLine.Append(menuCSVOptionsSeperateItemsWithCommas.Checked ? ", " : "\t");
            }
            // Suppressed items are written as they are, even when they contain the separator, so
            // the caller owns their formatting. The header line uses this.
            if (suppressQuoting)
            {
                _csvOutputLine.Append(item);
                return;
            }
            // Values are quoted when they contain a comma or when quote-all is checked. The test
            // looks only for commas, even in tab mode.
            if (item.Contains(",") || menuCSVOptionsAddQuotesAroundAllData.Checked)
            {
                _csvOutputLine.Append("\"" + item + "\"");
            }
            else
            {
                _csvOutputLine.Append(item);
            }
        }

        /// <summary>
        ///     Main routine to fetch and output data for a user
        /// </summary>
        /// <param name="subscriberObjectId">ObjectId of user to fetch data for</param>
        private void ExportDataForUser(string subscriberObjectId)
        {
            string mailDatabase = "";
            int x;

            if (String.IsNullOrEmpty(subscriberObjectId))
            {
                Logger.Log("(error) empty ObjectID for a user passed into ExportDataforUsers", true, true);
                return;
            }

            // The inner join on vw_Mailbox means a user with no mailbox row returns no rows; such a
            // user is logged and skipped, since everything below reads Rows[0] of this table.
            var sqlQuery =
                "SELECT vw_Subscriber.*, vw_Mailbox.MailboxID, vw_Mailbox.MailboxStoreObjectId FROM vw_Subscriber INNER JOIN vw_Mailbox ON vw_Mailbox.UserObjectID=vw_Subscriber.OBjectId WHERE vw_Subscriber.ObjectId=?";
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out _dtSubscriber, true, subscriberObjectId);
            if (!fetchResult.Successful || _dtSubscriber.Rows.Count == 0)
            {
                Logger.Log("(error) fetching subscriber data in ExportDataForUser on Page4_Execute using query=" + sqlQuery + "\nError=" + fetchResult.ErrorDetails, true, true);
                return;
            }

            sqlQuery = "SELECT * FROM vw_CallHandler WHERE ObjectId=?";
            // The call handler is looked up from the subscriber row, so this must follow the
            // subscriber fetch. Many items read _dtCallHandler.Rows[0].
            fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out _dtCallHandler, true,
                _dtSubscriber.Rows[0]["CallHandlerObjectID"].ToString());
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching subscriber data in ExportDataForUser on Page4_Execute using ObjectID=" + subscriberObjectId + "\nError=" + fetchResult.ErrorDetails, true, true);
                return;
            }

            //Get the mail store name
            if (_includeMailstoreItems)
            {
                // With a single mailstore the fixed name is used, which saves one query per user.
                // With several, each user's store is looked up, and a failed lookup drops the
                // whole line for that user.
                if (!String.IsNullOrEmpty(_singleMailstoreName))
                {
                    mailDatabase = _singleMailstoreName;
                }
                else
                {
                    mailDatabase = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                        "SELECT MailDatabase FROM vw_MailboxStoreMap WHERE ObjectID=?", true, "",
                        _dtSubscriber.Rows[0]["MailboxStoreObjectID"].ToString());
                    if (mailDatabase.Length == 0)
                    {
                        Logger.Log(
                            "(error) fetching MailDatabase for user from vw_MailstoreMap using ObjectId=" +
                            _dtSubscriber.Rows[0]["MailboxStoreObjectID"], true, true);
                        return;
                    }
                }
            }
            Logger.Log("    Processing output for user Alias=" + _dtSubscriber.Rows[0]["Alias"], true, true);


            //Now loop through the checks and output the requested items
            _csvOutputLine.Clear();
            for (x = 0; x < Page3_SelectOutputItems.Default.chkListItems.CheckedItems.Count; x++)
            {
                var currentItem =
                    Page3_SelectOutputItems.Default.chkListItems.CheckedItems[x] as
                    ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject;
                if (currentItem == null)
                {
                    Logger.Log(
                        "(error) converting item from CheckListBox item to ConenctonItemObject in ExportDataforUser on Page4_Execute:" +
                        Page3_SelectOutputItems.Default.chkListItems.CheckedItems[x], true, true);
                    break;
                }

                Logger.Log("[debug] fetching data for item:" + currentItem.DisplayName, true, false, false, true);

                //Massive switch statement here.  The majority of the fields will actually be extracted from vw_Subscriber.  The
                //rest need to be built up by special methods.
                switch (currentItem.Id)
                {
                    case Items.Address:
                        //Address
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Address"].ToString());
                        break;
                    case Items.After_Greeting_Action:
                        //After Greeting Action
                        GetValue_After_Greeting_Action();
                        break;
                    case Items.Alias:
                        //Alias
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Alias"].ToString());
                        break;
                    case Items.All_Alternate_Extensions:
                        //All alternate extensions
                        GetValue_All_Alternate_Extensions();
                        break;
                    case Items.All_Alternate_MWI_Strings:
                        //All Alternate MWI strings
                        GetValue_All_Alternate_Mwi_Strings();
                        break;
                    case Items.Alternate_Notification_Devices:
                        //Alternate Notification Devices
                        GetValue_Alternate_Notification_Devices();
                        break;
                    case Items.Base_Notification_Devices:
                        //Base Notification Devices
                        GetValue_Base_Notification_Devices();
                        break;
                    case Items.Billing_ID:
                        //BillingID
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["BillingID"].ToString());
                        break;
                    case Items.Building:
                        //Building
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Building"].ToString());
                        break;
                    case Items.Busy_Action:
                        //Busy action
                        GetValue_Busy_Action();
                        break;
                    case Items.Caller_Input_Key_Actions:
                        //Caller input key actions
                        GetValue_Caller_Input_Key_Actions();
                        break;
                    case Items.Call_Manager_ID:
                        //CCM ID
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["ccmid"].ToString());
                        break;
                    case Items.Call_Manager_ID_Sync_State:
                        //CCM ID Sync State
                        GetValue_Call_Manager_Id_Sync_State();
                        break;
                    case Items.Call_Manager_ID_Type:
                        //CCM ID Type
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["CcmIdType"].ToString());
                        break;
                    case Items.City:
                        //City
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["City"].ToString());
                        break;
                    case Items.COS_Name:
                        //COS
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                                "SELECT DisplayName from vw_COS WHERE ObjectID=?", false, "(error)",
                                _dtSubscriber.Rows[0]["COSObjectID"]));
                        break;
                    case Items.Count_of_new_voice_messages_in_the_last_24_hours:
                    case Items.Count_of_new_voice_messages_in_the_last_7_days:
                        //Count of new voice messages (in last 24 hours or 7 days)
                        GetValue_Count_Of_New_Voice_Messages(currentItem);
                        break;
                    case Items.Country:
                        //Country
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Country"].ToString());
                        break;
                    case Items.Date_of_user_creation:
                        //Creation time
                        DateTime creation;
                        // CreationTime is parsed and shown as local time in the Informix date
                        // format. An unparseable value is passed through as stored rather than
                        // marked as an error.
                        if (DateTime.TryParse(_dtSubscriber.Rows[0]["CreationTime"].ToString(), out creation))
                        {
                            AddItemToOutputLine(creation.ToLocalTime().ToString(InformixDateFormatString));
                        }
                        else
                        {
                            AddItemToOutputLine(_dtSubscriber.Rows[0]["CreationTime"].ToString());
                        }
                        break;
                    case Items.Days_till_next_PW_change:
                        //Days till next PW change
                        GetValue_Days_Till_Next_Pw_Change();
                        break;
                    case Items.Default_Playback_Volume:
                        //Default playback volume
                        GetValue_Default_Playback_Volume();
                        break;
                    case Items.Department_name:
                        //Department
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Department"].ToString());
                        break;
                    case Items.Display_Name:
                        //Display Name
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["DisplayName"].ToString());
                        break;
                    case Items.EMAIL_Address_corporate_email:
                        //Email address
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["EmailAddress"].ToString());
                        break;
                    case Items.Employee_ID:
                        //Employee ID
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["EmployeeID"].ToString());
                        break;
                    case Items.Encryption_Type:
                        //Encryption Type
                        sqlQuery = "SELECT encryptiontype FROM vw_Credential WHERE CredentialType=4 AND UserObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery,
                                false, "(error)", _dtSubscriber.Rows[0]["ObjectID"]));
                        break;
                    case Items.Failed_phone_login_attempts_in_the_last_7_days:
                        //Failed phone login attempts last 7 days
                        GetValue_Failed_Phone_Login_Attempts_Last_7_Days();
                        break;
                    case Items.Failed_web_login_attempts_in_the_last_7_days:
                        //Failed web login attempts last 7 days
                        GetValue_Failed_Web_Login_Attempts_Last_7_Days();
                        break;
                    case Items.First_Name:
                        //First name
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["FirstName"].ToString());
                        break;
                    case Items.Greetings_Enabled:
                        //Greetings Enabled
                        GetValue_Greetings_Enabled();
                        break;
                    case Items.Greeting_Source:
                        //Greetings Source
                        GetValue_Greetings_Source();
                        break;
                    case Items.HTML_Notification_Device:
                        //HTML Notification device
                        GetValue_Html_Notification_Device();
                        break;
                    case Items.Language:
                        //Language
                        GetValue_Language();
                        break;
                    case Items.Last_Name:
                        //Last name
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["LastName"].ToString());
                        break;
                    case Items.LDAP_ID:
                        //LDAP CCM PKID
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["LdapCcmPkid"].ToString());
                        break;
                    case Items.LDAP_User_ID:
                        //LDAP CCM User Id
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["LdapCcmUserId"].ToString());
                        break;
                    case Items.LDAP_Type:
                        //LDAP Type
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["LdapType"].ToString());
                        break;
                    case Items.List_In_Directory:
                        //List in directory
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["ListInDirectory"].ToString());
                        break;
                    case Items.Location_Name:
                        //Location
                        sqlQuery = "SELECT DisplayName FROM vw_Location WHERE ObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery,
                                false, "(error)", _dtSubscriber.Rows[0]["LocationObjectID"]));
                        break;
                    case Items.Mailbox_deleted_message_count:
                        //Mailbox - deleted message count
                        GetValue_Mailbox_Deleted_Message_Count(mailDatabase);
                        break;
                    case Items.Mailbox_oldest_unread_message_in_days:
                        //Mailbox - Oldest Unread message in days
                        GetValue_Mailbox_Oldest_Unread_Message_In_Days(mailDatabase);
                        break;
                    case Items.Mailbox_read_message_count:
                        //Mailbox - read message count
                        GetValue_Mailbox_Read_Message_Count(mailDatabase);
                        break;
                    case Items.Mailbox_read_secure_message_count:
                        //Mailbox - Read secure message count
                        GetValue_Mailbox_Read_Secure_Message_Count(mailDatabase);
                        break;
                    // The Send and Receive flags are the copy and receive settings. Quota is
                    // driven by bytesize (Mailbox_size_in_bytes).
                    case Items.Mailbox_Send_Quota_in_bytes:
                        //Mailbox - Send   (controls copy setting - not mailbox quota issues)
                        sqlQuery = "SELECT send FROM " + mailDatabase +
                                   ":vw_mailbox WHERE MailboxObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["MailboxID"].ToString()));
                        break;

                    case Items.Mailbox_Send_Receive_Quota_in_bytes:
                        //Mailbox - Receive   (controls receive message setting - not mailbox quota issues)
                        sqlQuery = "SELECT receive FROM " + mailDatabase +
                                   ":vw_mailbox WHERE MailboxObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["MailboxID"].ToString()));
                        break;

                    case Items.Mailbox_size_in_bytes:
                        //Mailbox - bytes        (this is what determines mailbox quotas)
                        sqlQuery = "SELECT bytesize FROM " + mailDatabase +
                                   ":vw_mailbox WHERE MailboxObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["MailboxID"].ToString()));
                        break;
                    case Items.Mailbox_store_name:
                        //Mailbox - which mailstore this mailbox is on
                        AddItemToOutputLine(mailDatabase);
                        break;
                    case Items.Mailbox_unread_message_count:
                        //Mailbox - Unread message count
                        GetValue_Mailbox_Unread_Message_Count(mailDatabase);
                        break;
                    case Items.Mailbox_unread_messages_older_than_30_days:
                    case Items.Mailbox_unread_messages_older_than_60_days:
                    case Items.Mailbox_unread_messages_older_than_7_days:
                    case Items.Mailbox_Unread_messages_older_than_1_day:
                        //Mailbox - unread messages over 30 days old,
                        //60 days old,
                        //7 days old
                        //1 day old
                        GetValue_Mailbox_Unread_Message_Counts(mailDatabase, currentItem);

                        break;
                    case Items.Mailbox_read_messages_older_than_7_days:
                    case Items.Mailbox_read_messages_older_than_30_days:
                    case Items.Mailbox_read_messages_older_than_60_days:
                        //Mailbox - read messages over 7 days old,
                        //30 days old,
                        //60 days old,
                        GetValue_Mailbox_Read_Message_Counts(mailDatabase, currentItem);
                        break;
                    case Items.Mailbox_unread_secure_message_count:
                        //Mailbox - unread secure messages
                        GetValue_Mailbox_Unread_Secure_Message_Count(mailDatabase);
                        break;
                    case Items.Mailbox_Warning_Quota_in_bytes:
                        //Mailbox - warning
                        sqlQuery = "SELECT warning FROM " + mailDatabase +
                                   ":vw_mailbox WHERE MailboxObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["MailboxID"]));
                        break;
                    case Items.Manager:
                        //Manager
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Manager"].ToString());
                        break;
                    case Items.Maximum_Message_Length:
                        //Max message length
                        AddItemToOutputLine(_dtCallHandler.Rows[0]["MaxMsgLen"].ToString());
                        break;
                    case Items.Message_Action_Settings:
                        //Message action settings
                        GetMessageActionSettings(_dtSubscriber.Rows[0]["ObjectId"].ToString());
                        break;
                    case Items.Message_Playback_Speed:
                        //Playback Speed
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["speed"].ToString());
                        break;
                    case Items.Message_Playback_Volume:
                        //Playback Volume
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["volume"].ToString());
                        break;
                    case Items.Messages_Activity_Last_180_days:
                        //Messages marked read in last 180 days
                        GetValue_Messages_Marked_Read_Last_X_Days(180);
                        break;
                    case Items.Messages_Activity_Last_90_days:
                        //Messages marked read in last 90 days
                        GetValue_Messages_Marked_Read_Last_X_Days(90);
                        break;
                    case Items.Messages_Activity_Last_60_days:
                        //Messages marked read in last 60 days
                        GetValue_Messages_Marked_Read_Last_X_Days(60);
                        break;
                    case Items.Message_Aging_Policy:
                        //Message Aging Policy
                        GetValue_MessageAgingPolicy(mailDatabase);
                        break;
                    case Items.Using_Brief_Prompts:
                        //Brief prompts
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["usebriefprompts"].ToString());
                        break;
                    case Items.Password_Encryption_Type:
                        //Web password (credential type 3)
                        GetEncryptionType(_dtSubscriber.Rows[0]["ObjectId"].ToString(), 3);
                        break;
                    case Items.PIN_Encryption_Type:
                        //Phone PIN (credential type 4)
                        GetEncryptionType(_dtSubscriber.Rows[0]["ObjectId"].ToString(), 4);
                        break;
                    case Items.Partition_Name:
                        //Partition
                        sqlQuery = "SELECT name FROM vw_Partition WHERE ObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery,
                                false, "(error)", _dtSubscriber.Rows[0]["PartitionObjectID"]));
                        break;
                    case Items.Post_Greeting_Recording:
                        //Play post greeting
                        AddItemToOutputLine(_dtCallHandler.Rows[0]["PlayPostGreetingRecording"].ToString());
                        break;

                    case Items.Postal_Code:
                        //Postal code
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["PostalCode"].ToString());
                        break;
                    case Items.Primary_Extension:
                        //Primary extension
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["DTMFAccessID"].ToString());
                        break;
                    case Items.Primary_MWI_Status:
                        //Primary mwi string
                        sqlQuery =
                            "SELECT MWIOn FROM vw_NotificationMWI WHERE DisplayName='MWI-1' AND SubscriberObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["ObjectID"]));
                        break;
                    case Items.Primary_MWI_Extension:
                        //Primary mwi extension
                        sqlQuery =
                            "SELECT MWIExtension FROM vw_NotificationMWI WHERE DisplayName='MWI-1' AND SubscriberObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["ObjectID"]));

                        break;
                    case Items.Primary_MWI_Switch:
                        //Primary mwi Notification device
                        sqlQuery =
                            "SELECT MediaSwitchDisplayName FROM vw_NotificationMWI WHERE DisplayName='MWI-1' AND SubscriberObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, false,
                                "(error)", _dtSubscriber.Rows[0]["ObjectID"]));

                        break;


                    case Items.Prompt_Playback_Speed:
                        //Prompt speed
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["promptspeed"].ToString());
                        break;
                    case Items.Public_Distribution_List_Membership:
                        //Public distribution list membership
                        GetValue_Public_Distribution_List_Membership();
                        break;

                    case Items.Receive_Secure_Message_Setting:
                        //Receive secure message setting
                        GetValue_Receive_Secure_Message_Setting();
                        break;
                    case Items.Rings_To_Wait:
                        //Rings to wait
                        GetValue_Rings_To_Wait();
                        break;
                    case Items.Role_names_user_is_assigned:
                        //Role names that user is assigned
                        GetValue_Role_Names_User_Is_Assigned();
                        break;
                    case Items.Schedule_Name:
                        //Schedule (user assigned to)
                        sqlQuery = "SELECT DisplayName FROM vw_ScheduleSet WHERE ObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery,
                                false, "(error)", _dtCallHandler.Rows[0]["ScheduleSetObjectID"]));
                        break;
                    case Items.Send_Secure_Message_Setting:
                        //Send secure message setting
                        GetValue_Send_Secure_Message_Setting();
                        break;
                    case Items.Set_for_First_Time_Enrollment:
                        //Setup for VM enrollment
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["ISSetForVMEnrollment"].ToString());
                        break;
                    case Items.SMTP_Address_Connection_specific:
                        //SMTP address
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["SMTPAddress"].ToString());
                        break;
                    case Items.State:
                        //State
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["State"].ToString());
                        break;
                    case Items.Switch_Name:
                        //Switch
                        sqlQuery = "SELECT DisplayName FROM vw_MediaSwitch WHERE ObjectID=?";
                        AddItemToOutputLine(
                            GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery,
                                false, "(error)", _dtSubscriber.Rows[0]["MediaSwitchObjectID"]));
                        break;

                    case Items.Time_of_Last_Call:
                        //Time of last call
                        GetValue_Time_Of_Last_Call();
                        break;
                    case Items.Time_of_last_password_change:
                        //Time of last password change
                        GetValue_Time_Of_Last_Password_Change();
                        break;
                    case Items.Timezone:
                        //TimeZone
                        GetValue_Timezone();
                        break;
                    case Items.Title:
                        //Title
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["Title"].ToString());
                        break;
                    case Items.Total_Phone_Logins_Last_7_Days:
                        //Total Phone logins in last 7 days
                        GetValue_Total_Phone_Logins_Last_7_Days();
                        break;
                    case Items.Touchtone_conversation_name:
                        //Touchtone conversation
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["conversationtui"].ToString());
                        break;
                    case Items.Transfer_Number:
                        //Transfer number
                        GetValue_Transfer_Number();
                        break;
                    case Items.Transfer_Numbers_All_Pass_Restriction_Table_Rules:
                        //Transfer rules passed restriction tables
                        CheckTransferRulesAgainstRestrictionTables(_dtCallHandler.Rows[0]["ObjectID"].ToString(),
                            _dtSubscriber.Rows[0]["CosObjectID"].ToString());
                        break;
                    case Items.Transfer_Type:
                        //Transfer type
                        GetValue_Transfer_Type();
                        break;
                    case Items.User_Lockout_Status:
                        //PIN locked
                        GetValue_User_Lockout_Status();

                        break;
                    case Items.Voice_Name_Recorded:
                        //Voice name recorded
                        if (_dtSubscriber.Rows[0]["VoiceName"].ToString().Length < 1)
                        {
                            AddItemToOutputLine("0");
                        }
                        else
                        {
                            AddItemToOutputLine("1");
                        }

                        break;
                    case Items.Voice_Name_WAV_File_Alias_Voice_Name:
                    case Items.Voice_Name_WAV_File_Primary_Extension:
                        //Voice name wav file
                        GetValue_Voice_Name_Wav_File(currentItem);

                        break;
                    case Items.Voice_recognition_input_style_being_used:
                        //Voice recognition input
                        AddItemToOutputLine(_dtSubscriber.Rows[0]["UseVUI"].ToString());
                        break;
                    // An unknown Id writes no column, so the line comes out short for this item.
                    default:
                        Logger.Log("(error) invalid item ID encountered in ExportDataforUser on Page4_Execute:" +
                                   currentItem.Id.ToString() + ", for item name=" + currentItem.DisplayName, true, true);
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                        break;
                }
            }

            //Now have fetched all data - output the line to CSV
            _csvOutputFile.Log(_csvOutputLine.ToString());

            //Now clean up
            if (_dtSubscriber != null)
            {
                _dtSubscriber.Dispose();
            }
            if (_dtCallHandler != null)
            {
                _dtCallHandler.Dispose();
            }
        }

        /// <summary>
        /// A stored credential 32 characters long is reported as MD5, the length of an MD5 hex
        /// digest. Any other non-empty length is reported as SHA1, and none as "(empty)".
        /// </summary>
        private void GetEncryptionType(string pUserObjectId, Int32 pCredentialType)
        {
            var encryptionData = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                "SELECT Credentials FROM vw_Credential WHERE UserObjectId=? and CredentialType=?", true, "",
                pUserObjectId, pCredentialType);
            if (string.IsNullOrEmpty(encryptionData))
            {
                AddItemToOutputLine("(empty)");
                return;
            }
            if (encryptionData.Length == 32)
            {
                AddItemToOutputLine("MD5");
            }
            else
            {
                AddItemToOutputLine("SHA1");
            }
        }

        //CheckIfMailstoreNameIsNeeded method
        //-----------------------------------
        private void CheckIfMailstoreNameIsNeeded()
        {
            //Loop through the selected items and check whether any of them needs the mail store
            for (var x = 0; x < Page3_SelectOutputItems.Default.chkListItems.CheckedItems.Count; x++)
            {
                var currentItem =
                    Page3_SelectOutputItems.Default.chkListItems.CheckedItems[x] as
                    ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject;
                if (currentItem == null)
                {
                    Logger.Log(
                        "(error) converting item from CheckListBox item to ConenctonItemObject in ExportDataforUser on Page4_Execute:" +
                        Page3_SelectOutputItems.Default.chkListItems.CheckedItems[x], true, true);
                    break;
                }
                switch (currentItem.Id)
                {
                    //Mailbox items and the message aging policy
                    case Items.Mailbox_deleted_message_count:
                    case Items.Mailbox_oldest_unread_message_in_days:
                    case Items.Mailbox_read_message_count:
                    case Items.Mailbox_read_secure_message_count:
                    case Items.Mailbox_Send_Quota_in_bytes:
                    case Items.Mailbox_Send_Receive_Quota_in_bytes:
                    case Items.Mailbox_size_in_bytes:
                    case Items.Mailbox_store_name:
                    case Items.Mailbox_unread_message_count:
                    case Items.Mailbox_unread_messages_older_than_30_days:
                    case Items.Mailbox_unread_messages_older_than_60_days:
                    case Items.Mailbox_unread_secure_message_count:
                    case Items.Mailbox_Warning_Quota_in_bytes:
                    case Items.Mailbox_unread_messages_older_than_7_days:
                    case Items.Mailbox_Unread_messages_older_than_1_day:
                    case Items.Mailbox_read_messages_older_than_7_days:
                    case Items.Mailbox_read_messages_older_than_30_days:
                    case Items.Mailbox_read_messages_older_than_60_days:
                    case Items.Message_Aging_Policy:
                        // Any one matching item is enough, so the scan stops at the first.
                        _includeMailstoreItems = true;
                        return;
                }
            }
            _includeMailstoreItems = false;
        }

        #region #### settings saving and retrieving ####

        //LoadSettings method
        //-------------------
        private bool LoadSettings()
        {
            if (!ExtendedSettingsAccessDatabaseFunctions.AttachToDatabase(
                SettingsAccessDatabaseFunctions.OleDbConnection))
            {
                return false;
            }


            menuPriorityLow.Checked = false;
            menuPriorityMedium.Checked = false;
            menuPriorityHigh.Checked = false;
            if (My.Settings.Default.ExecutionPriority == 0)
            {
                menuPriorityHigh.Checked = true;
            }
            else if (My.Settings.Default.ExecutionPriority == 1)
            {
                menuPriorityMedium.Checked = true;
            }
            else
            {
                menuPriorityLow.Checked = true;
            }

            return true;
        }

        //SaveSettings method
        //-------------------
        private bool SaveSettings()
        {
            //Display values
            if (
                !ExtendedSettingsAccessDatabaseFunctions.AttachToDatabase(
                    SettingsAccessDatabaseFunctions.OleDbConnection))
            {
                return false;
            }

            My.Settings.Default.PosX = Left;
            My.Settings.Default.PosY = Top;
            My.Settings.Default.SizeH = Height;
            My.Settings.Default.SizeW = Width;
            My.Settings.Default.CSVFolder = Page1_MainForm.Default.TxtCSVFolderPath.Text;

            if (menuPriorityHigh.Checked)
            {
                My.Settings.Default.ExecutionPriority = 0;
            }
            else if (menuPriorityMedium.Checked)
            {
                My.Settings.Default.ExecutionPriority = 1;
            }
            else
            {
                My.Settings.Default.ExecutionPriority = 2;
            }

            My.Settings.Default.FileFormat = Page1_MainForm.Default.FileFormat;

            My.Settings.Default.Save();

            //Selection options
            if (
                !ExtendedSettingsAccessDatabaseFunctions.SaveItemsSelectedForOutput(
                    GlobalItems.CurrentConnectionServer.DatabaseServerName,
                    Page3_SelectOutputItems.Default.chkListItems))
            {
                Logger.Log(
                    "(error) saving selected items to the settings.mdb file.", true, true);
                return false;
            }

            if (
                !ExtendedSettingsAccessDatabaseFunctions.SaveUsersSelectedForOutput(
                    GlobalItems.CurrentConnectionServer.DatabaseServerName,
                    Page2_SelectUsers.Default.GridSubscribers))
            {
                Logger.Log(
                    "(error) saving selected users to the settings.mdb file.", true, true);
                return false;
            }
            return true;
        }

        #endregion

        //CheckTransferRulesAgainstRestrictionTables method
        //-------------------------------------------------
        //Checks the transfer rules of the call handler against the restriction table of the user's COS.
        //  outputs 1 if all transfer numbers are allowed, 0 if any is restricted.
        private void CheckTransferRulesAgainstRestrictionTables(string pCallHandlerObjectId, string pCosObjectId)
        {
            int restrictionMinimumDigits;
            int restrictionMaximumDigits;
            bool restrictionDefaultIsBlocked;
            Int32 tmpInt;

            DataSet restrictionTransferRulesTable, restrictionRestrictionTable, restrictionRestrictionPatternTable;
            //For check overridden transfer rules 66

            //Start data pull - transfer rules for this call handler.
            var sqlQuery =
                "SELECT * FROM vw_TransferOption WHERE CallHandlerObjectID=?";
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataSetBlocking(sqlQuery, out restrictionTransferRulesTable, true, pCallHandlerObjectId);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching transfer options in CheckTransferRulesAgainstRestrictionTables on Page4_Execute.  SQL=" +
                    sqlQuery + "\nError=" + fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            //Now fetch the restriction table ID
            sqlQuery = "SELECT XFerRestrictionObjectID FROM vw_COS WHERE ObjectID=?";
            var restrictionTableId = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                sqlQuery, false, "", pCosObjectId);
            if (restrictionTableId.Length == 0)
            {
                Logger.Log(
                    "(error) fetching restriction table ID in CheckTransferRulesAgainstRestrictionTables on Page4_Execute.  SQL=" +
                    sqlQuery, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            //Now get the main restriction table entries
            sqlQuery = "SELECT MinDigits, MaxDigits, DefaultBlocked FROM vw_RestrictionTable WHERE ObjectID=?";
            fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataSetBlocking(sqlQuery, out restrictionRestrictionTable, true, restrictionTableId);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching restriction table data in CheckTransferRulesAgainstRestrictionTables on Page4_Execute.  SQL=" +
                    sqlQuery + "\nError=" + fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            // Takes the first row of the restriction table, which assumes the COS points at an
            // existing table.
            var restrictionRestrictionRulesRow = restrictionRestrictionTable.Tables[0].Rows[0];

            // A MaxDigits or MinDigits value that will not parse becomes 0 and the run goes on. A
            // warning is logged so the column is never left empty.
            if (!Int32.TryParse(restrictionRestrictionRulesRow["MaxDigits"].ToString(), out restrictionMaximumDigits))
            {
                Logger.Log(
                    "(warning) MaxDigits value failed to parse to an integer in CheckTransferRulesAgainstRestritionTables - defaulting to 0",
                    true, true);
                restrictionMaximumDigits = 0;
            }
            if (!Int32.TryParse(restrictionRestrictionRulesRow["MinDigits"].ToString(), out restrictionMinimumDigits))
            {
                Logger.Log(
                    "(warning) MinDigits value failed to parse to an integer in CheckTransferRulesAgainstRestritionTables - defaulting to 0",
                    true, true);
                restrictionMinimumDigits = 0;
            }
            if (!Int32.TryParse(restrictionRestrictionRulesRow["DefaultBlocked"].ToString(), out tmpInt))
            {
                Logger.Log(
                    "(warning) DefaultBlocked value failed to parse to an integer in CheckTransferRulesAgainstRestritionTables - defaulting to true",
                    true, true);
                restrictionDefaultIsBlocked = true;
            }
            else
            {
                // Any nonzero DefaultBlocked counts as blocked. An unparseable value also counts
                // as blocked (the branch above).
                restrictionDefaultIsBlocked = tmpInt != 0;
            }


            //Now get the list of exceptions from the restriction table
            sqlQuery = "SELECT * FROM vw_RestrictionPattern WHERE RestrictionTableObjectID=?";
            fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataSetBlocking(sqlQuery, out restrictionRestrictionPatternTable, true, restrictionTableId);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching restriction table ID in CheckTransferRulesAgainstRestrictionTables on Page4_Execute.  SQL=" +
                    sqlQuery + "\nError=" + fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            //Now check the transfer rules against the restriction tables
            foreach (
                var transferTransferRulesTableRow in restrictionTransferRulesTable.Tables[0].Rows.Cast<DataRow>())
            {
                //Pull the extension
                var tmpMainExtensionString = transferTransferRulesTableRow["Extension"].ToString();

                //If the string is too long, block it
                if (restrictionMaximumDigits < tmpMainExtensionString.Length)
                {
                    AddItemToOutputLine("0");
                    return;
                }

                //If the match is too short, block it
                if (restrictionMinimumDigits > tmpMainExtensionString.Length)
                {
                    AddItemToOutputLine("0");
                    return;
                }

                //Now compare this transfer rule against the exceptions - RestrictionPatternTable
                bool testedTransferString = false;

                foreach (
                    DataRow tmpExceptionRow in restrictionRestrictionPatternTable.Tables[0].Rows.Cast<DataRow>())
                {
                    //Test the main transfer string against this exception
                    if (TransferStringMatchesRestrictionPattern(tmpMainExtensionString,
                        tmpExceptionRow["NumberPattern"].ToString()))
                    {
                        // Only the first matching pattern decides. A match on an allowed pattern
                        // breaks out, so later blocking patterns are never consulted for this
                        // rule.
                        testedTransferString = true;

                        //It matches the pattern, if blocked is true, then extension is illegal
                        if ((Int16)tmpExceptionRow["Blocked"] == 1) //Block
                        {
                            AddItemToOutputLine("0");
                            return;
                            //Extension is blocked
                        }
                        //Exception says allowed - leave.
                        break;
                    }
                    //Pattern didn't match - keep testing
                }
                //Have tested all exceptions in the RestrictionPatternTable

                //If the transfer string never matched an exception, but default is blocked - then fail transfer string.
                if (!testedTransferString && restrictionDefaultIsBlocked)
                {
                    AddItemToOutputLine("0");
                    return;
                }
                //Else - allow the match.
                //build off the next transferTransferRulesTable entry
            }

            //If code reaches this, has ran out of transfer types to check against restriction tables - valid transfer
            AddItemToOutputLine("1");
        }

        //TransferStringMatchesRestrictionPattern method
        //----------------------------------------------
        //Applying pRestrictionPattern to pTransferString - currently called from CheckTransferRulesAgainstRestrictionTables.
        //  returns true if matches (indicating that string is restricted for transfer) or false if no match(transfer is NOT restricted)
        private static bool TransferStringMatchesRestrictionPattern(string pTransferString, string pRestrictionPattern)
        {
            //Convert to RegEx string
            //? = single digit - replace with dot (.)
            //* = any digits - replace with dot star (.*)
            //+ is only legal value in transfer string by itself - must escape
            var modifiedRestrictionPattern = pRestrictionPattern.Replace("?",
                ".").Replace("*", ".*");

            modifiedRestrictionPattern = modifiedRestrictionPattern.Replace("+", @"\+");
            try
            {
                var regexRestriction =
                    new Regex(modifiedRestrictionPattern);

                // Match is unanchored, so the pattern only has to occur somewhere in the transfer
                // string. True means the caller goes on to apply that pattern's Blocked flag.
                return regexRestriction.Match(pTransferString).Success;
            }
            catch (ArgumentNullException e)
            {
                Logger.Log(
                    "(error) in TransferSTringMatchesRestrictionPatter on Page4_Execute applying and testing for pattern=" +
                    modifiedRestrictionPattern + ", error=" + e.Message, true, true);
                return false;
            }
            catch (ArgumentException e)
            {
                Logger.Log(
                    "(error) in TransferSTringMatchesRestrictionPatter on Page4_Execute applying and testing for pattern=" +
                    modifiedRestrictionPattern + ", error=" + e.Message, true, true);
                return false;
            }
        }

        //GetMessageActionSettings
        //------------------------
        private void GetMessageActionSettings(string pUserObjectId)
        {
            DataTable messages;

            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT * from vw_MessageHandler WHERE SubscriberObjectID=?", out messages, true,
                pUserObjectId);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching message action setting for user with query=SELECT * from vw_MessageHandler WHERE SubscriberObjectID=?" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(messages.Rows[0]["FaxAction"].ToString());
            AddItemToOutputLine(messages.Rows[0]["EmailAction"].ToString());
            AddItemToOutputLine(messages.Rows[0]["VoiceMailAction"].ToString());
            AddItemToOutputLine(messages.Rows[0]["DeliveryReceiptAction"].ToString());
            AddItemToOutputLine(messages.Rows[0]["RelayAddress"].ToString());
        }

        //GetValue_Alternate_Notification_Devices
        //------------------------
        private void GetValue_Alternate_Notification_Devices()
        {
            DataTable sqlTable;
            Int32 cntAlternateNotificationDeviceCount;
            Int32 cntNotificationDevicesLogged = 0;


            //Conversation
            var sqlQuery =
                "SELECT Active, PhoneNumber, DisplayName FROM vw_NotificationDeviceConversation WHERE SubscriberObjectID=? AND DeviceName='Other'";
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery,
                out sqlTable, false, _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching conversation notification device for user with query=" + sqlQuery + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                cntNotificationDevicesLogged++;
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
            }
            else
            {
                foreach (DataRow sqlRow in sqlTable.Rows)
                {
                    cntNotificationDevicesLogged++;
                    if (cntNotificationDevicesLogged > 10)
                    {
                        return;
                    }
                    AddItemToOutputLine(sqlRow["DisplayName"].ToString());
                    AddItemToOutputLine("Phone");
                    AddItemToOutputLine(sqlRow["Active"].ToString());
                    AddItemToOutputLine(sqlRow["PhoneNumber"].ToString());
                }
            }
            //SMTP
            sqlQuery =
                "SELECT Active, SMTPAddress, DisplayName FROM vw_NotificationDeviceSMTP WHERE SubscriberObjectID=? AND DeviceName='Other'";
            fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out sqlTable,
                false,
                _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching SMTP notification device for user with query=" + sqlQuery + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                cntNotificationDevicesLogged++;
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
            }
            else
            {
                foreach (DataRow sqlRow in sqlTable.Rows)
                {
                    cntNotificationDevicesLogged++;
                    if (cntNotificationDevicesLogged > 10)
                    {
                        return;
                    }
                    AddItemToOutputLine(sqlRow["DisplayName"].ToString());
                    AddItemToOutputLine("SMTP");
                    AddItemToOutputLine(sqlRow["Active"].ToString());
                    AddItemToOutputLine(sqlRow["SMTPAddress"].ToString());
                }
            }

            //Pager
            sqlQuery =
                "SELECT Active, PhoneNumber, DisplayName FROM vw_NotificationDevicePager WHERE SubscriberObjectID=? AND DeviceName='Other'";
            fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out sqlTable,
                false,
                _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching Pager notification device for user with query=" + sqlQuery + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                cntNotificationDevicesLogged++;
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
            }
            else
            {
                foreach (DataRow sqlRow in sqlTable.Rows)
                {
                    cntNotificationDevicesLogged++;
                    if (cntNotificationDevicesLogged > 10)
                    {
                        return;
                    }
                    AddItemToOutputLine(sqlRow["DisplayName"].ToString());
                    AddItemToOutputLine("Pager");
                    AddItemToOutputLine(sqlRow["Active"].ToString());
                    AddItemToOutputLine(sqlRow["PhoneNumber"].ToString());
                }
            }
            //SMS
            sqlQuery =
                "SELECT Active, RecipientAddress, DisplayName FROM vw_NotificationDeviceSMS WHERE SubscriberObjectID=? AND DeviceName='Other'";
            fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out sqlTable,
                false,
                _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching SMS notification device for user with query=" + sqlQuery + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                cntNotificationDevicesLogged++;
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
            }
            else
            {
                foreach (DataRow sqlRow in sqlTable.Rows)
                {
                    cntNotificationDevicesLogged++;
                    if (cntNotificationDevicesLogged > 10)
                    {
                        return;
                    }
                    AddItemToOutputLine(sqlRow["DisplayName"].ToString());
                    AddItemToOutputLine("SMS");
                    AddItemToOutputLine(sqlRow["Active"].ToString());
                    AddItemToOutputLine(sqlRow["RecipientAddress"].ToString());
                }
            }
            //HTML - only connection 9.X +
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(9, 0, 0, 0, 0))
            {
                sqlQuery =
                    "SELECT Active, SmtpAddress, DisplayName FROM vw_NotificationDeviceHTML WHERE SubscriberObjectID=? AND DeviceName='Other'";
                fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out sqlTable, false,
                    _dtSubscriber.Rows[0]["ObjectID"]);
                if (!fetchResult.Successful)
                {
                    Logger.Log(
                        "(error) fetching HTML notification device for user with query=" + sqlQuery + "\nError=" +
                        fetchResult.ErrorDetails, true, true);
                    cntNotificationDevicesLogged++;
                    AddItemToOutputLine("(error)");
                    AddItemToOutputLine("(error)");
                    AddItemToOutputLine("(error)");
                    AddItemToOutputLine("(error)");
                }
                else
                {
                    foreach (DataRow sqlRow in sqlTable.Rows)
                    {
                        cntNotificationDevicesLogged++;
                        if (cntNotificationDevicesLogged > 10)
                        {
                            return;
                        }
                        AddItemToOutputLine(sqlRow["DisplayName"].ToString());
                        AddItemToOutputLine("HTML");
                        AddItemToOutputLine(sqlRow["Active"].ToString());
                        AddItemToOutputLine(sqlRow["SmtpAddress"].ToString());
                    }
                }



            }

            //Pad with empty records if needed
            for (cntAlternateNotificationDeviceCount = 10 - cntNotificationDevicesLogged;
                cntAlternateNotificationDeviceCount > 0;
                cntAlternateNotificationDeviceCount--)
            {
                AddItemToOutputLine("");
                AddItemToOutputLine("");
                AddItemToOutputLine("");
                AddItemToOutputLine("");
            }
        }

        //GetValue_Html_Notification_Device method
        //----------------------------------------
        private void GetValue_Html_Notification_Device()
        {
            DataTable emailDevice;
            var sqlQuery =
                "SELECT vw_NotificationDeviceHtml.Active, vw_NotificationDeviceHtml.SMTPAddress, vw_NotificationDeviceHtml.callbacknumber, vw_NotificationTemplate.NotificationTemplateName FROM vw_NotificationDeviceHtml, vw_NotificationTemplate WHERE vw_NotificationDeviceHtml.SubscriberObjectID=? AND DeviceName='HTML' AND vw_NotificationDeviceHtml.NotificationTemplateId = vw_NotificationTemplate.notificationTemplateId";
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery,
                out emailDevice, false, _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful || emailDevice.Rows.Count <= 0)
            {
                AddItemToOutputLine("0");
                AddItemToOutputLine("");
                AddItemToOutputLine("");
                AddItemToOutputLine("");
                return;
            }
            AddItemToOutputLine(emailDevice.Rows[0]["Active"].ToString());
            AddItemToOutputLine(emailDevice.Rows[0]["smtpaddress"].ToString());
            AddItemToOutputLine(emailDevice.Rows[0]["callbacknumber"].ToString());
            AddItemToOutputLine(emailDevice.Rows[0]["NotificationTemplateName"].ToString());
            emailDevice.Dispose();
        }

        //GetValue_Base_Notification_Devices method
        //----------------------------------------
        //Column contents of Active, then email/phone:
        //  Phone (home),
        //  Phone (work),
        //  Pager,
        //  Cell phone,
        //  SMTP,
        //  HTML
        private void GetValue_Base_Notification_Devices()
        {
            DataTable sqlTable = null;
            int i;
            var deviceName = "";
            var usingField = "";
            for (i = 0; i < 6; i++)
            {
                switch (i)
                {
                    case 0:
                        deviceName = "Home Phone";
                        usingField = "phonenumber";
                        break;
                    case 1:
                        deviceName = "Work Phone";
                        usingField = "PHONENUMBER";
                        break;
                    case 2:
                        deviceName = "Pager";
                        usingField = "PHONENUMBER";
                        break;

                    case 3:
                        deviceName = "Mobile Phone";
                        usingField = "PHONENUMBER";
                        break;
                    case 4:
                        deviceName = "SMTP";
                        usingField = "smtpaddress";
                        break;
                    case 5:
                        //HTML - only connection 9.X +
                        if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(9, 0, 0, 0, 0))
                        {
                            deviceName = "HTML";
                            usingField = "smtpaddress";
                        }
                        else
                        {
                            AddItemToOutputLine("(error)");
                            AddItemToOutputLine("(error)");
                            if (sqlTable != null)
                            {
                                sqlTable.Dispose();
                            }
                            return;
                        }
                        break;
                    default:
                        break;
                }

                var sqlQuery =
                    "SELECT Active, type, SMTPAddress, PhoneNumber, DisplayName, DeviceName FROM vw_NotificationDevice WHERE SubscriberObjectID=? AND DeviceName=?";
                var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery,
                    out sqlTable,
                    true, _dtSubscriber.Rows[0]["ObjectID"], deviceName);
                if (!fetchResult.Successful || sqlTable.Rows.Count == 0)
                {
                    Logger.Log(
                        "(error) fetching base notification device for user with query=" + sqlQuery + "\nError=" +
                        fetchResult.ErrorDetails, true, true);
                    AddItemToOutputLine("(error)");
                    AddItemToOutputLine("(error)");
                    continue;
                }


                AddItemToOutputLine(sqlTable.Rows[0]["Active"].ToString());
                AddItemToOutputLine(sqlTable.Rows[0][usingField].ToString());
            }
            if (sqlTable != null)
            {
                sqlTable.Dispose();
            }
        }

        private void GetValue_Busy_Action()
        {
            DataTable sqlTable;
            int tmpInt = 0;

            //Since have to assume always 3 transfer rules - have to assume if less than 3 items fetched must be error
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT TransferHoldingMode, TransferOptionType FROM vw_TransferOption WHERE CallHandlerObjectID=? ORDER BY TransferOptionType ASC",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching base busy action details for user with query=SELECT TransferHoldingMode, TransferOptionType FROM vw_TransferOption WHERE CallHandlerObjectID=? ORDER BY TransferOptionType ASC" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                return;
            }
            foreach (var sqlRow in sqlTable.Rows.Cast<DataRow>())
            {
                tmpInt++;
                if (tmpInt > 3)
                {
                    //Check for more than 3 items fetched
                    Logger.Log("(error) more than 3 transfer rules found for this user.", true, true);
                    break;
                }
                AddItemToOutputLine(sqlRow["TransferHoldingMode"].ToString());
            }


            if (tmpInt < 3)
            {
                //Check for less than 3 items fetched
                //make sure that outputs an error for all missing.
                Logger.Log("(error) fewer than 3 transfer rules found for this user", true, true);
                for (var i = tmpInt; i < 3; i++)
                {
                    AddItemToOutputLine("(error)");
                }
            }
        }


        //GetValue_Caller_Input_Key_Actions method
        //----------------------------------------
        //Number corresponds to caller pressing that digit
        private void GetValue_Caller_Input_Key_Actions()
        {
            DataSet sqlTable;
            int i;
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataSetBlocking(
                "SELECT Action, ObjectID, TargetConversation, TargetHandlerObjectID, TouchToneKey FROM vw_MenuEntry WHERE CallHandlerObjectID=? ORDER BY TouchToneKey ASC",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            int tmpInt;
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching caller input key details for user with query=SELECT Action, ObjectID, TargetConversation, TargetHandlerObjectID, TouchToneKey FROM vw_MenuEntry WHERE CallHandlerObjectID=? ORDER BY TouchToneKey ASC" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                for (i = 0; i < 12; i++)
                {
                    AddItemToOutputLine("(error)");
                }                
                return;
            }

            tmpInt = 0;
            foreach (var sqlRow in sqlTable.Tables[0].Rows.Cast<DataRow>())
            {
                tmpInt++;
                if (tmpInt > 12)
                {
                    Logger.Log("(error) more than 12 menu entries found for this user - processing first 12 only", true,
                        true);
                    break;
                }

                //Could be one of 2 types - action directly, or investiage the conversation as well.
                int tmpInteger;
                if (!Int32.TryParse(sqlRow["Action"].ToString(), out tmpInteger))
                {
                    Logger.Log(
                        "(error) invalid action ID encountered in ExportDataforUser processing Caller_Input_Key_Actions:" +
                        sqlRow["Action"], true, true);
                    AddItemToOutputLine("(error)");
                    continue;
                }

                var actionDescription = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetActionDescription(
                    sqlRow["TargetConversation"].ToString(), tmpInteger, sqlRow["TargetHandlerObjectID"].ToString(),
                    sqlRow["ObjectID"].ToString());
                AddItemToOutputLine(actionDescription);
            }

            if (tmpInt < 12)
            {
                Logger.Log("(error) fewer than 12 menu entries found for this user", true, true);
                for (i = tmpInt; i < 12; i++)
                {
                    AddItemToOutputLine("(error)");
                }
            }
        }


        //GetValue_Call_Manager_Id_Sync_State method
        //------------------------------------------
        private void GetValue_Call_Manager_Id_Sync_State()
        {
            var ccmId = _dtSubscriber.Rows[0]["ccmid"].ToString();
            var subscriberObjectId = _dtSubscriber.Rows[0]["objectid"].ToString();

            if (ccmId.Length < 5)
            {
                AddItemToOutputLine("0");
                return;
            }

            // Single quotes are doubled because the object ID goes into a string literal. The AXL
            // call takes no parameters.
            var axlFetch = GlobalItems.AXLConnection.FetchSingleValue(
                "SELECT fkenduser FROM EndUserAppServerMap WHERE Content='" + subscriberObjectId.Replace("'", "''") + "'", false);
            if (axlFetch.Length == 0)
            {
                AddItemToOutputLine("0");
                return;
            }

            if (axlFetch.Equals(ccmId))
            {
                //They're the same

                AddItemToOutputLine("1");
            }
            else
            {
                //They're different
                AddItemToOutputLine("2");
            }
        }

        //GetValue_Count_Of_New_Voice_Messages method
        //-------------------------------------------
        private void GetValue_Count_Of_New_Voice_Messages(
            ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject oItemObject)
        {
            TimeSpan hoursBack;
            if (oItemObject.Id == Items.Count_of_new_voice_messages_in_the_last_7_days)
            {
                hoursBack = new TimeSpan(7, 0, 0, 0);
            }
            else
            {
                hoursBack = new TimeSpan(1, 0, 0, 0);
            }

            // Both window ends come from the one _dateNow captured at export start, so every user
            // is counted against the same window. They are converted to UTC before formatting. For
            // example, a 1 day span with _dateNow at 10:00 local covers 10:00 yesterday to 10:00
            // today, expressed in UTC.
            var createTimeLater = _dateNow;
            var dateLater = createTimeLater.ToUniversalTime().ToString(InformixDateFormatString);
            createTimeLater = createTimeLater.Subtract(hoursBack);
            var dateEarlier = createTimeLater.ToUniversalTime().ToString(InformixDateFormatString);

            var connectionMessageCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(
                "SELECT COUNT(*) FROM UnityRptDB:vw_MessageActivity WHERE MailboxObjectID=? AND Action=0 AND AuditName='CuUnityMTA' and Type=2 " + "\r\n                       AND CreatedDateTime <= ? AND CreatedDateTime>= ?", _dtSubscriber.Rows[0]["MailboxID"],
                dateLater, dateEarlier);

            // When a paired server is configured, its count is added so the column covers both
            // servers.
            var pairedMessageCount = 0;
            if (GlobalItems.PairedConnectionServer != null)
            {
                pairedMessageCount = GlobalItems.PairedConnectionServer.DatabaseFunctions.GetCount(
                    "SELECT COUNT(*) FROM UnityRptDB:vw_MessageActivity WHERE MailboxObjectID=? AND Action=0 AND AuditName='CuUnityMTA' and Type=2 " + "\r\n                       AND CreatedDateTime <= ? AND CreatedDateTime>= ?", _dtSubscriber.Rows[0]["MailboxID"],
                    dateLater, dateEarlier);
            }
            AddItemToOutputLine((connectionMessageCount + pairedMessageCount).ToString());
        }

        //GetValue_Default_Playback_Volume method
        //---------------------------------------
        private void GetValue_Default_Playback_Volume()
        {
            switch (_dtSubscriber.Rows[0]["Volume"].ToString())
            {
                case "":
                case "50":
                    AddItemToOutputLine("Medium");
                    break;
                case "100":
                    AddItemToOutputLine("Louder");
                    break;
                default:
                    AddItemToOutputLine("Quieter");
                    break;
            }
        }


        //GetValue_Days_Till_Next_Pw_Change method
        //----------------------------------------
        private void GetValue_Days_Till_Next_Pw_Change()
        {
            DataTable sqlTable = null;
            try
            {
                var sqlQuery =
                    "SELECT vw_CredentialPolicy.maxdays, vw_Credential.TimeChanged, vw_Credential.TimeChanged, vw_Credential.CredMustChange, vw_Credential.DoesntExpire FROM vw_CredentialPolicy INNER JOIN vw_Credential on vw_credentialpolicy.objectid=vw_credential.credentialpolicyobjectid WHERE vw_Credential.credentialtype=4 and vw_credential.userobjectid=?";
                var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery,
                    out sqlTable, false, _dtSubscriber.Rows[0]["ObjectID"]);
                if (!fetchResult.Successful)
                {
                    Logger.Log(
                        "(error) fetching Days_till_next_PW_change for user with query=SELECT vw_CredentialPolicy.maxdays, vw_Credential.TimeChanged, vw_Credential.TimeChanged, vw_Credential.CredMustChange, vw_Credential.DoesntExpire FROM vw_CredentialPolicy INNER JOIN vw_Credential on vw_credentialpolicy.objectid=vw_credential.credentialpolicyobjectid WHERE vw_Credential.credentialtype=4 and vw_credential.userobjectid=?" + "\nError=" +
                        fetchResult.ErrorDetails, true, true);

                    AddItemToOutputLine("(error)");
                    return;
                }
                // Exactly one credential row is expected. None or several gives an error cell
                // instead of guessing.
                if (sqlTable.Rows.Count != 1)
                {
                    AddItemToOutputLine("(error) no credential policy fetched for user");
                    return;
                }
                var sqlRow = sqlTable.Rows[0];

                //If must change, output 0, if never expires, output blank
                if ((Int16)sqlRow["CredMustChange"] == 1)
                {
                    //Must change at next login
                    AddItemToOutputLine("0");
                    return;
                }

                if ((Int16)sqlRow["DoesntExpire"] == 1)
                {
                    //Will never expire
                    AddItemToOutputLine("");
                    return;
                }

                int durationInDays;
                // TryParse sets durationInDays to 0 when it fails, so an unparseable MaxDays
                // reaches the subtraction below as 0 instead of the blank path.
                if (Int32.TryParse(sqlRow["MaxDays"].ToString(), out durationInDays))
                {
                    if (durationInDays == 0)
                    {
                        //No expiration, output blank
                        //Will never expire
                        AddItemToOutputLine("");
                        return;
                    }
                }

                DateTime timeChanged;
                if (!DateTime.TryParse(sqlRow["TimeChanged"].ToString(), out timeChanged))
                {
                    AddItemToOutputLine("(error) converting date field");
                    return;
                }
                var passwordAge = _dateNow.Subtract(timeChanged);
                // TimeSpan.Days truncates, so a partial day since the change is not subtracted.
                durationInDays -= passwordAge.Days;
                AddItemToOutputLine(durationInDays.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log("(error) in GetValue_Days_Till_Next_PW_Change:" + ex.Message, true, true);
                AddItemToOutputLine("(error)");
            }
            finally
            {
                if (sqlTable != null)
                {
                    sqlTable.Dispose();
                }
            }
        }

        //GetValue_Failed_Phone_Login_Attempts_Last_7_Days method
        //-------------------------------------------------
        private void GetValue_Failed_Phone_Login_Attempts_Last_7_Days()
        {
            //Failed login attempts for the user in the last 7 days
            var startDate = _dateNow.AddDays(-7).ToString(InformixDateFormatString);

            //for IMS
            var queryText = "select Count(*) from UnityRptDb:vw_AuditLog WHERE Alias = 'IMS' AND component = 'IMS:ImsIncrementHackCount' AND database='UnityDirDb' AND event=1 AND source='csp_CredentialModify' AND Date >=?  AND text LIKE ? AND text like '%pCredentialType=4%'";
            // The audit text is matched with LIKE, so the object ID is wrapped in wildcards. The
            // credential type filter separates phone (4) from web (3) failures.
            var userPattern = "%pUserObjectId=" + _dtSubscriber.Rows[0]["ObjectID"] + "%";

            //Get the connection server value
            var connectionCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(queryText, startDate, userPattern);

            //Now check the paired server (if it is set)
            var pairedConnectionCount = 0;
            if (GlobalItems.PairedConnectionServer != null)
            {
                pairedConnectionCount = GlobalItems.PairedConnectionServer.DatabaseFunctions.GetCount(queryText, startDate, userPattern);
            }

            AddItemToOutputLine((connectionCount + pairedConnectionCount).ToString());
        }

        //GetValue_Failed_Web_Login_Attempts_Last_7_Days method
        //----------------------------------------------------
        private void GetValue_Failed_Web_Login_Attempts_Last_7_Days()
        {
            //Failed login attempts for the user in the last 7 days
            var startDate = _dateNow.AddDays(-7).ToString(InformixDateFormatString);

            //For IMAP / Connection conversation GUI checks
            var queryText = "select Count(*) from UnityRptDb:vw_AuditLog WHERE Alias = 'IMS' AND component = 'IMS:ImsIncrementHackCount' AND database='UnityDirDb' AND event=1 AND source='csp_CredentialModify' AND Date >=? AND text LIKE ? AND text like '%pCredentialType=3%'";
            var userPattern = "%pUserObjectId=" + _dtSubscriber.Rows[0]["ObjectID"] + "%";


            var pairedConnectionCount = 0;
            var connectionCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(queryText, startDate, userPattern);
            //Now check the paired server (if it is set)

            if (GlobalItems.PairedConnectionServer != null)
            {
                pairedConnectionCount = GlobalItems.PairedConnectionServer.DatabaseFunctions.GetCount(queryText, startDate, userPattern);
            }

            AddItemToOutputLine((connectionCount + pairedConnectionCount).ToString());
        }

        //GetValue_Total_Phone_Logins_Last_7_Days method
        //----------------------------------------------
        private void GetValue_Total_Phone_Logins_Last_7_Days()
        {
            //Phone logins for the user in the last 7 days
            var startDate = _dateNow.AddDays(-7).ToString(InformixDateFormatString);

            var queryText =
                "select Count(*) from UnityRptDb:vw_MessageActivityCount WHERE SubscriberObjectId=? AND LoginDateTime >=? ";

            var connectionCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(queryText,
                _dtSubscriber.Rows[0]["ObjectID"], startDate);

            //Now check the paired server (if it is set)
            var pairedConnectionCount = 0;
            if (GlobalItems.PairedConnectionServer != null)
            {
                pairedConnectionCount = GlobalItems.PairedConnectionServer.DatabaseFunctions.GetCount(queryText,
                    _dtSubscriber.Rows[0]["ObjectID"], startDate);
            }
            AddItemToOutputLine((connectionCount + pairedConnectionCount).ToString());
        }

        //GetValue_Messages_Marked_Read_Last_X_Days method
        //-----------------------------------------------
        private void GetValue_Messages_Marked_Read_Last_X_Days(Int32 pDays)
        {
            var startDate = _dateNow.AddDays(-pDays).ToString(InformixDateFormatString);

            DateTime userCreationDateTime;

            if (!DateTime.TryParse(_dtSubscriber.Rows[0]["creationtime"].ToString(), out userCreationDateTime))
            {
                Logger.Log(
                    "(error) failed to parse creation date for user:" + _dtSubscriber.Rows[0]["creationtime"], true,
                    true);
                AddItemToOutputLine("-1");
                return;
            }
            // A user younger than the window cannot show a full window of inactivity, so "-1"
            // separates that case from a real "0".
            if (userCreationDateTime > _dateNow.AddDays(-pDays))
            {
                //user was created in the last 'days' span (60,90,180)
                AddItemToOutputLine("-1");
                return;
            }

            if (GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(
                "select Count(*) from UnityRptDb:vw_subscribermessage WHERE EventType IN (1,2,12,5,6,9,11,14,15,16) " + "\r\n                                  AND CreatedDateTime >=? AND SubscriberObjectId=?", startDate,
                _dtSubscriber.Rows[0]["ObjectId"]) > 0)
            {
                //has elements inside window
                AddItemToOutputLine("1");
                return;
            }

            //no elements in window, but user is older than window, return 0
            AddItemToOutputLine("0");
        }

        //GetValue_Greetings_Source method
        //--------------------------------
        private void GetValue_Greetings_Source()
        {
            int i;
            DataTable sqlTable;
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT PlayWhat from vw_Greeting WHERE callhandlerObjectID=? AND GreetingType <> 'Error' ORDER By GreetingType ASC",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching GetValue_Greetings_Source for user with query=SELECT PlayWhat from vw_Greeting WHERE callhandlerObjectID=? AND GreetingType <> 'Error' ORDER By GreetingType ASC" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                for (i = 0; i < 6; i++)
                {
                    AddItemToOutputLine("(error)");
                }
                return;
            }

            //Now loop through the results and observe all 6 greeting types.  Terminate initial loop if more than 6 greetings returned
            int cntGreetings = 0;
            foreach (DataRow tmpRow in sqlTable.Rows)
            {
                cntGreetings++;
                if (cntGreetings > 6)
                {
                    Logger.Log(
                        "(error) more than 6 greeting types returned for GetValue_Greetings_Source fetch for this user on ExportDataForUser",
                        true, true);
                    break;
                }
                AddItemToOutputLine(tmpRow[0].ToString());
            }

            for (i = cntGreetings; i < 6; i++)
            {
                AddItemToOutputLine("(error)");
            } //pad with enough rows to get to 6 greetings returned
        }

        //GetValue_After_Greeting_Action method
        //------------------------------------
        private void GetValue_After_Greeting_Action()
        {
            int i;
            DataTable sqlTable;
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT greetingtype, Aftergreeting_action, aftergreeting_targetconversation, aftergreeting_targethandlerobjectid FROM vw_Greeting WHERE callhandlerObjectID=? ORDER By GreetingType ASC",
                out sqlTable, true, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching GetValue_Greetings_After_Action for handler with query=SELECT greetingtype, Aftergreeting_action, aftergreeting_targetconversation, aftergreeting_targethandlerobjectid FROM vw_Greeting WHERE callhandlerObjectID=? ORDER By GreetingType ASC" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                for (i = 0; i < 7; i++)
                {
                    AddItemToOutputLine("(error)");
                } //pad with enough rows to cover the 7 greeting types
                if (sqlTable != null)
                {
                    sqlTable.Dispose();
                }
                return;
            }

            //Now loop through the results and observe all 7 greeting types.  Terminate initial loop if more than 7 greetings returned
            int cntGreetings = 0;
            foreach (DataRow tmpRow in sqlTable.Rows)
            {
                cntGreetings++;
                if (cntGreetings > 7)
                {
                    Logger.Log(
                        "(error) more than 7 greeting types returned for GetValue_Greetings_After_Action fetch for this handler on ExportDataForCallHandler",
                        true, true);
                    break;
                }
                var actionDescription = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetActionDescription(
                    tmpRow["AfterGreeting_targetConversation"].ToString(), tmpRow["AfterGreeting_Action"].ToString().ToInt(),
                    tmpRow["aftergreeting_TargetHandlerObjectId"].ToString(), "");
                AddItemToOutputLine(actionDescription);
            }

            for (i = cntGreetings; i < 7; i++)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                AddItemToOutputLine("(error)");
            } //pad with enough rows to get to 7 greetings returned
        }

        //GetValue_Greetings_Enabled
        //--------------------------
        private void GetValue_Greetings_Enabled()
        {
            int i;
            DataTable sqlTable;
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT greetingtype, TimeExpires from vw_Greeting WHERE callhandlerObjectID=? \r\n                                  AND GreetingType <> 'Standard' AND GreetingType <> 'Error' ORDER By GreetingType ASC",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching Greetings_Enabled for user with query=SELECT greetingtype, TimeExpires from vw_Greeting WHERE callhandlerObjectID=? " + "\r\n                                  AND GreetingType <> 'Standard' AND GreetingType <> 'Error' ORDER By GreetingType ASC" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                for (i = 0; i < 5; i++)
                {
                    AddItemToOutputLine("(error)");
                } //pad with enough rows to cover the 5 greeting types
                return;
            }

            //Now loop through the results and observe all 5 greeting types.  Terminate initial loop if more than 5 greetings returned
            int cntGreetings = 0;
            foreach (DataRow tmpRow in sqlTable.Rows)
            {
                cntGreetings++;
                if (cntGreetings > 5)
                {
                    Logger.Log(
                        "(error) more than 5 greeting types returned for Greetings_Enabled fetch for this user on ExportDataForUser",
                        true, true);
                    break;
                }
                // A null TimeExpires means enabled with no end, so "1". A past expiry gives "0".
                // Expiry equal to or after _dateNow counts as still enabled.
                if (tmpRow["TimeExpires"] == DBNull.Value)
                {
                    AddItemToOutputLine("1"); //Field blank, never expires, output true = 1
                }
                else
                {
                    DateTime timeExpires;
                    if (!DateTime.TryParse(tmpRow["TimeExpires"].ToString(), out timeExpires))
                    {
                        // A date that will not parse writes a single error cell and continues,
                        // which keeps the column count.
                        AddItemToOutputLine("(error) parsing date");
                        continue;
                    }
                    if (timeExpires.CompareTo(_dateNow) < 0)
                    {
                        AddItemToOutputLine("0");
                    }
                    else
                    {
                        AddItemToOutputLine("1");
                    }
                }
            }

            for (i = cntGreetings; i < 5; i++)
            {
                AddItemToOutputLine("(error)");
            } //pad with enough rows to get to 5 greetings returned
        }

        //GetValue_Language method
        //------------------------
        private void GetValue_Language()
        {
            // An unparseable language falls back to 1033 with a warning, so the column is never
            // empty for that reason.
            if (
                !Int32.TryParse(
                    _dtSubscriber.Rows[0]["Language"].ToString(), out var intLanguageCode))
            {
                intLanguageCode = 1033; //default value is supposed to be US English
                Logger.Log(
                    "(warning) int parse for language failed in ExportDataforUser on Page4_Execute - defaulting to 1033 for US English",
                    true, true);
            }

            //Custom language code = 33801 (no language == 0)
            if (intLanguageCode == 33801)
            {
                AddItemToOutputLine("ENX");
            }
            else if (intLanguageCode == 0)
            {
                AddItemToOutputLine("(error)");
            }
            else
            {
                var regInfo = System.Globalization.CultureInfo.GetCultureInfo(intLanguageCode);
                AddItemToOutputLine(regInfo.ThreeLetterWindowsLanguageName);
            }
        }

        //GetValue_MessageAgingPolicy method
        //----------------------------------
        private void GetValue_MessageAgingPolicy(string pMailDatabase)
        {
            var sqlQuery =
                $@"select tbl_messageagingpolicy.displayname, {pMailDatabase}:tbl_mailbox.AgingPolicyObjectID 
                FROM tbl_messageagingpolicy, {pMailDatabase}:tbl_mailbox WHERE tbl_messageagingpolicy.objectid={pMailDatabase}:tbl_mailbox.AgingPolicyObjectId
                AND {pMailDatabase}:tbl_mailbox.Mailboxobjectid=?";
            var tmpString = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                sqlQuery, true, "", _dtSubscriber.Rows[0]["MailboxID"]);
            if (string.IsNullOrEmpty(tmpString))
            {
                Logger.Log(
                    "(error) fetching message aging policy name for user with query=" + sqlQuery,
                    true, true);

                AddItemToOutputLine("(error)");
                return;
            }
            AddItemToOutputLine(tmpString);
        }


        //GetValue_Mailbox_Deleted_Message_Count method
        //---------------------------------------------
        private void GetValue_Mailbox_Deleted_Message_Count(string pMailDatabase)
        {
            string sqlQuery = "SELECT count(*) FROM " + pMailDatabase + ":vw_message WHERE deleted='1' AND MailboxObjectID=?";
            var tmpInt = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"]);
            // GetCount reports failure as a negative number here, so zero is a valid count and
            // must not be treated as an error.
            if (tmpInt < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_deleted_message_count for user with query=" + sqlQuery,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(tmpInt.ToString());
        }

        //GetValue_Mailbox_Oldest_Unread_Message_In_Days method
        //----------------------------------------------------
        private void GetValue_Mailbox_Oldest_Unread_Message_In_Days(string pMailDatabase)
        {
            DataTable sqlTable;
            // FIRST 1 with ascending arrivalTime returns the oldest unseen message. No row means
            // nothing is unread, which gives "0".
            string sqlQuery = "SELECT FIRST 1 ArrivalTime FROM " + pMailDatabase +
                    ":vw_message WHERE seen='0' AND MailboxObjectID=? ORDER BY arrivalTime";
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlQuery, out sqlTable,
                false,
                _dtSubscriber.Rows[0]["MailboxID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching Mailbox_oldest_unread_message_in_days for user with query=" + sqlQuery + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            if ((sqlTable != null) && (sqlTable.Rows.Count == 1))
            {
                DateTime tmpTime;
                if (!DateTime.TryParse(sqlTable.Rows[0][0].ToString(), out tmpTime))
                {
                    AddItemToOutputLine("(error) parsing date");
                    return;
                }
                // TimeSpan.Days truncates. For example, a message 2 days 20 hours old gives 2.
                var oldestMessage = _dateNow.Subtract(tmpTime);
                AddItemToOutputLine(oldestMessage.Days.ToString());
            }
            else
            {
                //No oldest unread message, return 0
                AddItemToOutputLine("0");
            }
        }

        //GetValue_Mailbox_Read_Message_Count method
        //------------------------------------------
        private void GetValue_Mailbox_Read_Message_Count(string pMailDatabase)
        {
            var sqlQuery = "SELECT count(*) FROM " + pMailDatabase + ":vw_message WHERE seen='1' AND MailboxObjectID=?";
            var tmpInt = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"]);
            if (tmpInt < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_deleted_message_count for user with query=" + sqlQuery,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(tmpInt.ToString());
        }

        //GetValue_Mailbox_Read_Secure_Message_Count method
        //------------------------------------------
        private void GetValue_Mailbox_Read_Secure_Message_Count(string pMailDatabase)
        {
            string sqlQuery = "SELECT count(*) FROM " + pMailDatabase +
                              ":vw_message WHERE seen='1' AND secure='1' AND MailboxObjectID=?";
            var itemCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"]);
            if (itemCount < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_read_secure_message_count for user with query=" + sqlQuery,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(itemCount.ToString());
        }

        //GetValue_Mailbox_Unread_Message_Count method
        //--------------------------------------------
        private void GetValue_Mailbox_Unread_Message_Count(string pMailDatabase)
        {
            string sqlQuery = "SELECT count(*) FROM " + pMailDatabase + ":vw_message WHERE seen='0' AND MailboxObjectID=?";
            var tmpInt = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"]);
            if (tmpInt < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_unread_message_count for user with query=" + sqlQuery, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(tmpInt.ToString());
        }

        //GetValue_Mailbox_Unread_Message_Counts method
        //--------------------------------------------
        private void GetValue_Mailbox_Unread_Message_Counts(string pMailDatabase,
            ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject pItemObject)
        {
            TimeSpan hoursBack;
            switch (pItemObject.Id)
            {
                case Items.Mailbox_unread_messages_older_than_30_days: //30 days old
                    hoursBack = new TimeSpan(30, 0, 0, 0);
                    break;
                case Items.Mailbox_unread_messages_older_than_60_days:
                    hoursBack = new TimeSpan(60, 0, 0, 0);
                    break;
                case Items.Mailbox_unread_messages_older_than_7_days:
                    hoursBack = new TimeSpan(7, 0, 0, 0); //7 days old
                    break;
                case Items.Mailbox_Unread_messages_older_than_1_day:
                    hoursBack = new TimeSpan(1, 0, 0, 0);
                    break;
                default:
                    Logger.Log("(error) fetching Mailbox_unread_messages_older_than_x_days, invalid ItemObject =" + pItemObject,
                        true, true);
                    return;
            }

            var createTimeBefore = _dateNow.Subtract(hoursBack);
            // The cutoff is _dateNow minus the span, converted to UTC. Only messages that arrived
            // strictly before it are counted.
            var dateBefore = createTimeBefore.ToUniversalTime().ToString(InformixDateFormatString);
            string sqlQuery = "SELECT count(*) FROM " + pMailDatabase +
                              ":vw_message WHERE seen='0' AND MailboxObjectID=? AND arrivalTime < ?";
            var unreadAgedCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"], dateBefore);
            if (unreadAgedCount < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_unread_messages_older_than_x_days for user with query=" + sqlQuery,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(unreadAgedCount.ToString());
        }

        //GetValue_Mailbox_Read_Message_Counts method
        //--------------------------------------------
        private void GetValue_Mailbox_Read_Message_Counts(string pMailDatabase,
            ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject pItemObject)
        {
            TimeSpan hoursBack;
            switch (pItemObject.Id)
            {
                case Items.Mailbox_read_messages_older_than_30_days: //30 days old
                    hoursBack = new TimeSpan(30, 0, 0, 0);
                    break;
                case Items.Mailbox_read_messages_older_than_60_days:
                    hoursBack = new TimeSpan(60, 0, 0, 0);
                    break;
                case Items.Mailbox_read_messages_older_than_7_days:
                    hoursBack = new TimeSpan(7, 0, 0, 0); //7 days old
                    break;
                default:
                    Logger.Log(
                        "(error) fetching Mailbox_read_messages_older_than_x_days, invalid ItemObject =" +
                        pItemObject, true, true);
                    return;
            }

            var createTimeBefore = _dateNow.Subtract(hoursBack);
            var dateBefore = createTimeBefore.ToUniversalTime().ToString(InformixDateFormatString);
            string sqlQuery = "SELECT count(*) FROM " + pMailDatabase +
                              ":vw_message WHERE seen='1' AND MailboxObjectID=? AND arrivalTime < ?";
            var readAgedCount = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"], dateBefore);
            if (readAgedCount < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_read_messages_older_than_x_days for user with query=" + sqlQuery,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(readAgedCount.ToString());
        }

        //GetValue_Mailbox_Unread_Secure_Message_Count method
        //--------------------------------------------------
        private void GetValue_Mailbox_Unread_Secure_Message_Count(string pMailDatabaseName)
        {
            string sqlQuery = "SELECT count(*) FROM " + pMailDatabaseName +
                              ":vw_message WHERE seen='0' and secure='1' AND MailboxObjectID=?";
            var tmpInt = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetCount(sqlQuery,
                _dtSubscriber.Rows[0]["MailboxID"]);
            if (tmpInt < 0)
            {
                Logger.Log(
                    "(error) fetching Mailbox_unread_secure_message_count for user with query=" + sqlQuery,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            AddItemToOutputLine(tmpInt.ToString());
        }

        //GetValue_Receive_Secure_Message_Setting method
        //---------------------------------------------
        private void GetValue_Receive_Secure_Message_Setting()
        {
            int tmpInt;
            if (!Int32.TryParse(_dtCallHandler.Rows[0]["SendSecureMsg"].ToString(), out tmpInt))
            {
                AddItemToOutputLine("(error)");
                return;
            }

            // The non-short-circuit | works here because both sides are plain comparisons.
            if ((tmpInt == 0) | (tmpInt == 1))
            {
                AddItemToOutputLine(tmpInt.ToString());
            }
            else
            {
                AddItemToOutputLine("(error)");
            }
        }

        //GetValue_Public_Distribution_List_Membership method
        //-----------------------------------------------
        private void GetValue_Public_Distribution_List_Membership()
        {
            DataTable sqlTable;
            var outputDataLine = "";
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT vw_distributionlist.Alias FROM vw_DistributionList INNER JOIN vw_DistributionListMember ON vw_DistributionListMember.DistributionListObjectID=vw_DistributionList.ObjectID WHERE vw_DistributionListMember.MemberUserObjectID=?",
                out sqlTable, false, _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching Public_Distribution_List_Membership for user with query=SELECT vw_distributionlist.Alias FROM vw_DistributionList INNER JOIN vw_DistributionListMember ON vw_DistributionListMember.DistributionListObjectID=vw_DistributionList.ObjectID WHERE vw_DistributionListMember.MemberUserObjectID=?" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            //Now loop through and add the aliases - seperated by semicolon
            foreach (var sqlRow in sqlTable.Rows.Cast<DataRow>())
            {
                if (outputDataLine.Length > 0)
                {
                    outputDataLine += ";" + sqlRow[0];
                }
                else
                {
                    outputDataLine = sqlRow[0].ToString();
                }
            }

            AddItemToOutputLine(outputDataLine);
        }

        //GetValue_Rings_To_Wait method
        //----------------------------
        private void GetValue_Rings_To_Wait()
        {
            DataTable sqlTable;
            int tmpInt = 0;
            //Multiple results - submit to OutputLine individually

            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT TransferRings from vw_TransferOption where CallHandlerObjectID=? ORDER BY TransferOptionType",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching transfer rules for Rings_To_Wait:" + fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                return;
            }
            foreach (var rulesResultRow in sqlTable.Rows.Cast<DataRow>())
            {
                tmpInt++;
                AddItemToOutputLine(rulesResultRow[0].ToString());
            }
            for (var i = tmpInt; i < 3; i++)
            {
                AddItemToOutputLine("(error");
            }
        }

        //GetValue_Role_Names_User_Is_Assigned method
        //-------------------------------------------
        private void GetValue_Role_Names_User_Is_Assigned()
        {
            DataTable sqlTable;
            var returnValue = "";

            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT vw_Role.RoleName FROM vw_Role INNER JOIN vw_Policy ON vw_Role.ObjectId=vw_Policy.RoleObjectID \r\n                                  WHERE UserObjectID=? GROUP BY vw_Role.RoleName",
                out sqlTable, false, _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching roles for Role_names_user_is_assigned:" + fetchResult.ErrorDetails,
                    true, true);
                AddItemToOutputLine("(error)");
                return;
            }

            foreach (var sqlRow in sqlTable.Rows.Cast<DataRow>())
            {
                if (returnValue.Length > 0)
                {
                    returnValue += ";" + sqlRow[0];
                }
                else
                {
                    returnValue = sqlRow[0].ToString();
                }
            }
            AddItemToOutputLine(returnValue);
        }

        //GetValue_Send_Secure_Message_Setting
        //------------------------------------
        private void GetValue_Send_Secure_Message_Setting()
        {
            var sqlQuery = "SELECT RequireSecureMessages FROM vw_COS WHERE ObjectID=?";
            var tmpValue = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                sqlQuery, false, "", _dtSubscriber.Rows[0]["COSObjectID"]);

            switch (tmpValue)
            {
                case "1":
                    //Always
                    AddItemToOutputLine("Always");
                    break;
                case "2":
                    //Never
                    AddItemToOutputLine("Never");
                    break;
                case "3":
                    //Ask
                    AddItemToOutputLine("Ask");
                    break;
                case "4":
                    //Private
                    AddItemToOutputLine("Private");
                    break;
                default:
                    Logger.Log(
                        "(error) invalid value in vw_COS for RequireSecureMessages encountered fetching data for Send_Secure_Message_Setting:" +
                        tmpValue, true, true);
                    AddItemToOutputLine("(error)");
                    break;
            }
        }

        //GetValue_Time_Of_Last_Call method
        //--------------------------------
        private void GetValue_Time_Of_Last_Call()
        {
            DateTime timeOfLastCall;

            // From version 8.0 the last call time comes from its own view. Older servers keep it
            // on the subscriber row. Both paths write "none" for an unparseable or empty time.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 0, 0, 0, 0))
            {
                DataTable fetched;

                var fetchResult =
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                        "SELECT TimeLastCall FROM vw_SubscriberTimeLastCall WHERE SubscriberObjectID=?", out fetched,
                        false, _dtSubscriber.Rows[0]["ObjectID"]);
                if (!fetchResult.Successful || fetched.Rows.Count != 1)
                {
                    Logger.Log(
                        "(error) fetching Time_of_Last_Call for user with query=SELECT TimeLastCall FROM vw_SubscriberTimeLastCall WHERE SubscriberObjectID=?" +
                        "\nError=" + fetchResult.ErrorDetails, true, true);
                    AddItemToOutputLine("(error)");
                    return;
                }

                if (!DateTime.TryParse(fetched.Rows[0][0].ToString(), out timeOfLastCall))
                {
                    AddItemToOutputLine("none");
                }
                else
                {
                    AddItemToOutputLine(timeOfLastCall.ToLocalTime().ToString(InformixDateFormatString));
                }
            }
            else
            {
                if (!DateTime.TryParse(
                    _dtSubscriber.Rows[0]["TimeLastCall"].ToString(), out timeOfLastCall))
                {
                    AddItemToOutputLine("none");
                }
                else
                {
                    AddItemToOutputLine(timeOfLastCall.ToLocalTime().ToString(InformixDateFormatString));
                }
            }
        }

        //GetValue_Time_Of_Last_Password_Change method
        //--------------------------------------------
        private void GetValue_Time_Of_Last_Password_Change()
        {
            DataTable sqlTable;
            DateTime timeChanged;

            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT TimeChanged FROM vw_Credential WHERE CredentialType=4 AND UserObjectID=?", out sqlTable, false,
                _dtSubscriber.Rows[0]["ObjectID"]);
            // Exactly one password credential row is expected. Anything else is an error cell.
            if (!fetchResult.Successful || sqlTable.Rows.Count != 1)
            {
                Logger.Log("(error) fetching TimChanged for Time_of_last_password_change:" + fetchResult.ErrorDetails, true,
                    true);
                AddItemToOutputLine("(error)");
                return;
            }

            if (DateTime.TryParse(
                sqlTable.Rows[0][0].ToString(), out timeChanged))
            {
                AddItemToOutputLine(timeChanged.ToLocalTime().ToString(InformixDateFormatString));
            }
            else
            {
                AddItemToOutputLine("(error) converting date field");
            }
        }

        //GetValue_Timezone method
        //-----------------------
        private void GetValue_Timezone()
        {
            DataTable sqlTable;
            var fetchResult =GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT DisplayName FROM vw_TimeZone WHERE timeZoneId=?", out sqlTable, false,
                _dtSubscriber.Rows[0]["TimeZone"]);
            if (!fetchResult.Successful)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(
                    "(error) fetching time zone for subscriber with query=SELECT DisplayName FROM vw_TimeZone WHERE timeZoneId=?" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                return;
            }
            // A missing time zone row writes "(empty)", which keeps it apart from a failed query.
            if (sqlTable.Rows.Count == 1)
            {
                AddItemToOutputLine(sqlTable.Rows[0][0].ToString());
            }
            else
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                AddItemToOutputLine("(empty)");
            }
        }

        //GetValue_Transfer_Number method
        //------------------------------
        private void GetValue_Transfer_Number()
        {
            DataTable sqlTable;

            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT Extension FROM vw_TransferOption WHERE CallHandlerObjectID=? ORDER BY TransferOptionType",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching transfer rules for Transfer_Number:" + fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                if (sqlTable != null)
                {
                    sqlTable.Dispose();
                }
                return;
            }

            int tmpInt = 0;
            foreach (var rulesResultRow in sqlTable.Rows.Cast<DataRow>())
            {
                tmpInt++;
                AddItemToOutputLine(rulesResultRow[0].ToString());
            }

            for (var i = tmpInt; i < 3; i++)
            {
                AddItemToOutputLine("(error");
            }
        }

        //GetValue_Transfer_Type method
        //-----------------------------
        private void GetValue_Transfer_Type()
        {
            DataTable sqlTable;

            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT TransferType FROM vw_TransferOption WHERE CallHandlerObjectID=? ORDER BY TransferOptionType",
                out sqlTable, false, _dtCallHandler.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching transfer rules for Transfer_Type:" + fetchResult.ErrorDetails, true, true);
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                AddItemToOutputLine("(error)");
                if (sqlTable != null)
                {
                    sqlTable.Dispose();
                }
                return;
            }

            int tmpInt = 0;
            foreach (var rulesResultRow in sqlTable.Rows.Cast<DataRow>())
            {
                tmpInt++;
                AddItemToOutputLine(rulesResultRow[0].ToString());
            }
            for (var i = tmpInt; i < 3; i++)
            {
                AddItemToOutputLine("(error");
            }
        }


        //GetValue_User_Lockout_Status method
        //----------------------------------
        private void GetValue_User_Lockout_Status()
        {
            var sqlQuery = "SELECT TimeLockout FROM vw_Credential WHERE CredentialType=4 AND UserObjectID=?";
            var credentialLockoutTime =
                GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(sqlQuery, true, "",
                    _dtSubscriber.Rows[0]["ObjectID"]);
            if (string.IsNullOrEmpty(credentialLockoutTime))
            {
                AddItemToOutputLine("0");
                return;
            }

            DateTime timeLockout;
            if (!DateTime.TryParse(credentialLockoutTime, out timeLockout))
            {
                Logger.Log(
                    "(warning) date parse failed for TimeLockout field in ExportDataForUser in User_Lockout_Status check - defaulting to current time.",
                    true, true);
                timeLockout = _dateNow;
            }

            AddItemToOutputLine(timeLockout.CompareTo(_dateNow) <= 0 ? "0" : "1");
        }

        //GetValue_Voice_Name_Wav_File method
        //---------------------------------
        private void GetValue_Voice_Name_Wav_File(
            ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject pItemObject)
        {
            string fileObjectName;

            //Filename on file system will be <Alias>_VOICE_NAME.WAV or <DTMFAccessId>.WAV
            if (pItemObject.Id == Items.Voice_Name_WAV_File_Alias_Voice_Name)
            {
                //Alias.wav
                fileObjectName = _dtSubscriber.Rows[0]["Alias"] + "_VOICE_NAME.WAV";
            }
            else
            {
                //dtmfaccess.wav
                fileObjectName = _dtSubscriber.Rows[0]["DTMFAccessID"] + ".WAV";
            }

            //No name recorded - leave blank result
            if (_dtSubscriber.Rows[0]["VoiceName"].ToString().Length == 0)
            {
                AddItemToOutputLine("");
                return;
            }

            //Name recorded and marked deleted - also leave blank
            if (GlobalItems.CurrentConnectionServer.DatabaseFunctions.IsStreamFileMarkedDeleted(
                _dtSubscriber.Rows[0]["VoiceName"].ToString()))
            {
                AddItemToOutputLine("");
                return;
            }

            //Valid value - but pull the wave file back
            //Copy it to the local directory
            var backupType = (!GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 0, 0, 0, 0));
            if (ConnectionWAVFiles.DownloadWavFile(GlobalItems.CurrentConnectionServer.DatabaseServerName, GlobalItems.CurrentConnectionServer.DatabaseLoginName,
                GlobalItems.CurrentConnectionServer.DatabaseLoginPassword,
               Page1_MainForm.Default.TxtCSVFolderPath.Text + fileObjectName,
               _dtSubscriber.Rows[0]["VoiceName"].ToString(), "",
                "", backupType))
            {
                AddItemToOutputLine(fileObjectName);
            }
            else
            {
                Logger.Log("(error) uploading File in ExportDataforUser on Page4_Execute", true, true);
                AddItemToOutputLine("(error downloading)");
            }
        }

        //GetValue_All_Alternate_Mwi_Strings method
        //----------------------------------------
        private void GetValue_All_Alternate_Mwi_Strings()
        {
            int cntAlternateMwisFetched;
            DataTable sqlTable;
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT MWIExtension FROM vw_NotificationMWI WHERE DisplayName<>'MWI-1' AND SubscriberObjectID=?",
                out sqlTable,
                false, _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching alternate MWIs for user with query=SELECT MWIExtension FROM vw_NotificationMWI WHERE DisplayName<>'MWI-1' AND SubscriberObjectID=?" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                for (cntAlternateMwisFetched = 0; cntAlternateMwisFetched < 9; cntAlternateMwisFetched++)
                {
                    AddItemToOutputLine("(error)");
                }
                if (sqlTable != null)
                {
                    sqlTable.Dispose();
                }
                return;
            }

            //Process results - upto 9
            cntAlternateMwisFetched = 0;
            foreach (var sqlRow in sqlTable.Rows.Cast<DataRow>())
            {
                cntAlternateMwisFetched++;
                if (cntAlternateMwisFetched > 9)
                {
                    Logger.Log(
                        "(warning) more than 9 alternate MWIs found for this user.  Outputting the first 9 only", true,
                        true);
                    break;
                }
                AddItemToOutputLine(sqlRow[0].ToString());
            }

            //Pad unfetched fields out
            for (var i = cntAlternateMwisFetched; i < 9; i++)
            {
                AddItemToOutputLine("");
            }
        }

        //GetValue_All_Alternate_Extensions method
        //-------------------------------------
        private void GetValue_All_Alternate_Extensions()
        {
            int cntAlternateExtensionsFetched;
            DataTable sqlTable;
            var fetchResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "Select vw_DTMFAccessID.DTMFAccessID,vw_partition.name from vw_DTMFAccessID INNER JOIN vw_partition ON vw_DTMFAccessID.partitionobjectid = vw_partition.objectid where vw_DTMFAccessID.IDIndex <>'0' and vw_DTMFAccessID.Parent_SubscriberObjectID=?",
                out sqlTable, false, _dtSubscriber.Rows[0]["ObjectID"]);
            if (!fetchResult.Successful)
            {
                Logger.Log(
                    "(error) fetching alternate extensions for user with query=Select vw_DTMFAccessID.DTMFAccessID,vw_partition.name from vw_DTMFAccessID INNER JOIN vw_partition ON vw_DTMFAccessID.partitionobjectid = vw_partition.objectid where vw_DTMFAccessID.IDIndex <>'0' and vw_DTMFAccessID.Parent_SubscriberObjectID=?" + "\nError=" +
                    fetchResult.ErrorDetails, true, true);
                for (cntAlternateExtensionsFetched = 0; cntAlternateExtensionsFetched < 9; cntAlternateExtensionsFetched++)
                {
                    AddItemToOutputLine("(error)");
                    AddItemToOutputLine("(error)");
                }
                if (sqlTable != null)
                {
                    sqlTable.Dispose();
                }
                return;
            }

            //Process results - upto 9
            cntAlternateExtensionsFetched = 0;
            foreach (var sqlRow in sqlTable.Rows.Cast<DataRow>())
            {
                cntAlternateExtensionsFetched++;
                if (cntAlternateExtensionsFetched > 9)
                {
                    Logger.Log(
                        "(warning) more than 9 alternate extensions found for this user.  Outputting the first 9 only", true,
                        true);
                    break;
                }
                AddItemToOutputLine(sqlRow["DTMFAccessID"].ToString());
                AddItemToOutputLine(sqlRow["Name"].ToString());
            }

            //Pad unfetched fields out
            for (var i = cntAlternateExtensionsFetched; i < 9; i++)
            {
                AddItemToOutputLine("");
                AddItemToOutputLine("");
            }
        }

        #endregion

        /// <summary>
        /// Disables the controls before anything slow runs, so a second click cannot start another
        /// export while one is running.
        /// </summary>
        public void ButtonGo_Click(object sender, EventArgs e)
        {
            //Turn on lock mode for exports (allow for much faster exports)
            GlobalItems.CurrentConnectionServer.DatabaseFunctions.SetLockMode();

            buttonGO.Enabled = false;
            buttonOptions.Enabled = false;
            buttonCancel.Visible = true;
            buttonExit.Enabled = false;
            buttonPrevious.Enabled = false;

            // Refresh paints the disabled state before the blocking work below.
            Refresh();

            //Let processor see window as disabled
            Thread.Sleep(10);

            //Route logging to textProgress - must call before refreshing any controls
            Logger.AttachRichTextEditControl(textProgress);

            // The AXL login is checked up front only when item 75 is selected. On failure the
            // buttons are restored and no export starts; a silent run, with no one to press them,
            // exits.
            if (ItemsSettingsAccessDatabaseFunctions.IsItemIdChecked(
                Page3_SelectOutputItems.Default.chkListItems, Items.Call_Manager_ID_Sync_State))
            {
                Logger.Log("Checking AXL connectivity to support the Call Manager ID Sync State", true, true);
                GlobalItems.AXLConnection = new ConnectionAXLFunctions(
                    GlobalItems.CurrentConnectionServer.DatabaseServerIpAddress,
                    GlobalItems.CurrentConnectionServer.DatabaseLoginName,
                    GlobalItems.CurrentConnectionServer.DatabaseLoginPassword, GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(9, 0, 0, 0, 0));
                if (!GlobalItems.AXLConnection.CanConnectViaAXL())
                {
                    Logger.Log(
                        "(error) You have selected to check the Call Manager ID Sync State, however User Data Dump is not able to log into the server for AXL connectivity.  Make sure the AXL service is running and the account you are attaching with has AXL rights.\nCheck the help file for details on AXL configuration.",
                        true, true, false, false, true);

                    buttonGO.Enabled = true;
                    buttonOptions.Enabled = true;
                    buttonCancel.Visible = false;
                    buttonExit.Enabled = true;
                    buttonPrevious.Enabled = true;

                    if (Logger.SuppressPopups)
                    {
                        GlobalItems.FinalExit(false);
                    }
                    return;
                }
            }

            // Settings are saved before the export, so a scheduled run replays the same
            // selections.
            SaveSettings();
            DoExport();
        }


        /// <summary>
        /// In silent mode the page stays hidden and exports as soon as it is shown, since Load
        /// alone would be too early. It goes through Go, so the AXL connection that item 75 needs
        /// is made as in an interactive run.
        /// </summary>
        public void Page4_Execute_Shown(object sender, EventArgs e)
        {
            if (Logger.SuppressPopups)
            {
                Visible = false;
                ButtonGo_Click(sender, e);
            }
        }

        public void Page4_Execute_Load(object sender, EventArgs e)
        {
            if (Logger.SuppressPopups)
            {
                Visible = false;
            }
            LoadSettings();
            ReloadData();
            labelTitle.Text = "Export Selected User Data";
        }

        /// <summary>
        /// Cancelling drains the queue. The worker finishes the user it is on and then completes
        /// normally, so a partial CSV is still written.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            var usersSkipped = 0;
            if (
                MessageBox.Show("Are you sure you want to cancel?", "Confirm Cancel", MessageBoxButtons.YesNo) !=
                DialogResult.Yes) return;

            buttonCancel.Enabled = false;
            buttonCancel.Text = "Canceling...";
            buttonCancel.Refresh();
            Thread.Sleep(2);

            // An empty queue means the worker has already taken the last user, so there is nothing
            // to skip.
            if (_usersToProcess.Count < 1) return;

            string tmpUserObjectIdToSkip;
            //Drain the pool and skip processing
            while (_usersToProcess.TryDequeue(out tmpUserObjectIdToSkip))
            {
                usersSkipped++;
            }
            Logger.Log("*** User opted to cancel processing.  " + usersSkipped + @" users skipped in processing output. ***", true,
                true);
        }

        public override void ButtonExit_Click(object sender, EventArgs e)
        {
            // The exit flag is false when Cancel is hidden and Go is disabled, the state after an
            // export has finished; otherwise it is true.
            if (!buttonCancel.Visible && !buttonGO.Enabled)
            {
                GlobalItems.FinalExit(false);
            }
            else
            {
                GlobalItems.FinalExit(true);
            }
        }

        private void MenuScheduledOptionsEmailNotifications_Click(object sender, EventArgs e)
        {
            FrmEmailConfiguration.Default.ShowDialog();
        }

        private void MenuScheduledOptionsScheduleExport_Click(object sender, EventArgs e)
        {
            // The scheduled task re-runs this EXE with /Silent=[server], which drives the Shown
            // handler's hidden path.
            using (var scheduleSystem = new Scheduler(GlobalItems.CurrentConnectionServer.DatabaseServerName,
                Logger.ApplicationName, "Scheduled Export"))
            {
                if (
                    scheduleSystem.ScheduleNewTask(Process.GetCurrentProcess().MainModule.FileName,
                        "/Silent=[" + GlobalItems.CurrentConnectionServer.DatabaseServerName + "]",
                        "Scheduled User Data Dump export for Connection server: " +
                        GlobalItems.CurrentConnectionServer.DatabaseServerName, true))
                {
                    MessageBox.Show("Task scheduled");
                }
                else
                {
                    MessageBox.Show("Task not scheduled");
                }
            }
        }


        private void ButtonOptions_Click(object sender, EventArgs e)
        {
            contextMenuStrip.Show(MousePosition);
        }

        /// <summary>
        /// The three priority items are kept mutually exclusive by hand, since they are not a radio
        /// group.
        /// </summary>
        private void MenuPriorityHigh_Click(object sender, EventArgs e)
        {
            menuPriorityHigh.Checked = true;
            menuPriorityMedium.Checked = false;
            menuPriorityLow.Checked = false;
        }

        private void MenuPriorityMedium_Click(object sender, EventArgs e)
        {
            menuPriorityHigh.Checked = false;
            menuPriorityMedium.Checked = true;
            menuPriorityLow.Checked = false;
        }

        private void MenuPriorityLow_Click(object sender, EventArgs e)
        {
            menuPriorityHigh.Checked = false;
            menuPriorityMedium.Checked = false;
            menuPriorityLow.Checked = true;
        }

        /// <summary>
        /// Both separator handlers swap the two checks, and neither item checks on click, so
        /// exactly one stays checked. AddItemToOutputLine reads only the comma item.
        /// </summary>
        private void MenuCsvOptionsSeperateItemsWithCommas_Click(object sender, EventArgs e)
        {
            menuCSVOptionsSeperateItemsWithTabs.Checked = menuCSVOptionsSeperateItemsWithCommas.Checked;
            menuCSVOptionsSeperateItemsWithCommas.Checked = !menuCSVOptionsSeperateItemsWithCommas.Checked;
        }

        private void MenuCsvOptionsSeperateItemsWithTabs_Click(object sender, EventArgs e)
        {
            menuCSVOptionsSeperateItemsWithTabs.Checked = menuCSVOptionsSeperateItemsWithCommas.Checked;
            menuCSVOptionsSeperateItemsWithCommas.Checked = !menuCSVOptionsSeperateItemsWithCommas.Checked;
        }


        private void MnuSaveSettings_Click(object sender, EventArgs e)
        {
            if (SaveSettings())
            {
                MessageBox.Show("Settings saved.");
            }
            else
            {
                MessageBox.Show("Error saving settings - check log file for details.");
            }
        }

        /// <summary>
        /// Logger.DebugMode is the source of truth and the check mark follows it. DoExport later
        /// overwrites it from the check mark.
        /// </summary>
        private void MenuDebugMode_Click(object sender, EventArgs e)
        {
            Logger.DebugMode = !Logger.DebugMode;
            menuDebugMode.Checked = Logger.DebugMode;
        }
    }
}
