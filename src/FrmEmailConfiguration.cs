/*
 * Edits one stored e-mail notification record through a modal dialog. Each time the dialog becomes
 * visible it attaches the settings database and copies the stored values into the inputs. Save
 * checks the inputs, writes them back through the same database helper and closes with OK. Cancel
 * or Escape closes without writing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// Dialog that edits the single e-mail notification record in settings.mdb, used after
    /// scheduled (silent) exports.
    /// </summary>
    public class FrmEmailConfiguration : Form
    {
        /// <summary>
        /// The first instance built, from here or from Default, becomes the shared Default
        /// instance.
        /// </summary>
        public FrmEmailConfiguration()
        {
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        /// <summary>
        /// Rows are spaced 28 pixels apart, so the seventh row sits at y=180, above the two check
        /// boxes. The port box's Anchor and Size are set after the loop, so they replace the values
        /// the loop gave it. Tab order runs 0–6 through the rows, then 7–10 through the check boxes
        /// and buttons.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            textSmtpServer = new TextBox();
            textSmtpLogin = new TextBox();
            textSmtpPassword = new TextBox();
            numericSmtpPort = new NumericUpDown();
            textSubject = new TextBox();
            textFromAddress = new TextBox();
            textToAddress = new TextBox();
            checkEnabled = new CheckBox();
            checkUseSsl = new CheckBox();
            buttonSave = new Button();
            buttonCancel = new Button();
            ((System.ComponentModel.ISupportInitialize) numericSmtpPort).BeginInit();
            SuspendLayout();

            // One label and one input per row, in the order of the notification record.
            Control[] pInputs = { textSmtpServer, textSmtpLogin, textSmtpPassword, numericSmtpPort, textSubject, textFromAddress, textToAddress };
            string[] pCaptions = { @"SMTP server", @"SMTP login", @"SMTP password", @"SMTP port", @"Subject", @"From address", @"To address(es)" };
            for (int i = 0; i < pInputs.Length; i++)
            {
                var pLabel = new Label();
                pLabel.Location = new Point(12, 15 + i * 28);
                pLabel.Size = new Size(100, 20);
                pLabel.Text = pCaptions[i];
                Controls.Add(pLabel);

                pInputs[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                pInputs[i].Location = new Point(118, 12 + i * 28);
                pInputs[i].Size = new Size(294, 20);
                pInputs[i].TabIndex = i;
                Controls.Add(pInputs[i]);
            }
            textSmtpServer.Name = "textSmtpServer";
            textSmtpLogin.Name = "textSmtpLogin";
            textSmtpPassword.Name = "textSmtpPassword";
            textSmtpPassword.PasswordChar = '*';
            numericSmtpPort.Name = "numericSmtpPort";
            numericSmtpPort.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            numericSmtpPort.Size = new Size(80, 20);
            numericSmtpPort.Minimum = 1;
            numericSmtpPort.Maximum = 65535;
            numericSmtpPort.Value = 25;
            textSubject.Name = "textSubject";
            textFromAddress.Name = "textFromAddress";
            textToAddress.Name = "textToAddress";

            checkEnabled.Location = new Point(118, 210);
            checkEnabled.Name = "checkEnabled";
            checkEnabled.Size = new Size(294, 22);
            checkEnabled.TabIndex = 7;
            checkEnabled.Text = @"Send a notification after scheduled exports";

            checkUseSsl.Location = new Point(118, 234);
            checkUseSsl.Name = "checkUseSsl";
            checkUseSsl.Size = new Size(294, 22);
            checkUseSsl.TabIndex = 8;
            checkUseSsl.Text = @"Use SSL";

            buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonSave.Location = new Point(220, 268);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(93, 30);
            buttonSave.TabIndex = 9;
            buttonSave.Text = @"&Save";
            buttonSave.UseVisualStyleBackColor = true;
            buttonSave.Click += ButtonSave_Click;

            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(319, 268);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(93, 30);
            buttonCancel.TabIndex = 10;
            buttonCancel.Text = @"&Cancel";
            buttonCancel.UseVisualStyleBackColor = true;

            AcceptButton = buttonSave;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(424, 310);
            Controls.Add(checkEnabled);
            Controls.Add(checkUseSsl);
            Controls.Add(buttonSave);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmEmailConfiguration";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = @"E-mail Notification";
            VisibleChanged += FrmEmailConfiguration_VisibleChanged;
            ((System.ComponentModel.ISupportInitialize) numericSmtpPort).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        internal TextBox textSmtpServer;
        internal TextBox textSmtpLogin;
        /// <summary>
        /// Masked with '*', and saved exactly as typed, without trimming.
        /// </summary>
        internal TextBox textSmtpPassword;
        /// <summary>
        /// Limited to 1–65535, and shows 25 until the first load replaces it.
        /// </summary>
        internal NumericUpDown numericSmtpPort;
        internal TextBox textSubject;
        internal TextBox textFromAddress;
        internal TextBox textToAddress;
        internal CheckBox checkEnabled;
        internal CheckBox checkUseSsl;
        internal Button buttonSave;
        internal Button buttonCancel;

        private static FrmEmailConfiguration _defaultInstance;

        /// <summary>
        /// Shared per-process instance. Closing a modal dialog raises FormClosed but keeps the
        /// form, so only a disposed instance is replaced.
        /// </summary>
        public static FrmEmailConfiguration Default
        {
            get
            {
                // A constructor call on this line also stores the form in the constructor, but it
                // stores the same object.
                if (_defaultInstance == null || _defaultInstance.IsDisposed)
                {
                    _defaultInstance = new FrmEmailConfiguration();
                }

                return _defaultInstance;
            }
        }

        /// <summary>
        /// Reads the stored record each time the dialog opens, so a cancelled edit is not kept.
        /// </summary>
        private void FrmEmailConfiguration_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires on hiding, and that case must not reload.
            if (!Visible)
            {
                return;
            }

            string pSmtpServer, pSmtpLogin, pSmtpPassword, pSubject, pFromAddress, pToAddress;
            int pSmtpPort;
            bool pEnabled, pUseSsl;

            // The connection is attached again before each read.
            ExtendedSettingsAccessDatabaseFunctions.AttachToDatabase(SettingsAccessDatabaseFunctions.OleDbConnection);
            ExtendedSettingsAccessDatabaseFunctions.GetEmailNotificationSettings(out pSmtpServer, out pSmtpLogin, out pSmtpPassword,
                out pSmtpPort, out pSubject, out pFromAddress, out pToAddress, out pEnabled, out pUseSsl);

            textSmtpServer.Text = pSmtpServer;
            textSmtpLogin.Text = pSmtpLogin;
            textSmtpPassword.Text = pSmtpPassword;
            // Clamps the stored port into the control's range before assigning it, because Value
            // rejects anything outside Minimum–Maximum. A stored 0 shows as 1, and 70000 shows as
            // 65535.
            numericSmtpPort.Value = Math.Max(numericSmtpPort.Minimum, Math.Min(numericSmtpPort.Maximum, pSmtpPort));
            textSubject.Text = pSubject;
            textFromAddress.Text = pFromAddress;
            textToAddress.Text = pToAddress;
            checkEnabled.Checked = pEnabled;
            checkUseSsl.Checked = pUseSsl;
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Only enabled notifications need a server and a To address. If either is empty or
            // only spaces, a message is shown, nothing is written and the dialog stays open. A
            // disabled record is saved even with empty fields.
            if (checkEnabled.Checked && (textSmtpServer.Text.Trim().Length == 0 || textToAddress.Text.Trim().Length == 0))
            {
                MessageBox.Show(@"Enter the SMTP server and at least one To address, or turn notification off.");
                return;
            }

            ExtendedSettingsAccessDatabaseFunctions.AttachToDatabase(SettingsAccessDatabaseFunctions.OleDbConnection);
            // Server, login, From and To are trimmed, but the password and subject are kept as
            // typed.
            ExtendedSettingsAccessDatabaseFunctions.SaveEmailNotificationSettings(textSmtpServer.Text.Trim(), textSmtpLogin.Text.Trim(),
                textSmtpPassword.Text, (int) numericSmtpPort.Value, textSubject.Text, textFromAddress.Text.Trim(),
                textToAddress.Text.Trim(), checkEnabled.Checked, checkUseSsl.Checked);
            // Setting DialogResult on a modal form closes it, and ShowDialog then returns OK.
            DialogResult = DialogResult.OK;
        }
    }
}
