/*
 * Wizard page that lists the output items offered for the current Connection server, ticks the
 * selection saved for that server and shows an item's long description when it is selected. Load
 * sets the neighbouring pages and fills the list only the first time. In popup-free runs, Shown
 * checks the selection and either moves straight on to the next page or ends the program.
 * OKToProceed gates moving on and needs at least one ticked item.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// Third wizard page: the output items (CSV columns) the logged-in server's version offers,
    /// with the saved selection for this server ticked.
    /// </summary>
    public class Page3_SelectOutputItems : FrmWizardPageBase
    {
        /// <summary>
        /// Set once the list is filled, so going back and forth keeps the user's ticks.
        /// </summary>
        private bool _itemsLoaded;

        /// <summary>
        /// The first instance built, from here or from Default, becomes the shared Default
        /// instance.
        /// </summary>
        public Page3_SelectOutputItems()
        {
            InitializeComponent();
            // An instance built directly with new also becomes Default here, but only one created
            // by the Default getter gets the FormClosed handler that clears the field.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            chkListItems = new CheckedListBox();
            textDescription = new TextBox();
            buttonCopyIds = new Button();
            SuspendLayout();

            chkListItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            chkListItems.CheckOnClick = true;
            chkListItems.IntegralHeight = false;
            chkListItems.Location = new Point(12, 45);
            chkListItems.Name = "chkListItems";
            chkListItems.Size = new Size(360, 360);
            chkListItems.TabIndex = 1;
            chkListItems.SelectedIndexChanged += ChkListItems_SelectedIndexChanged;

            textDescription.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textDescription.Location = new Point(382, 45);
            textDescription.Multiline = true;
            textDescription.Name = "textDescription";
            textDescription.ReadOnly = true;
            textDescription.ScrollBars = ScrollBars.Vertical;
            textDescription.Size = new Size(372, 360);
            textDescription.TabIndex = 2;

            buttonCopyIds.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonCopyIds.Location = new Point(12, 414);
            buttonCopyIds.Name = "buttonCopyIds";
            buttonCopyIds.Size = new Size(100, 30);
            buttonCopyIds.TabIndex = 3;
            buttonCopyIds.Text = @"Copy IDs";
            buttonCopyIds.UseVisualStyleBackColor = true;
            buttonCopyIds.Click += ButtonCopyIds_Click;

            AutoScaleDimensions = new SizeF(6F, 13F);
            ClientSize = new Size(766, 456);
            Controls.Add(chkListItems);
            Controls.Add(textDescription);
            Controls.Add(buttonCopyIds);
            Name = "Page3_SelectOutputItems";
            Load += Page3_SelectOutputItems_Load;
            Shown += Page3_SelectOutputItems_Shown;
            ResumeLayout(false);
            PerformLayout();
        }

        internal CheckedListBox chkListItems;
        internal TextBox textDescription;
        internal Button buttonCopyIds;

        private static Page3_SelectOutputItems _defaultInstance;

        /// <summary>
        /// Shared per-process instance, created on first access and cleared when it closes.
        /// </summary>
        public static Page3_SelectOutputItems Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page3_SelectOutputItems();
                    // Clearing the field on close makes the next access to Default build a fresh
                    // page instead of returning the closed one.
                    _defaultInstance.FormClosed += DefaultInstance_FormClosed;
                }

                return _defaultInstance;
            }
        }

        private static void DefaultInstance_FormClosed(object sender, FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }

        public void Page3_SelectOutputItems_Load(object sender, EventArgs e)
        {
            if (Logger.SuppressPopups)
            {
                Visible = false;
            }
            // Set on every Load; FormNext is also the page that Shown opens in a popup-free run.
            FormPrev = Page2_SelectUsers.Default;
            FormNext = Page4_Execute.Default;
            buttonPrevious.Enabled = true;
            buttonNext.Enabled = true;
            labelTitle.Text = @"Select Output Items";

            // Returns before the database calls, so a repeated Load leaves the current items and
            // ticks untouched.
            if (_itemsLoaded)
            {
                return;
            }
            _itemsLoaded = true;
            ItemsSettingsAccessDatabaseFunctions.PopulateListBoxWithOutputItems(GlobalItems.CurrentConnectionServer, chkListItems);
            // Runs after the list is filled, so the selection saved under this server's
            // DatabaseServerName has entries to tick.
            ExtendedSettingsAccessDatabaseFunctions.LoadItemsSelectedForOutput(
                GlobalItems.CurrentConnectionServer.DatabaseServerName, chkListItems);
        }

        /// <summary>
        /// In popup-free runs the saved selection must have at least one item, or the
        /// application exits instead of sitting on a hidden page.
        /// </summary>
        public void Page3_SelectOutputItems_Shown(object sender, EventArgs e)
        {
            if (Logger.SuppressPopups)
            {
                Visible = false;
                // Shown follows Load, so the list already holds the saved ticks; OKToProceed shows
                // no message box here because popups are suppressed.
                if (!OKToProceed())
                {
                    Logger.Log(
                        @"(error) no items selected in the settings.mdb file for this Connection server for scheduled exports - exiting application.",
                        true, true, false, false, false, true, false);
                    GlobalItems.FinalExit(false);
                    return;
                }
                // Opens page 4 and hides this page without waiting for any input.
                FormNext.Show();
                Hide();
            }
        }

        public override bool OKToProceed()
        {
            if (chkListItems.CheckedItems.Count > 0)
            {
                return true;
            }
            if (!Logger.SuppressPopups)
            {
                MessageBox.Show(@"You must select at least one item");
            }
            return false;
        }

        private void ChkListItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and the text box then keeps the
            // previous description.
            if (chkListItems.SelectedItem != null)
            {
                textDescription.Text = ItemsSettingsAccessDatabaseFunctions.GetLongDescriptionForCurrentItem(chkListItems);
            }
        }

        private void ButtonCopyIds_Click(object sender, EventArgs e)
        {
            ItemsSettingsAccessDatabaseFunctions.DumpItemValuesToClipboard();
        }
    }
}
