/*
 * Builds the list of users to export on one wizard page. The user picks a selection type, fills in
 * the input that type needs, and adds matching users to a grid with a tick column, either from the
 * server's database or from a CSV file of aliases and extensions. A database selection replaces
 * the grid's table with the query result. A CSV import looks up each line on its own and appends
 * the matches to the same table. Both paths end in UpdateGridDisplay, and OKToProceed lets the
 * wizard move on only when at least one row is ticked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using Calranex.Utility;
using Calranex.Utility.Connection;
using Calranex.Utility.Connection.Database;

namespace Calranex.Unity.Connection.UserDataDump
{
    public partial class Page2_SelectUsers : FrmWizardPageBase
    {
        /// <summary>
        /// ObjectIds of users appended by AddUserToGrid, kept so the same user is not added twice;
        /// only AddUsersFromCsv clears it, and database selections do not add to it.
        /// </summary>
        private readonly List<string> _objectIdList = new List<string>();
        /// <summary>
        /// The table bound to the grid. A database selection replaces it through the out parameter
        /// of FillDataTableBlocking, CSV imports clear its rows and append to it, and
        /// SetCheckBoxForAllUsers writes its "selected" column.
        /// </summary>
        private DataTable _dataTableCsv = new DataTable();

        /// <summary>
        /// Records the first instance built as the shared Default instance when none exists yet.
        /// </summary>
        public Page2_SelectUsers()
        {
            // Must run before any control is touched, since it creates the controls and wires the
            // Load, Shown, combo, button and grid handlers.
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        /// <summary>
        /// Releases the components container only when called from Dispose rather than from a
        /// finalizer, then lets the base form clean up.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Several inputs share the spot to the right of the selection combo: the object list, the
        /// free-text box and its picker button, and the low and high extension boxes. When
        /// ReloadData selects the first type, UpdateInputOptions hides all of them and shows only
        /// what that type needs. ReloadData also replaces the combo items set here. The grid is
        /// read-only with programmatic edit mode, so ticks change only through the click handlers
        /// and SetCheckBoxForAllUsers.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof (Page2_SelectUsers));
            buttonSelect = new Button();
            textGeneric = new TextBox();
            buttonAddUsersToGrid = new Button();
            comboSubscriberSelectionType = new ComboBox();
            textObjectID = new TextBox();
            checkSelectAll = new CheckBox();
            OpenFileDialog1 = new OpenFileDialog();
            textExtLow = new TextBox();
            textExtHigh = new TextBox();
            labelExtRangeTo = new Label();
            lblUsersInGrid = new Label();
            comboObjectList = new ComboBox();
            dataGridViewUsers = new DataGridView();
            ((ISupportInitialize) dataGridViewUsers).BeginInit();
            SuspendLayout();

            buttonSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonSelect.Image = My.Resources.Resources.binoculares_24;
            buttonSelect.ImageAlign = ContentAlignment.MiddleRight;
            buttonSelect.Location = new Point(546, 63);
            buttonSelect.Name = "buttonSelect";
            buttonSelect.Size = new Size(100, 30);
            buttonSelect.TabIndex = 37;
            buttonSelect.Text = @"&Select";
            buttonSelect.UseVisualStyleBackColor = true;
            buttonSelect.Click += ButtonSelect_Click;

            textGeneric.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textGeneric.Location = new Point(239, 67);
            textGeneric.MaxLength = 120;
            textGeneric.Name = "textGeneric";
            textGeneric.Size = new Size(301, 20);
            textGeneric.TabIndex = 36;

            buttonAddUsersToGrid.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonAddUsersToGrid.Image = My.Resources.Resources.more_24;
            buttonAddUsersToGrid.ImageAlign = ContentAlignment.MiddleRight;
            buttonAddUsersToGrid.Location = new Point(653, 63);
            buttonAddUsersToGrid.Name = "buttonAddUsersToGrid";
            buttonAddUsersToGrid.Size = new Size(100, 30);
            buttonAddUsersToGrid.TabIndex = 35;
            buttonAddUsersToGrid.Text = @"&Add";
            buttonAddUsersToGrid.UseVisualStyleBackColor = true;
            buttonAddUsersToGrid.Click += ButtonAddUsersToGrid_Click;

            comboSubscriberSelectionType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboSubscriberSelectionType.FormattingEnabled = true;
            comboSubscriberSelectionType.Items.AddRange(new object[]
                {
                    "All local users",
                    "All global users",
                    "Users in this class of service",
                    "Users in this extension range",
                    "Users in this CSV file",
                    "Users associated with this phone system",
                    "Users with this string in their display name",
                    "Users in this public distribution list",
                    "Users associated with this search partition"
                });
            comboSubscriberSelectionType.Location = new Point(12, 66);
            comboSubscriberSelectionType.Name = "comboSubscriberSelectionType";
            comboSubscriberSelectionType.Size = new Size(221, 21);
            comboSubscriberSelectionType.TabIndex = 34;
            comboSubscriberSelectionType.SelectedIndexChanged += ComboSubscriberSelectionType_SelectedIndexChanged;

            textObjectID.Location = new Point(132, 66);
            textObjectID.Name = "textObjectID";
            textObjectID.Size = new Size(101, 20);
            textObjectID.TabIndex = 38;
            textObjectID.Visible = false;

            checkSelectAll.AutoSize = true;
            checkSelectAll.Location = new Point(239, 66);
            checkSelectAll.Name = "checkSelectAll";
            checkSelectAll.Size = new Size(15, 14);
            checkSelectAll.TabIndex = 40;
            checkSelectAll.UseVisualStyleBackColor = true;
            checkSelectAll.Visible = false;
            checkSelectAll.CheckedChanged += CheckSelectAll_CheckedChanged;

            OpenFileDialog1.FileName = "OpenFileDialog1";

            textExtLow.Location = new Point(239, 66);
            textExtLow.MaxLength = 20;
            textExtLow.Name = "textExtLow";
            textExtLow.Size = new Size(121, 20);
            textExtLow.TabIndex = 41;
            textExtLow.Visible = false;

            textExtHigh.Location = new Point(388, 66);
            textExtHigh.MaxLength = 20;
            textExtHigh.Name = "textExtHigh";
            textExtHigh.Size = new Size(129, 20);
            textExtHigh.TabIndex = 42;
            textExtHigh.Visible = false;

            labelExtRangeTo.AutoSize = true;
            labelExtRangeTo.Location = new Point(366, 69);
            labelExtRangeTo.Name = "labelExtRangeTo";
            labelExtRangeTo.Size = new Size(16, 13);
            labelExtRangeTo.TabIndex = 43;
            labelExtRangeTo.Text = @"to";
            labelExtRangeTo.Visible = false;

            lblUsersInGrid.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblUsersInGrid.AutoSize = true;
            lblUsersInGrid.Location = new Point(14, 387);
            lblUsersInGrid.Name = "lblUsersInGrid";
            lblUsersInGrid.Size = new Size(77, 13);
            lblUsersInGrid.TabIndex = 45;
            lblUsersInGrid.Text = @"Users in grid: 0";

            comboObjectList.DropDownStyle = ComboBoxStyle.DropDownList;
            comboObjectList.FormattingEnabled = true;
            comboObjectList.Items.AddRange(new object[]
                {
                    "All global users",
                    "All local users",
                    "Users associated with this phone system",
                    "Users associated with this search partition",
                    "Users in this class of service",
                    "Users in this CSV file",
                    "Users in this extension range",
                    "Users in this public distribution list",
                    "Users with this string in their display name"
                });
            comboObjectList.Location = new Point(239, 65);
            comboObjectList.Name = "comboObjectList";
            comboObjectList.Size = new Size(286, 21);
            comboObjectList.Sorted = true;
            comboObjectList.TabIndex = 46;

            dataGridViewUsers.AllowUserToAddRows = false;
            dataGridViewUsers.AllowUserToDeleteRows = false;
            dataGridViewUsers.AllowUserToResizeColumns = false;
            dataGridViewUsers.AllowUserToResizeRows = false;
            dataGridViewUsers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridViewUsers.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridViewUsers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewUsers.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridViewUsers.Location = new Point(15, 99);
            dataGridViewUsers.MultiSelect = false;
            dataGridViewUsers.Name = "dataGridViewUsers";
            dataGridViewUsers.ReadOnly = true;
            dataGridViewUsers.RowHeadersVisible = false;
            dataGridViewUsers.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewUsers.ShowEditingIcon = false;
            dataGridViewUsers.Size = new Size(738, 285);
            dataGridViewUsers.TabIndex = 47;
            dataGridViewUsers.CellClick += DataGridViewUsers_CellClick;
            dataGridViewUsers.CellDoubleClick += DataGridViewUsers_CellDoubleClick;

            AutoScaleDimensions = new SizeF(6F, 13F);
            ClientSize = new Size(766, 456);
            Controls.Add(dataGridViewUsers);
            Controls.Add(comboObjectList);
            Controls.Add(lblUsersInGrid);
            Controls.Add(labelExtRangeTo);
            Controls.Add(textExtHigh);
            Controls.Add(textExtLow);
            Controls.Add(checkSelectAll);
            Controls.Add(textObjectID);
            Controls.Add(buttonSelect);
            Controls.Add(textGeneric);
            Controls.Add(buttonAddUsersToGrid);
            Controls.Add(comboSubscriberSelectionType);
            Icon = (Icon) resources.GetObject("$this.Icon");
            Name = "Page2_SelectUsers";
            Load += Page2_SelectUsers_Load;
            Shown += Page2_SelectUsers_Shown;
            Controls.SetChildIndex(comboSubscriberSelectionType, 0);
            Controls.SetChildIndex(buttonAddUsersToGrid, 0);
            Controls.SetChildIndex(textGeneric, 0);
            Controls.SetChildIndex(buttonSelect, 0);
            Controls.SetChildIndex(textObjectID, 0);
            Controls.SetChildIndex(checkSelectAll, 0);
            Controls.SetChildIndex(textExtLow, 0);
            Controls.SetChildIndex(textExtHigh, 0);
            Controls.SetChildIndex(labelExtRangeTo, 0);
            Controls.SetChildIndex(lblUsersInGrid, 0);
            Controls.SetChildIndex(comboObjectList, 0);
            Controls.SetChildIndex(dataGridViewUsers, 0);
            ((ISupportInitialize) dataGridViewUsers).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        internal Button buttonSelect;
        internal TextBox textGeneric;
        internal Button buttonAddUsersToGrid;
        internal ComboBox comboSubscriberSelectionType;
        /// <summary>
        /// Hidden holder for the ObjectId of the distribution list chosen in the picker; the add
        /// handler reads it as a query parameter.
        /// </summary>
        internal TextBox textObjectID;
        /// <summary>
        /// Select-all box, which UpdateGridDisplay moves over the grid's first header cell.
        /// </summary>
        internal CheckBox checkSelectAll;
        internal OpenFileDialog OpenFileDialog1;
        internal TextBox textExtLow;
        internal TextBox textExtHigh;
        internal Label labelExtRangeTo;
        internal Label lblUsersInGrid;
        internal ComboBox comboObjectList;
        private IContainer components;
        private DataGridView dataGridViewUsers;

        /// <summary>
        /// Exposes the user grid to code outside this page.
        /// </summary>
        public DataGridView GridSubscribers => dataGridViewUsers;

        /// <summary>
        /// Shared instance behind Default; the FormClosed handler below sets it back to null so the
        /// next access builds a new page.
        /// </summary>
        private static Page2_SelectUsers _defaultInstance;

        /// <summary>
        /// Creates the shared page on first access and hooks FormClosed, so a page that has been
        /// closed is replaced rather than handed out again.
        /// </summary>
        public static Page2_SelectUsers Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page2_SelectUsers();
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
        /// Sets the wizard's previous and next pages and resets the inputs and table, then may
        /// preload users. With "/AlwaysLoadAllUsers" the grid is filled with all local users and
        /// every row is ticked. Otherwise, a popup-suppressed run or "/AlwaysLoadLastSelectedUsers"
        /// restores the selection saved for this server.
        /// </summary>
        public void Page2_SelectUsers_Load(object sender, EventArgs e)
        {
            // In a popup-suppressed run the page stays hidden, and the Shown handler checks the
            // selection and moves on.
            if (Logger.SuppressPopups)
            {
                Visible = false;
            }
            FormPrev = Page1_MainForm.Default;
            FormNext = Page3_SelectOutputItems.Default;
            buttonPrevious.Enabled = true;
            buttonNext.Enabled = true;
            labelTitle.Text = @"Select Users";
            // Must come before the preloads: it clears the table they fill, and selecting its
            // first item runs UpdateInputOptions.
            ReloadData();
            if (GlobalItems.CLIArguments.Contains("/AlwaysLoadAllUsers"))
            {
                // ReloadData has already selected "All local users", and the add handler
                // lowercases the combo text before its switch, so this lower-case text still
                // reaches the local users branch.
                comboSubscriberSelectionType.Text = "all local users";
                ButtonAddUsersToGrid_Click(this, new EventArgs());
                // Writes true into every row's "selected" cell and rebinds the grid.
                SetCheckBoxForAllUsers(true);
            }
            else
            {
                if (Logger.SuppressPopups || GlobalItems.CLIArguments.Contains("/AlwaysLoadLastSelectedUsers"))
                {
                    // Fills dataGridViewUsers with the selection saved for this database server.
                    ExtendedSettingsAccessDatabaseFunctions.LoadUsersSelectedForOutput(
                        GlobalItems.CurrentConnectionServer.DatabaseServerName, dataGridViewUsers);
                }
            }
        }

        /// <summary>
        /// Acts only in popup-suppressed runs. If no row is ticked, the application exits;
        /// otherwise the next page is shown and this one hidden, so a scheduled export passes
        /// through with no input.
        /// </summary>
        public void Page2_SelectUsers_Shown(object sender, EventArgs e)
        {
            if (Logger.SuppressPopups)
            {
                Visible = false;
                // When it succeeds, OKToProceed also enables the Go button on Page4.
                if (!OKToProceed())
                {
                    Logger.Log(
                        @"(error) no users selected in the settings.mdb file for this Connection server for scheduled exports - exiting application.",
                        true, true, false, false, false, true, false);
                    GlobalItems.FinalExit(false);
                }
                FormNext.Show();
                Hide();
            }
        }

        /// <summary>
        /// Empties the table (the columns are added only the first time), resets the counter and
        /// select-all box, and rebuilds the selection types. "All global users" is not among the
        /// rebuilt items.
        /// </summary>
        private void ReloadData()
        {
            InitializeCsvDataTable();
            lblUsersInGrid.Text = @"Users in grid: 0";
            checkSelectAll.Checked = false;
            comboSubscriberSelectionType.Items.Clear();
            comboSubscriberSelectionType.Items.Add(@"All local users");
            comboSubscriberSelectionType.Items.Add(@"Users in this class of service");
            comboSubscriberSelectionType.Items.Add(@"Users in this extension range");
            comboSubscriberSelectionType.Items.Add(@"Users in this CSV file");
            comboSubscriberSelectionType.Items.Add(@"Users associated with this phone system");
            comboSubscriberSelectionType.Items.Add(@"Users with this string in their display name");
            comboSubscriberSelectionType.Items.Add(@"Users in this public distribution list");
            comboSubscriberSelectionType.Items.Add(@"Users associated with this search partition");
            // Fires SelectedIndexChanged, so UpdateInputOptions hides every type-specific input,
            // since "all local users" needs none.
            comboSubscriberSelectionType.SelectedIndex = 0;
            // Runs after Load has set its own title, so the page ends up titled "Select
            // Subscribers".
            labelTitle.Text = @"Select Subscribers";
            buttonAddUsersToGrid.Visible = true;
            comboSubscriberSelectionType.Visible = true;
        }

        /// <summary>
        /// Passes only when some row's "selected" cell holds true; DBNull and false both count as
        /// unticked. For example, with three rows and only the second ticked, it returns true on
        /// reaching the second row and enables the Go button on Page4.
        /// </summary>
        public override bool OKToProceed()
        {
            // An empty grid fails before the loop.
            if (dataGridViewUsers.Rows.Count < 1)
            {
                MessageBox.Show(@"You must select at least one user");
                return false;
            }
            foreach (DataGridViewRow row in dataGridViewUsers.Rows)
            {
                if (row.Cells["selected"].Value.Equals(true))
                {
                    Page4_Execute.Default.buttonGO.Enabled = true;
                    return true;
                }
            }
            MessageBox.Show(@"You must select at least one user");
            return false;
        }

        /// <summary>
        /// Opens the picker for the selection type. A distribution list chosen in FrmSearchForDL
        /// puts its ObjectId in the hidden textObjectID and its name in textGeneric. A CSV file
        /// puts its path in textGeneric. Cancelling either dialog leaves the earlier values in
        /// place.
        /// </summary>
        public void ButtonSelect_Click(object sender, EventArgs e)
        {
            switch (comboSubscriberSelectionType.Text.ToLower())
            {
                case "users in this public distribution list":
                    FrmSearchForDL.Default.ShowDialog();
                    if (FrmSearchForDL.Default.CancelHit == false)
                    {
                        textObjectID.Text = FrmSearchForDL.Default.DistributionListObjectId;
                        textGeneric.Text = FrmSearchForDL.Default.DistributionListDisplayName;
                    }
                    break;
                case "users in this csv file":
                    // A chosen file's path is copied only when the dialog returns OK with a
                    // non-empty name.
                    if (OpenFileDialog1.ShowDialog() == DialogResult.OK && OpenFileDialog1.FileName.Length > 0)
                    {
                        textGeneric.Text = OpenFileDialog1.FileName;
                    }
                    break;
                default:
                    // UpdateInputOptions shows this button only for the two types above, so any
                    // other value only breaks into an attached debugger.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides every type-specific input and clears the object id and text box, so a list id or
        /// file path chosen for one type does not carry over to another. It then shows only the
        /// inputs the chosen type needs.
        /// </summary>
        private void UpdateInputOptions()
        {
            textObjectID.Text = "";
            textGeneric.Text = "";
            comboObjectList.Visible = false;
            // Read-only by default, so a path or list name comes only from the picker; only the
            // display-name type makes it editable.
            textGeneric.ReadOnly = true;
            textExtHigh.Visible = false;
            textExtLow.Visible = false;
            labelExtRangeTo.Visible = false;
            textGeneric.Visible = false;
            buttonSelect.Visible = false;
            switch (comboSubscriberSelectionType.Text.ToLower())
            {
                case "users in this class of service": // All subscribers in a class of service
                    comboObjectList.Visible = true;
                    // Loads classes of service into the object list; the add handler later reads
                    // the ObjectId of the selected item.
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillComboBoxWithObjects(comboObjectList, "vw_COS", "DisplayName",
                                                                                                  "ObjectID", true, "", "",
                                                                                                  true);
                    break;
                case "users in this public distribution list":
                    textGeneric.Visible = true;
                    buttonSelect.Visible = true;
                    break;
                case "users in this extension range": // All subscribers in an extension range
                    textExtHigh.Visible = true;
                    textExtLow.Visible = true;
                    labelExtRangeTo.Visible = true;
                    break;
                case "users in this csv file":
                    textGeneric.Visible = true;
                    buttonSelect.Visible = true;
                    break;
                case "users associated with this phone system":
                    comboObjectList.Visible = true;
                    // Loads phone systems into the same object list, from which the add handler
                    // reads the selected ObjectId.
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillComboBoxWithObjects(comboObjectList, "vw_MediaSwitch", "DisplayName",
                                                                                                  "ObjectID", false, "", "",
                                                                                                  true);
                    break;
                case "users with this string in their display name":
                    textGeneric.Visible = true;
                    textGeneric.ReadOnly = false;
                    textGeneric.Enabled = true;
                    break;
                case "users associated with this search partition":
                    comboObjectList.Visible = true;
                    // Loads search partitions, listed by Name rather than DisplayName, for the
                    // partition query.
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillComboBoxWithObjects(comboObjectList, "vw_Partition", "Name",
                                                                                                  "ObjectID", true, "", "",
                                                                                                  true);
                    break;
                // These types need no input, so every control stays hidden.
                case "all local users":
                case "all global users":
                    break;
                default:
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    break;
            }
        }

        public void ComboSubscriberSelectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateInputOptions();
        }

        /// <summary>
        /// Checks the input for the chosen selection type, builds its query with parameters, runs
        /// it blocking, and binds the result as the grid's new table with a "selected" column
        /// added. Several branches also restrict the result to the server's primary location. Input
        /// problems show a message and return before the grid changes. CSV files go to
        /// AddUsersFromCsv instead.
        /// </summary>
        public void ButtonAddUsersToGrid_Click(object sender, EventArgs e)
        {
            var strSql = "";
            // Empty parameter array, kept for the "all global users" query, which takes none.
            object[] sqlParams = new object[0];
            switch (comboSubscriberSelectionType.Text.ToLower())
            {
                case "all local users":
                    strSql =
                        "SELECT Alias, FirstName, LastName, DTMFAccessID, DisplayName,ObjectID, LocationObjectID FROM vw_subscriber WHERE LocationObjectID=?";
                    sqlParams = new object[] { GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId };
                    break;
                case "all global users":
                    strSql =
                        "SELECT Alias, FirstName, LastName, DTMFAccessID, DisplayName,ObjectID, LocationObjectID FROM vw_globaluser WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0";
                    break;
                case "users in this class of service":
                    strSql =
                        "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName, ObjectID, LocationObjectID from vw_Subscriber WHERE CosObjectId=?";
                    // ObjectId of the class of service selected in comboObjectList.
                    sqlParams = new object[] { ConnectionAdoNetDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboObjectList) };
                    break;
                case "users in this public distribution list":
                    // Only the list picker fills textObjectID, so an empty value means no list was
                    // chosen.
                    if (textObjectID.Text.Length == 0)
                    {
                        MessageBox.Show(@"You must first select a public distribution list");
                        return;
                    }
                    strSql =
                        "SELECT vw_globaluser.Alias, vw_globaluser.FirstName, vw_globaluser.LastName, vw_globaluser.DTMFAccessID, vw_globaluser.DisplayName, vw_globaluser.ObjectID, vw_globaluser.LocationObjectID " +
                        "FROM vw_globaluser INNER JOIN vw_distributionlistmember ON vw_distributionlistmember.memberuserobjectid=vw_globaluser.objectid WHERE DistributionListobjectId=? AND " +
                        "vw_globaluser.LocationObjectID=?";
                    sqlParams = new object[] { textObjectID.Text, GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId };
                    break;
                case "users in this extension range":
                    if (textExtLow.Text.Length == 0)
                    {
                        MessageBox.Show(@"You must enter a number for the low extension value");
                        return;
                    }
                    if (textExtHigh.Text.Length == 0)
                    {
                        MessageBox.Show(@"You must enter a number for the high extension value");
                        return;
                    }
                    ulong lowExtension;
                    // TryParse rejects text such as "12a" or "-5", so only parsed numbers are
                    // written into the SQL text below.
                    if (!ulong.TryParse(textExtLow.Text, out lowExtension))
                    {
                        MessageBox.Show(@"Only numbers are allowed for the low extension range value");
                        return;
                    }
                    ulong highExtension;
                    if (!ulong.TryParse(textExtHigh.Text, out highExtension))
                    {
                        MessageBox.Show(@"Only numbers are allowed for the high extension range value");
                        return;
                    }
                    // Equal values are allowed and give a one-extension range; low 200 with high
                    // 100 shows the message.
                    if (lowExtension > highExtension || lowExtension < 0 || highExtension < 0)
                    {
                        MessageBox.Show(@"The low extension value must be lower than the high extension value");
                        return;
                    }
                    // The two parsed numbers are written straight into the query. The cast to
                    // decimal makes the range numeric, so with 100 to 199 the extension "1500"
                    // falls outside, even though as text it sorts between "100" and "199". The
                    // GROUP BY lists every selected column, which merges identical rows.
                    strSql =
                        "SELECT Alias, FirstName, LastName, DisplayName, ObjectID, DTMFAccessID, LocationObjectID " + "FROM vw_GlobalUser WHERE " +
                        "PartitionObjectID IS NOT NULL AND " +
                        "vw_GlobalUSer.IsTemplate = 0 AND " +
                        "DTMFAccessID::decimal BETWEEN " + lowExtension + " AND " +
                        highExtension + " AND " + "LocationObjectID=?" +
                        "  GROUP BY ObjectID,Alias, FirstName, LastName, DisplayName, DTMFAccessID, LocationObjectID";
                    sqlParams = new object[] { GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId };
                    break;
                case "users in this csv file":
                    if (textGeneric.Text.Length == 0)
                    {
                        MessageBox.Show(@"You must first select a CSV file to import from");
                        return;
                    }
                    if (!File.Exists(textGeneric.Text))
                    {
                        MessageBox.Show(@"You must first select a valid CSV file to import from");
                        return;
                    }
                    // CSV lines are resolved one at a time inside AddUsersFromCsv, so the shared
                    // query steps below are skipped.
                    AddUsersFromCsv(textGeneric.Text);
                    return;
                case "users associated with this phone system":
                    strSql =
                        "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName, ObjectID, LocationObjectID from vw_Subscriber WHERE MediaSwitchObjectId=?";
                    sqlParams = new object[] { ConnectionAdoNetDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboObjectList) };
                    break;
                case "users with this string in their display name":
                    strSql =
                        "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName,  ObjectID, LocationObjectID from vw_GlobalUser WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 AND fn_tolower(DisplayName) LIKE ? AND LocationObjectID=?";
                    // Lowercased and wrapped in wildcards to match fn_tolower(DisplayName): "Smi"
                    // becomes "%smi%" and finds "John Smith". An empty box gives "%%", which
                    // matches every display name.
                    sqlParams = new object[]
                        {
                            "%" + textGeneric.Text.Trim().ToLower() + "%",
                            GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId
                        };
                    break;
                case "users associated with this search partition":
                    strSql =
                        "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName, ObjectID, LocationObjectID from vw_GlobalUser WHERE PartitionObjectId=? AND LocationObjectID=?";
                    sqlParams = new object[]
                        {
                            ConnectionAdoNetDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboObjectList),
                            GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId
                        };
                    break;
                default:
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    // Reached when the combo text matches no case; strSql stays empty, so the
                    // check below returns early.
                    Logger.Log(
                        "(error) invalid selection passed to buttonAddUsersToGrid:" +
                        comboSubscriberSelectionType.Text, true, true, false, false, true);
                    break;
            }
            if (strSql.Length == 0)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                return;
            }
            // The buttons are disabled for the blocking fetch and enabled again on both the
            // failure path and the success path.
            Cursor = Cursors.WaitCursor;
            buttonAddUsersToGrid.Enabled = false;
            buttonNext.Enabled = false;
            buttonPrevious.Enabled = false;
            // The grid is unbound first, so after a failed fetch it shows nothing from the earlier
            // selection.
            dataGridViewUsers.DataSource = null;
            checkSelectAll.Checked = false;
            // On success, _dataTableCsv becomes the table holding the query result.
            var dbResult = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(strSql, out _dataTableCsv, false, sqlParams);
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(@"(error) fetching users in ButtonAddUsersToGrid_Click:" + strSql + "\nError=" + dbResult.ErrorDetails,
                           true, true);
                Cursor = Cursors.Default;
                buttonAddUsersToGrid.Enabled = true;
                buttonNext.Enabled = true;
                buttonPrevious.Enabled = true;
                return;
            }
            // The checkbox column is added after the query and moved to ordinal 0.
            // DataGridViewUsers_CellClick only toggles clicks in column index 0, so this column must
            // stay first. Its cells start as DBNull, so rows begin unticked.
            var selectedColumn = new DataColumn();
            selectedColumn.DataType = Type.GetType("System.Boolean");
            selectedColumn.ColumnName = "selected";
            _dataTableCsv.Columns.Add(selectedColumn);
            selectedColumn.SetOrdinal(0);
            try
            {
                // A binding error is logged and the handler carries on, updating the counter and
                // display and enabling the buttons again.
                dataGridViewUsers.DataSource = _dataTableCsv;
            }
            catch (Exception subEx)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(
                    @"(error) binding dataset to gridSubscribers in buttonAddUsersToGrid on Page2_SelectUsers:" +
                    subEx.Message, true, true, false, false, true);
            }
            lblUsersInGrid.Text = "Users in grid: " + dataGridViewUsers.Rows.Count;
            // Names the headers and hides the id columns of the freshly bound result.
            UpdateGridDisplay();
            Cursor = Cursors.Default;
            buttonAddUsersToGrid.Enabled = true;
            buttonNext.Enabled = true;
            buttonPrevious.Enabled = true;
        }

        /// <summary>
        /// Columns are looked up by their lower-case names, as both the server's results and the CSV
        /// table name them: Mono's grid matches column names with their case. With 0 or 1 rows the
        /// select-all box is hidden and no styling, sort or width fill is applied.
        /// </summary>
        private void UpdateGridDisplay()
        {
            dataGridViewUsers.Columns["selected"].HeaderText = " ";
            dataGridViewUsers.Columns["firstname"].HeaderText = @"First Name";
            dataGridViewUsers.Columns["lastname"].HeaderText = @"Last Name";
            dataGridViewUsers.Columns["displayname"].HeaderText = @"Display Name";
            dataGridViewUsers.Columns["dtmfaccessid"].HeaderText = @"Extension";
            dataGridViewUsers.Columns["objectid"].Visible = false;
            dataGridViewUsers.Columns["locationobjectid"].Visible = false;
            if (dataGridViewUsers.Rows.Count > 1)
            {
                // Freezing keeps the tick column in view while the grid scrolls sideways.
                dataGridViewUsers.Columns["selected"].Frozen = true;
                dataGridViewUsers.ColumnHeadersHeightSizeMode =
                    DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dataGridViewUsers.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridViewUsers.Font, FontStyle.Bold);
                // Rows are ordered by alias on every refresh.
                dataGridViewUsers.Sort(dataGridViewUsers.Columns["alias"], ListSortDirection.Ascending);
                // Places the select-all box 5 pixels inside the grid's top-left corner, over the
                // first column's blank header; BringToFront keeps it above the grid.
                checkSelectAll.Top = dataGridViewUsers.Top + 5;
                checkSelectAll.Left = dataGridViewUsers.Left + 5;
                checkSelectAll.Visible = true;
                checkSelectAll.BringToFront();
            }
            else
            {
                checkSelectAll.Visible = false;
                return;
            }
            // Adds up the widths of the visible columns and gives any spare grid width to the last
            // visible one. For example, with a 738-pixel grid and 600 pixels of columns, the last
            // column gets 138 pixels more.
            var colWidthTot = 0;
            DataGridViewColumn lastCol = null;
            foreach (DataGridViewColumn col in dataGridViewUsers.Columns)
            {
                if (col.Visible)
                {
                    colWidthTot += col.Width;
                    lastCol = col;
                }
            }
            var widthDif = dataGridViewUsers.Width - colWidthTot;
            if (widthDif > 0)
            {
                var extraWidth = lastCol.Width + widthDif;
                // The column's own auto-size mode is turned off so the grid's AllCells mode no
                // longer sizes it over the width set here.
                lastCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                lastCol.Width = extraWidth;
            }
        }

        /// <summary>
        /// Sets every row to match the header box. It also fires when code changes Checked, as in
        /// ReloadData, AddUsersFromCsv and RefreshSubscriberGridData.
        /// </summary>
        private void CheckSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            SetCheckBoxForAllUsers(checkSelectAll.Checked);
        }

        /// <summary>
        /// Writes the flag into each table row with the grid unbound, then binds again. Binding
        /// again rebuilds the grid's generated columns, so UpdateGridDisplay reapplies headers,
        /// hidden columns and sort. With an empty table the loop does nothing and the grid is just
        /// bound again.
        /// </summary>
        public void SetCheckBoxForAllUsers(bool pCheck)
        {
            Cursor = Cursors.WaitCursor;
            dataGridViewUsers.DataSource = null;
            foreach (DataRow row in _dataTableCsv.Rows)
            {
                row["selected"] = pCheck;
            }
            dataGridViewUsers.DataSource = _dataTableCsv;
            UpdateGridDisplay();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Imports users named in a CSV file. The first line must name an ALIAS column, an
        /// EXTENSION column or both, in any case. Each later line is resolved to one user on the
        /// server and appended to the table. Lines that are short, malformed, unmatched or matched
        /// more than once go to a failure log beside the CSV, which is deleted when no line fails.
        /// A summary with the good and bad counts is logged at the end.
        /// </summary>
        private void AddUsersFromCsv(string pCsvPath)
        {
            int aliasColumnIndex = -1;
            int extensionColumnIndex = -1;
            int badRows = 0;
            int goodRows = 0;
            if (!File.Exists(pCsvPath))
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(@"(error) CSV File not found in AddUSersFromCSV on Page2_SelectUsers:" + pCsvPath, true,
                           true, false, false, true);
                return;
            }
            // The parser is created outside the using block so that an ArgumentNullException from
            // its constructor can be logged before returning.
            TextFieldParser tp;
            try
            {
                tp = new TextFieldParser(pCsvPath);
            }
            catch (ArgumentNullException argNullEx)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(
                    @"(error) reading CSV file in AddUsersFromCSV on Page2_SelectUsers:" +
                    argNullEx.Message, true, true, false, false, true);
                return;
            }
            using (var csvParser = tp)
            {
                csvParser.TextFieldType = FieldType.Delimited;
                csvParser.SetDelimiters(",");
                // Quoted fields may hold commas, so "Smith, John" in quotes stays one field.
                csvParser.HasFieldsEnclosedInQuotes = true;
                // An empty file is rejected before the grid or table is touched.
                if (csvParser.EndOfData)
                {
                    Logger.Log(
                        @"Invalid CSV file format - check the help file for CSV file format details",
                        true, true, false, false, true);
                    return;
                }
                // Unbinds the grid and clears both the table and the list of added ObjectIds, so
                // an import replaces whatever the grid held before.
                dataGridViewUsers.DataSource = null;
                checkSelectAll.Visible = false;
                checkSelectAll.Checked = false;
                InitializeCsvDataTable();
                _objectIdList.Clear();
                string[] fields = csvParser.ReadFields();
                if (fields == null)
                {
                    Logger.Log(
                        @"Invalid CSV format.  Empty row returned fetching first line.  Check the help file for details",
                        true, true, false, false, true);
                    return;
                }
                // Scans the header row; if a name appears twice, the later one wins, so
                // "Alias,Extension,alias" gives aliasColumnIndex 2.
                for (int i = 0; i <= fields.Length - 1; i++)
                {
                    if (fields[i].Equals("ALIAS", StringComparison.OrdinalIgnoreCase))
                    {
                        aliasColumnIndex = i;
                    }
                    else if (fields[i].Equals("EXTENSION", StringComparison.OrdinalIgnoreCase))
                    {
                        extensionColumnIndex = i;
                    }
                }
                // One of the two columns is enough; the missing one keeps -1 and its value is
                // passed on as an empty string.
                if (aliasColumnIndex < 0 && extensionColumnIndex < 0)
                {
                    Logger.Log(
                        @"Invalid CSV format.  No ALIAS or EXTENSION column found in the first row of the selected CSV file.  Check the help file for details",
                        true, true, false, false, true);
                    return;
                }
                // A row is rejected only when it has fewer fields than the header. For example,
                // with a 3-column header the value is 2, and a 2-field row gives 1 < 2, so it is
                // logged as bad. Extra trailing fields are accepted.
                var expectedLastFieldIndex = fields.Length - 1;
                // The failure log is written in the CSV file's own folder.
                using (var logger = new LoggingEx(Directory.GetParent(pCsvPath).ToString()))
                {
                    logger.StartLogging(@"PARSING_FAILURES",
                                        GlobalItems.CurrentConnectionServer.DatabaseServerName, @"CSV", true);
                    logger.LogAsCsv(new[]
                        {
                            @"ALIAS, EXTENSION, ERROR_REASON"
                        });
                    while (!csvParser.EndOfData)
                    {
                        try
                        {
                            fields = csvParser.ReadFields();
                            // A null line is logged but counts as neither good nor bad.
                            if (fields == null)
                            {
                                if (Debugger.IsAttached)
                                {
                                    Debugger.Break();
                                }
                                Logger.Log(
                                    @"(error) null row returned from file reader in AddUsersFromCSV on Pag2_SelectUsers",
                                    true, true);
                            }
                            else
                            {
                                // Checks the field count first, so the indexes read below exist in
                                // every line that passes.
                                if ((fields.Length - 1) < expectedLastFieldIndex)
                                {
                                    badRows++;
                                    if (Debugger.IsAttached)
                                    {
                                        Debugger.Break();
                                    }
                                    logger.LogAsCsv(fields, @"Invalid column count");
                                }
                                else
                                {
                                    var strAlias = "";
                                    var strExtension = "";
                                    if (aliasColumnIndex > -1)
                                    {
                                        strAlias = fields[aliasColumnIndex];
                                    }
                                    if (extensionColumnIndex > -1)
                                    {
                                        strExtension = fields[extensionColumnIndex];
                                    }
                                    int matchCount;
                                    // On failure, matchCount picks the reason: 0 logs no match,
                                    // and any other count logs more than one match.
                                    if (!AddSubscriberByAliasOrExtension(strAlias, strExtension, out matchCount))
                                    {
                                        badRows++;
                                        if (matchCount == 0)
                                        {
                                            logger.LogAsCsv(fields,
                                                            @"No match found for user by alias or extension");
                                        }
                                        else
                                        {
                                            logger.LogAsCsv(fields,
                                                            @"More than one match found for user by alias or extension");
                                        }
                                    }
                                    else
                                    {
                                        // A matched line counts as good even when AddUserToGrid
                                        // skips it because that ObjectId was already added.
                                        goodRows++;
                                    }
                                }
                            }
                        }
                        catch (MalformedLineException)
                        {
                            // The parser keeps the text of the line it could not read.
                            badRows++;
                            // The raw line text is logged as a single field with its reason.
                            logger.LogAsCsv(new[] { csvParser.ErrorLine }, @"Invalid line format");
                        }
                    }
                    // The log is closed before the file can be deleted below.
                    logger.StopLogging();
                    if (badRows == 0)
                    {
                        // delete the error log if no errors recorded.
                        try
                        {
                            File.Delete(logger.CurrentLogFileName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(
                                @"(warning) failed to delete CSVParsing error log file:" +
                                logger.CurrentLogFileName + @", " + ex.Message, true, true);
                        }
                    }
                    // Binds the filled table. Select-all was unticked above, so when any row was
                    // added RefreshSubscriberGridData ticks the box, and through its handler every
                    // imported row.
                    RefreshSubscriberGridData();
                    if (badRows == 0)
                    {
                        try
                        {
                            File.Delete(logger.CurrentLogFileName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(
                                @"(warning) error deleting current log file name in AddUsersFromCSV:" +
                                ex.Message, true, true);
                        }
                        Logger.Log(
                            @"CSV parse complete. " + goodRows +
                            @" good rows found with matching subscribers.", true, true, false, false, true);
                    }
                    else
                    {
                        Logger.Log(
                            @"CSV parse complete. " + goodRows +
                            @" good rows found with matching subscribers and " +
                            badRows +
                            @" rows that were malformed or did not correspond to any subscribers in the database.  You can review the failure output log file here:" +
                            logger.CurrentLogFileName, true, true, false, false, true);
                    }
                }
            }
            // Next is enabled when at least one line matched; otherwise its state is left as it
            // was.
            if (goodRows > 0)
            {
                buttonNext.Enabled = true;
            }
        }

        /// <summary>
        /// Binds the shared table, reapplies the display settings and updates the counter. When the
        /// grid has rows it also ticks select-all, which ticks every row through
        /// CheckSelectAll_CheckedChanged if the box was clear.
        /// </summary>
        public void RefreshSubscriberGridData()
        {
            dataGridViewUsers.DataSource = _dataTableCsv;
            UpdateGridDisplay();
            if (dataGridViewUsers.Rows.Count > 0)
            {
                lblUsersInGrid.Text = @"Users in grid: " + dataGridViewUsers.Rows.Count.ToString().Trim();
                checkSelectAll.Checked = true;
                return;
            }
            lblUsersInGrid.Text = @"Users in grid: 0";
        }

        /// <summary>
        /// Resolves one CSV line to one user. It asks the server to search by alias or extension,
        /// fetches that user's full row by ObjectId and appends it to the table. It returns false
        /// whenever no single user row results. pMatchCount comes from the search and stays 0 on
        /// the empty-input exit.
        /// </summary>
        private bool AddSubscriberByAliasOrExtension(string pAlias, string pExtension, out int pMatchCount)
        {
            pMatchCount = 0;
            // Both values empty: there is nothing to search for, so this is reported with a match
            // count of 0.
            if ((pAlias == null || pAlias.Length == 0) && (pExtension == null || pExtension.Length == 0))
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(
                    @"Empty alias and extension passed into AddSubscriberbyAliasOrExtension on Page2_SelectUsers",
                    true, true);
                return false;
            }
            Logger.Log(
                @"[debug] Searching for user by alias=" + pAlias + @", or extension=" + pExtension, true, true, false, true);
            // An extension that fails IsValidExtension is dropped, so the search goes on by alias
            // alone.
            if (!ConnectionAdoNetDatabaseFunctions.IsValidExtension(pExtension, 3))
            {
                pExtension = "";
                Logger.Log(@"    Invalid extension format", true, true);
            }
            string foundObjectId;
            string errMsg;
            // The search returns the match count, the ObjectId of the single match, and an error
            // text that is logged when it fails.
            if (
                !GlobalItems.CurrentConnectionServer.DatabaseFunctions.FindUserByAliasOrExtension(pAlias, pExtension, true,
                                                                                                  out pMatchCount, out foundObjectId, out errMsg))
            {
                Logger.Log(@"    " + errMsg, true, true);
                return false;
            }
            DataTable dt;
            var dbResult =
                GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                    "SELECT Alias, FirstName, LastName, DisplayName, DTMFAccessID, ObjectID, LocationObjectId " +
                    "FROM vw_GlobalUser WHERE Objectid=?", out dt, false, foundObjectId);
            if (!dbResult.Successful)
            {
                Logger.Log(
                    @"(error) Error querying database for user based on ObjectID returned from search in AddSubscriberByAliasOrExtension on Page2_SelectUsers:" +
                    foundObjectId + "\nError=" + dbResult.ErrorDetails, true, true, false, false, true);
                return false;
            }
            // The search's ObjectId must yield exactly one row, or nothing is added.
            if (dt.Rows.Count != 1)
            {
                Logger.Log(
                    @"(error) Unable to find user based on ObjectID returned from search in AddSubscriberByAliasOrExtension on Page2_SelectUsers:" +
                    foundObjectId, true, true, false, false, true);
                return false;
            }
            var row = dt.Rows[0];
            // DataRow lookup by name falls back to a case-insensitive match, so "LocationObjectID"
            // still finds the column selected as LocationObjectId.
            AddUserToGrid(row["Alias"].ToString(), row["DTMFAccessID"].ToString(), row["FirstName"].ToString(),
                          row["LastName"].ToString(), row["DisplayName"].ToString(), row["ObjectID"].ToString(),
                          row["LocationObjectID"].ToString());
            return true;
        }

        /// <summary>
        /// Same fetch-and-append as above, for a caller that already has the user's ObjectId. It
        /// returns false for an empty id, a failed query or a result other than one row.
        /// </summary>
        public bool AddSubscriberByObjectId(string pSubscriberObjectId)
        {
            if (string.IsNullOrEmpty(pSubscriberObjectId))
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log(
                    @"Empty SubscriberObjectID passed into AddSubscriberByObjectID on Page2_SelectUsers",
                    true, true);
                return false;
            }
            Logger.Log(@"[debug] AddSubscriberByObjectID - Searching for user by ObjectID=" + pSubscriberObjectId,
                       true, true, false, true);

            DataTable dt;
            var dbResult =
                GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                    "SELECT Alias, FirstName, LastName, DisplayName, DTMFAccessID, ObjectID, LocationObjectId " +
                    "FROM vw_GlobalUser WHERE Objectid=?", out dt, false, pSubscriberObjectId);
            // One check covers both failure cases; when the query succeeded but returned zero or
            // several rows, the logged ErrorDetails comes from a successful result.
            if (!dbResult.Successful || dt.Rows.Count != 1)
            {
                Logger.Log(
                    @"(error) Error querying database for user based on ObjectID returned from search in AddSubscriberByObjectID on Page2_SelectUsers:" +
                    pSubscriberObjectId + "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            var row = dt.Rows[0];
            AddUserToGrid(row["Alias"].ToString(), row["DTMFAccessID"].ToString(), row["FirstName"].ToString(),
                          row["LastName"].ToString(), row["DisplayName"].ToString(), row["ObjectID"].ToString(),
                          row["LocationObjectID"].ToString());
            return true;
        }

        /// <summary>
        /// Empties the shared table and builds its eight lower-case columns only when no "selected"
        /// column exists. A table from a database query already has "selected", so its own columns
        /// are kept and CSV rows are written into them.
        /// </summary>
        private void InitializeCsvDataTable()
        {
            _dataTableCsv.Clear();
            if (_dataTableCsv.Columns.Contains("selected")) // don't redefine columns - we would lose already saved columns
            {
                return;
            }
            // String comparisons inside the table, as in sorting and filtering, ignore case.
            _dataTableCsv.CaseSensitive = false;
            _dataTableCsv.Columns.Add("selected", typeof (bool), " ");
            _dataTableCsv.Columns.Add("alias", typeof (string));
            _dataTableCsv.Columns.Add("dtmfaccessid", typeof (string));
            _dataTableCsv.Columns.Add("firstname", typeof (string));
            _dataTableCsv.Columns.Add("lastname", typeof (string));
            _dataTableCsv.Columns.Add("displayname", typeof (string));
            _dataTableCsv.Columns.Add("objectid", typeof (string));
            _dataTableCsv.Columns.Add("locationobjectid", typeof (string));
        }

        /// <summary>
        /// Appends one user to the table unless its ObjectId has been added since _objectIdList was
        /// last cleared; such duplicates are logged and skipped. The new row's "selected" cell
        /// stays DBNull, which counts as unticked, until something sets it.
        /// </summary>
        private void AddUserToGrid(string pAlias, string pExtension, string pFirstName, string pLastName,
                                   string pDisplayName, string pObjectId, string pLocationObjectId)
        {
            if (_objectIdList.Contains(pObjectId))
            {
                Logger.Log(@"Duplicate subscriber encountered in import file, Alias=" + pAlias + @", Display Name=" +
                           pDisplayName + @", OBjectID=" + pObjectId + "\r\nSkipping row", true, true);
                return;
            }
            _objectIdList.Add(pObjectId);
            try
            {
                // Adds a row with default values, then fills each named column; the names must
                // exist in the table, or the error is logged and the row stays with its defaults.
                var newRow = _dataTableCsv.Rows.Add();
                newRow["alias"] = pAlias;
                newRow["dtmfaccessid"] = pExtension;
                newRow["firstname"] = pFirstName;
                newRow["lastname"] = pLastName;
                newRow["displayname"] = pDisplayName;
                newRow["objectid"] = pObjectId;
                newRow["locationobjectid"] = pLocationObjectId;
            }
            catch (Exception ex)
            {
                Logger.Log(@"(error) adding user to grid, Alias=" + pAlias + @", Display Name=" + pDisplayName +
                           @", OBjectID=" + pObjectId + "\r\nerror=" + ex.Message, true, true, false, false, true);
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Double-clicking any cell of a data row flips its tick; the header row has RowIndex -1
        /// and is ignored. A DBNull cell does not equal true, so it becomes ticked.
        /// </summary>
        private void DataGridViewUsers_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e != null && e.RowIndex >= 0)
            {
                if (dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value.Equals(true))
                {
                    dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = false;
                }
                else
                {
                    dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = true;
                }
            }
        }

        /// <summary>
        /// A single click flips the tick only in column 0, the "selected" column placed first, and
        /// ignores the header row.
        /// </summary>
        private void DataGridViewUsers_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 0 || e.RowIndex < 0)
            {
                return;
            }
            if (dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value.Equals(true))
            {
                dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = false;
            }
            else
            {
                dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = true;
            }
        }
    }
}
