/*
 * Searches distribution lists by part of their display name and returns the one the user picks.
 * Showing the dialog resets CancelHit. Search binds the matching rows to the list. OK, or a
 * double-click on a row, copies that row's ObjectID and display name into the public properties,
 * clears CancelHit and closes the dialog.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// Dialog that finds distribution lists on the server whose display name contains the text
    /// typed. OK hands back the picked list's ObjectID and display name; anything else leaves
    /// CancelHit true.
    /// </summary>
    public class FrmSearchForDL : Form
    {
        /// <summary>
        /// The first instance built, from here or from Default, becomes the shared Default
        /// instance.
        /// </summary>
        public FrmSearchForDL()
        {
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        /// <summary>
        /// Enter runs Search, because Search is the AcceptButton. A double-click on the list takes
        /// the same path as OK.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            labelName = new Label();
            textName = new TextBox();
            buttonSearch = new Button();
            listResults = new ListBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();

            labelName.Location = new Point(12, 15);
            labelName.Name = "labelName";
            labelName.Size = new Size(120, 18);
            labelName.Text = @"Name contains:";

            textName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textName.Location = new Point(134, 12);
            textName.Name = "textName";
            textName.Size = new Size(186, 20);
            textName.TabIndex = 0;

            buttonSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonSearch.Location = new Point(326, 7);
            buttonSearch.Name = "buttonSearch";
            buttonSearch.Size = new Size(86, 30);
            buttonSearch.TabIndex = 1;
            buttonSearch.Text = @"&Search";
            buttonSearch.UseVisualStyleBackColor = true;
            buttonSearch.Click += ButtonSearch_Click;

            listResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listResults.IntegralHeight = false;
            listResults.Location = new Point(12, 45);
            listResults.Name = "listResults";
            listResults.Size = new Size(400, 220);
            listResults.TabIndex = 2;
            listResults.DoubleClick += ButtonOK_Click;

            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Location = new Point(220, 274);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(93, 30);
            buttonOK.TabIndex = 3;
            buttonOK.Text = @"&OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;

            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(319, 274);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(93, 30);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = @"&Cancel";
            buttonCancel.UseVisualStyleBackColor = true;

            AcceptButton = buttonSearch;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(424, 316);
            Controls.Add(labelName);
            Controls.Add(textName);
            Controls.Add(buttonSearch);
            Controls.Add(listResults);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmSearchForDL";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = @"Find Public Distribution List";
            VisibleChanged += FrmSearchForDL_VisibleChanged;
            ResumeLayout(false);
            PerformLayout();
        }

        internal Label labelName;
        internal TextBox textName;
        internal Button buttonSearch;
        internal ListBox listResults;
        internal Button buttonOK;
        internal Button buttonCancel;

        /// <summary>
        /// Keeps its value from an earlier pick, because only CancelHit is reset on showing. Read
        /// it only when CancelHit is false.
        /// </summary>
        public string DistributionListObjectId { get; private set; } = "";
        public string DistributionListDisplayName { get; private set; } = "";
        /// <summary>
        /// True unless the last showing ended with OK on a picked list.
        /// </summary>
        public bool CancelHit { get; private set; } = true;

        private static FrmSearchForDL _defaultInstance;

        /// <summary>
        /// Shared per-process instance. Closing a modal dialog raises FormClosed but keeps the
        /// form, and the caller reads the result after ShowDialog returns, so only a disposed
        /// instance is replaced.
        /// </summary>
        public static FrmSearchForDL Default
        {
            get
            {
                if (_defaultInstance == null || _defaultInstance.IsDisposed)
                {
                    _defaultInstance = new FrmSearchForDL();
                }

                return _defaultInstance;
            }
        }

        private void FrmSearchForDL_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                CancelHit = true;
                textName.Focus();
            }
        }

        private void ButtonSearch_Click(object sender, EventArgs e)
        {
            DataTable pTable;
            Cursor = Cursors.WaitCursor;
            // The typed text is trimmed, lowercased and wrapped in wildcards, and the name is
            // lowercased in the query too, so matching ignores case. Typing " Sales" sends
            // "%sales%". An empty box sends "%%", which matches every list.
            var pResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT DisplayName, Alias, ObjectID FROM vw_DistributionList WHERE fn_tolower(DisplayName) LIKE ? ORDER BY DisplayName",
                out pTable, false, "%" + textName.Text.Trim().ToLower() + "%");
            Cursor = Cursors.Default;

            // On failure the error is logged and the earlier results stay in the list.
            if (!pResult.Successful)
            {
                Logger.Log(@"(error) searching for distribution lists in FrmSearchForDL: " + pResult.ErrorDetails, true, true, false, false, true);
                return;
            }

            // Unbinds the old table first, so the member names are in place before the new table
            // is bound.
            listResults.DataSource = null;
            listResults.DisplayMember = "DisplayName";
            listResults.ValueMember = "ObjectID";
            listResults.DataSource = pTable;
            // With no rows the list is left empty and a message says so.
            if (pTable.Rows.Count == 0)
            {
                MessageBox.Show(@"No distribution lists found with that text in their name.");
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // Rows bound from a DataTable come back as DataRowView. The result is null when no
            // search has run or no row is selected.
            var pRow = listResults.SelectedItem as DataRowView;
            if (pRow == null)
            {
                MessageBox.Show(@"Search for and select a distribution list first.");
                return;
            }

            DistributionListObjectId = pRow["ObjectID"].ToString();
            DistributionListDisplayName = pRow["DisplayName"].ToString();
            CancelHit = false;
            DialogResult = DialogResult.OK;
        }
    }
}
