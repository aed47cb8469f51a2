/*
 * Is the first wizard page. It picks the output folder and the CSV encoding. Load reads both from
 * My.Settings, falling back to the application folder, and points Next at Page2_SelectUsers. Every
 * path entered, whether typed, browsed or loaded, goes through SetFolderPath, so it ends with a
 * separator. Next is allowed only for an existing folder. In a popup-free run, Shown moves
 * straight on to page 2.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// First wizard page: the folder the CSV file goes to and its text encoding.
    /// </summary>
    public class Page1_MainForm : FrmWizardPageBase
    {
        /// <summary>
        /// The first instance built, from here or from Default, becomes the shared Default
        /// instance.
        /// </summary>
        public Page1_MainForm()
        {
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        /// <summary>
        /// The three radio buttons share the group box, so checking one clears the others. None of
        /// them is checked until Load sets FileFormat.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            labelFolder = new Label();
            TxtCSVFolderPath = new TextBox();
            buttonBrowse = new Button();
            groupFileFormat = new GroupBox();
            radioAscii = new RadioButton();
            radioUtf8 = new RadioButton();
            radioUnicode = new RadioButton();
            buttonHelp = new Button();
            FolderBrowserDialog1 = new FolderBrowserDialog();
            groupFileFormat.SuspendLayout();
            SuspendLayout();

            labelFolder.Location = new Point(12, 60);
            labelFolder.Name = "labelFolder";
            labelFolder.Size = new Size(300, 18);
            labelFolder.Text = @"Folder for the CSV output file:";

            TxtCSVFolderPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            TxtCSVFolderPath.Location = new Point(12, 82);
            TxtCSVFolderPath.Name = "TxtCSVFolderPath";
            TxtCSVFolderPath.Size = new Size(634, 20);
            TxtCSVFolderPath.TabIndex = 1;
            TxtCSVFolderPath.Leave += TxtCSVFolderPath_Leave;

            buttonBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonBrowse.Location = new Point(654, 77);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new Size(100, 30);
            buttonBrowse.TabIndex = 2;
            buttonBrowse.Text = @"&Browse...";
            buttonBrowse.UseVisualStyleBackColor = true;
            buttonBrowse.Click += ButtonBrowse_Click;

            radioAscii.Location = new Point(16, 22);
            radioAscii.Name = "radioAscii";
            radioAscii.Size = new Size(200, 22);
            radioAscii.TabIndex = 0;
            radioAscii.Text = @"ASCII";

            radioUtf8.Location = new Point(16, 48);
            radioUtf8.Name = "radioUtf8";
            radioUtf8.Size = new Size(200, 22);
            radioUtf8.TabIndex = 1;
            radioUtf8.Text = @"UTF-8";

            radioUnicode.Location = new Point(16, 74);
            radioUnicode.Name = "radioUnicode";
            radioUnicode.Size = new Size(200, 22);
            radioUnicode.TabIndex = 2;
            radioUnicode.Text = @"Unicode (UTF-16)";

            groupFileFormat.Controls.Add(radioAscii);
            groupFileFormat.Controls.Add(radioUtf8);
            groupFileFormat.Controls.Add(radioUnicode);
            groupFileFormat.Location = new Point(12, 124);
            groupFileFormat.Name = "groupFileFormat";
            groupFileFormat.Size = new Size(240, 106);
            groupFileFormat.TabIndex = 3;
            groupFileFormat.TabStop = false;
            groupFileFormat.Text = @"CSV file format";

            buttonHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonHelp.Location = new Point(12, 414);
            buttonHelp.Name = "buttonHelp";
            buttonHelp.Size = new Size(100, 30);
            buttonHelp.TabIndex = 4;
            buttonHelp.Text = @"&Help";
            buttonHelp.UseVisualStyleBackColor = true;
            buttonHelp.Click += ButtonHelp_Click;

            AutoScaleDimensions = new SizeF(6F, 13F);
            ClientSize = new Size(766, 456);
            Controls.Add(labelFolder);
            Controls.Add(TxtCSVFolderPath);
            Controls.Add(buttonBrowse);
            Controls.Add(groupFileFormat);
            Controls.Add(buttonHelp);
            Name = "Page1_MainForm";
            Load += Page1_MainForm_Load;
            Shown += Page1_MainForm_Shown;
            groupFileFormat.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        internal Label labelFolder;
        /// <summary>
        /// Always ends with a directory separator, because Page4 appends file names to it.
        /// </summary>
        internal TextBox TxtCSVFolderPath;
        internal Button buttonBrowse;
        internal GroupBox groupFileFormat;
        internal RadioButton radioAscii;
        internal RadioButton radioUtf8;
        internal RadioButton radioUnicode;
        internal Button buttonHelp;
        internal FolderBrowserDialog FolderBrowserDialog1;

        private static Page1_MainForm _defaultInstance;

        /// <summary>
        /// Shared per-process instance, created on first access and cleared when it closes.
        /// </summary>
        public static Page1_MainForm Default
        {
            get
            {
                // Unlike the dialogs, this instance is dropped when it closes, so the next access
                // builds a new page.
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page1_MainForm();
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
        /// CSV text encoding: 0 ASCII, 1 UTF-8, 2 Unicode (UTF-16).
        /// </summary>
        public int FileFormat
        {
            get
            {
                // If no button is checked, the result falls through to 2.
                return radioAscii.Checked ? 0 : radioUtf8.Checked ? 1 : 2;
            }
            set
            {
                radioAscii.Checked = value == 0;
                radioUtf8.Checked = value == 1;
                // Any value other than 0 or 1 selects Unicode, so 5 behaves like 2.
                radioUnicode.Checked = value != 0 && value != 1;
            }
        }

        public void Page1_MainForm_Load(object sender, EventArgs e)
        {
            if (Logger.SuppressPopups)
            {
                Visible = false;
            }
            FormPrev = null;
            // Page 1 has no previous page, so Previous is disabled.
            FormNext = Page2_SelectUsers.Default;
            buttonPrevious.Enabled = false;
            buttonNext.Enabled = true;
            labelTitle.Text = @"Output Folder and File Format";

            string pFolder = My.Settings.Default.CSVFolder;
            if (string.IsNullOrEmpty(pFolder))
            {
                pFolder = AppDomain.CurrentDomain.BaseDirectory;
            }
            // For example, "/data/out" becomes "/data/out/".
            SetFolderPath(pFolder);
            FileFormat = My.Settings.Default.FileFormat;
        }

        /// <summary>
        /// In popup-free runs the page moves straight on to page 2 with the saved settings.
        /// </summary>
        public void Page1_MainForm_Shown(object sender, EventArgs e)
        {
            // The folder is not checked by OKToProceed here, because Next is never clicked.
            if (Logger.SuppressPopups)
            {
                Visible = false;
                FormNext.Show();
                Hide();
            }
        }

        public override bool OKToProceed()
        {
            // Normalizes the path first, so the check and the page that follows see the same text.
            SetFolderPath(TxtCSVFolderPath.Text);
            if (TxtCSVFolderPath.Text.Trim().Length == 0 || !Directory.Exists(TxtCSVFolderPath.Text))
            {
                MessageBox.Show(@"The output folder does not exist: " + TxtCSVFolderPath.Text);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the path with a trailing separator added when it has none.
        /// </summary>
        private void SetFolderPath(string pFolder)
        {
            // An empty or all-space path stays empty and gets no separator, so OKToProceed rejects
            // it.
            pFolder = pFolder.Trim();
            if (pFolder.Length > 0 && !pFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                pFolder += Path.DirectorySeparatorChar;
            }
            TxtCSVFolderPath.Text = pFolder;
        }

        private void TxtCSVFolderPath_Leave(object sender, EventArgs e)
        {
            SetFolderPath(TxtCSVFolderPath.Text);
        }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog1.SelectedPath = TxtCSVFolderPath.Text;
            // A cancelled browse, or one that returns an empty path, leaves the current text
            // unchanged.
            if (FolderBrowserDialog1.ShowDialog() == DialogResult.OK && FolderBrowserDialog1.SelectedPath.Length > 0)
            {
                SetFolderPath(FolderBrowserDialog1.SelectedPath);
            }
        }

        private void ButtonHelp_Click(object sender, EventArgs e)
        {
            GlobalItems.OpenHelpFile();
        }
    }
}
