using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// Base of every wizard page: a title at the top and Previous, Next and Exit at the bottom
    /// right. Next moves to FormNext when OKToProceed allows it, Previous moves to FormPrev, and
    /// each hides the page it leaves. Exit and the window's close box end through
    /// GlobalItems.FinalExit.
    /// </summary>
    public class FrmWizardPageBase : Form
    {
        public FrmWizardPageBase()
        {
            InitializeComponent();
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            labelTitle = new Label();
            buttonPrevious = new Button();
            buttonNext = new Button();
            buttonExit = new Button();
            SuspendLayout();

            labelTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            labelTitle.Location = new Point(12, 9);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(742, 26);
            labelTitle.TabIndex = 0;
            labelTitle.Text = @"Title";

            buttonPrevious.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonPrevious.Location = new Point(440, 414);
            buttonPrevious.Name = "buttonPrevious";
            buttonPrevious.Size = new Size(100, 30);
            buttonPrevious.TabIndex = 100;
            buttonPrevious.Text = @"< &Previous";
            buttonPrevious.UseVisualStyleBackColor = true;
            buttonPrevious.Click += ButtonPrevious_Click;

            buttonNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonNext.Location = new Point(546, 414);
            buttonNext.Name = "buttonNext";
            buttonNext.Size = new Size(100, 30);
            buttonNext.TabIndex = 101;
            buttonNext.Text = @"&Next >";
            buttonNext.UseVisualStyleBackColor = true;
            buttonNext.Click += ButtonNext_Click;

            buttonExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonExit.Location = new Point(654, 414);
            buttonExit.Name = "buttonExit";
            buttonExit.Size = new Size(100, 30);
            buttonExit.TabIndex = 102;
            buttonExit.Text = @"E&xit";
            buttonExit.UseVisualStyleBackColor = true;
            buttonExit.Click += ButtonExit_Click;

            // No automatic scaling: the pages set their own AutoScaleDimensions and ClientSize
            // after this runs, and scaling the base controls first would move them twice.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(766, 456);
            Controls.Add(labelTitle);
            Controls.Add(buttonPrevious);
            Controls.Add(buttonNext);
            Controls.Add(buttonExit);
            MinimumSize = new Size(500, 300);
            Name = "FrmWizardPageBase";
            StartPosition = FormStartPosition.CenterScreen;
            Text = @"User Data Dump";
            FormClosing += FrmWizardPageBase_FormClosing;
            ResumeLayout(false);
        }

        internal Label labelTitle;
        internal Button buttonPrevious;
        internal Button buttonNext;
        internal Button buttonExit;

        /// <summary>
        /// The page Previous shows; null on the first page.
        /// </summary>
        public Form FormPrev { get; set; }

        /// <summary>
        /// The page Next shows; null on the last page.
        /// </summary>
        public Form FormNext { get; set; }

        /// <summary>
        /// Places the title and the navigation buttons against the page's final ClientSize. Each
        /// page sets its own ClientSize after this base has laid them out, and Mono does not
        /// move anchored controls for that change.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            labelTitle.Width = ClientSize.Width - 24;
            buttonExit.Location = new Point(ClientSize.Width - 112, ClientSize.Height - 42);
            buttonNext.Location = new Point(buttonExit.Left - 108, buttonExit.Top);
            buttonPrevious.Location = new Point(buttonNext.Left - 106, buttonExit.Top);
            base.OnLoad(e);
        }

        /// <summary>
        /// In a silent run (Logger.SuppressPopups) a page never maps its window: Mono shows a form
        /// even when its Load handler sets Visible to false. The page still gets its window
        /// handles, its Load event at once and its Shown event from the message loop, which is
        /// where the pages move on by themselves.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (value && Logger.SuppressPopups)
            {
                if (!_silentLoadDone)
                {
                    _silentLoadDone = true;
                    CreateHandles(this);
                    OnLoad(EventArgs.Empty);
                    BeginInvoke(new MethodInvoker(() => OnShown(EventArgs.Empty)));
                }
                value = false;
            }
            base.SetVisibleCore(value);
        }

        private bool _silentLoadDone;

        /// <summary>
        /// Creates the handles of a hidden control and its children, so Invoke works from worker
        /// threads.
        /// </summary>
        private static void CreateHandles(Control pControl)
        {
            var pHandle = pControl.Handle;
            foreach (Control pChild in pControl.Controls)
            {
                CreateHandles(pChild);
            }
        }

        /// <summary>
        /// Gate for the Next button. Pages override it to check their input.
        /// </summary>
        public virtual bool OKToProceed()
        {
            return true;
        }

        public virtual void ButtonExit_Click(object sender, EventArgs e)
        {
            GlobalItems.FinalExit(true);
        }

        private void ButtonNext_Click(object sender, EventArgs e)
        {
            if (FormNext == null || !OKToProceed())
            {
                return;
            }
            FormNext.Show();
            Hide();
        }

        private void ButtonPrevious_Click(object sender, EventArgs e)
        {
            if (FormPrev == null)
            {
                return;
            }
            FormPrev.Show();
            Hide();
        }

        /// <summary>
        /// The close box asks the same question as Exit. FinalExit ends the process on Yes and
        /// returns on No, which keeps the page open.
        /// </summary>
        private void FrmWizardPageBase_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            GlobalItems.FinalExit(true);
            e.Cancel = true;
        }
    }
}
