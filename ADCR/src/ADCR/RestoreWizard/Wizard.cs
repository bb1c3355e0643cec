/*
 * Runs a multi-page restore wizard as a Windows Forms dialog. Pages sit in an ordered list, are
 * added to a host panel the first time they are shown, and at most one is visible at a time. Next
 * and Back build a PageNavigationEventArgs whose target comes from an index offset, let the
 * current page change or cancel it, then find the target by Name and show it. Pages call
 * ApplyButtonState to switch the buttons, and the getter/setter pairs hold the restore choices
 * that the pages share. InitializePages must fill the list before Load, which shows page 0 only
 * when the list has pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ellavan.ADA.Common;


namespace ADCR.RestoreWizard
{
    public sealed class Wizard : Form
    {
        /// <summary>
        /// Static, so one value is shared by every Wizard instance and can be read without a
        /// reference to the form.
        /// </summary>
        public static bool IsRunning;
        public static string StatusMessage;

        /// <summary>
        /// Ordered page list; a page's position here is the index that NavigateTo, the Back offsets
        /// and CreateWizardPageEventArgs work with.
        /// </summary>
        private IList<WizardPage2> wizardPages;
        /// <summary>
        /// Page last shown whose activation was not cancelled; null until the first such page.
        /// </summary>
        private WizardPage2 currentPage;
        private CTaskInfo selectedTask;
        private bool hasTaskSelected;
        private RestoreMode restoreMode;
        private DateTime periodStart;
        private DateTime periodEnd;
        private DateTime snapshotDate;
        private DateTime tombstoneDate;
        private bool useSnapshots;
        private bool useTombstones;
        private bool isConfirmed;
        private List<DateTime> selectedDates;
        private string serverName;
        private string domainName;
        private ArrayList snapshotList;
        private ArrayList tombstoneList;
        private ArrayList removedItems;
        private List<CTaskInfo> tasks;
        private bool allowClose;

        private IContainer components;
        private Button buttonFinish;
        private Button buttonNext;
        private Button buttonBack;
        private Button buttonCancel;
        private Panel panel;
        private PictureBox pictureBoxLogo;
        private Panel panelLogo;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Label labelLine;
        private Panel panelMain;

        /// <summary>
        /// Win32 imports used to gray or re-enable one command in this window's system menu;
        /// bRevert false returns the window's own menu so the change applies to it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        static extern int EnableMenuItem(IntPtr hMenu,
                                     int wIDEnableItem,
                                     int wEnable);
        #region Initialization
        public bool GetAllowClose()
        {
            return allowClose;
        }
        private void SetAllowClose(bool value)
        {
            allowClose = value;
        }
        /// <summary>
        /// Appends the pages in the order that fixes their indices: Welcome 0, SnapshotSelection 1,
        /// DateRange 2, ServerSelection 3, TaskSelection 4, Confirmation 5, Progress 6. The index
        /// checks in OnButtonBackClick assume this order and a list that was empty beforehand.
        /// </summary>
        public void InitializePages()
        {
            wizardPages.Add(new WelcomePage());
            wizardPages.Add(new SnapshotSelectionPage());
            wizardPages.Add(new DateRangePage());
            wizardPages.Add(new ServerSelectionPage());
            wizardPages.Add(new TaskSelectionPage());
            wizardPages.Add(new ConfirmationPage());
            wizardPages.Add(new ProgressPage());
        }
        #endregion

        #region Public API

        public bool GetIsConfirmed()
        {
            return isConfirmed;
        }

        public void SetIsConfirmed(bool value)
        {
            isConfirmed = value;
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes to it are seen by every page
        /// that reads it later.
        /// </summary>
        public List<DateTime> GetSelectedDates()
        {
            return selectedDates;
        }

        public void SetSelectedDates(List<DateTime> value)
        {
            selectedDates = value;
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy.
        /// </summary>
        public IList<CTaskInfo> GetTasks()
        {
            return tasks;
        }

        public DateTime GetPeriodStart()
        {
            return periodStart;
        }

        public void SetPeriodStart(DateTime value)
        {
            periodStart = value;
        }

        public DateTime GetPeriodEnd()
        {
            return periodEnd;
        }

        public void SetPeriodEnd(DateTime value)
        {
            periodEnd = value;
        }

        public DateTime GetSnapshotDate()
        {
            return snapshotDate;
        }

        public void SetSnapshotDate(DateTime value)
        {
            snapshotDate = value;
        }

        public DateTime GetTombstoneDate()
        {
            return tombstoneDate;
        }

        public void SetTombstoneDate(DateTime value)
        {
            tombstoneDate = value;
        }

        public bool GetUseSnapshots()
        {
            return useSnapshots;
        }

        public void SetUseSnapshots(bool value)
        {
            useSnapshots = value;
        }

        public bool GetUseTombstones()
        {
            return useTombstones;
        }

        public void SetUseTombstones(bool value)
        {
            useTombstones = value;
        }

        public RestoreMode GetRestoreMode()
        {
            return restoreMode;
        }

        public void SetRestoreMode(RestoreMode value)
        {
            restoreMode = value;
        }

        public IList<WizardPage2> GetPages()
        {
            return wizardPages;
        }

        public CTaskInfo GetSelectedTask()
        {
            return selectedTask;
        }

        public void SetSelectedTask(CTaskInfo value)
        {
            selectedTask = value;
        }

        public bool GetHasTaskSelected()
        {
            return hasTaskSelected;
        }

        public void SetHasTaskSelected(bool value)
        {
            hasTaskSelected = value;
        }

        public string GetServerName()
        {
            return serverName;
        }

        public void SetServerName(string value)
        {
            serverName = value;
        }

        public string GetDomainName()
        {
            return domainName;
        }

        public void SetDomainName(string value)
        {
            domainName = value;
        }

        public ArrayList GetSnapshotList()
        {
            return snapshotList;
        }

        public void SetSnapshotList(ArrayList value)
        {
            snapshotList = value;
        }

        public ArrayList GetTombstoneList()
        {
            return tombstoneList;
        }

        public void SetTombstoneList(ArrayList value)
        {
            tombstoneList = value;
        }

        public ArrayList GetRemovedItems()
        {
            return removedItems;
        }

        public void SetRemovedItems(ArrayList value)
        {
            removedItems = value;
        }

        /// <summary>
        /// Uses the step's numeric value as a page index; a value outside 0 to page count minus 1
        /// throws ArgumentOutOfRangeException from ShowPage.
        /// </summary>
        public void NavigateTo(NavigationStep step)
        {
            ShowPage((int)step);
        }

        /// <summary>
        /// Reads each button from its own flag in buttons, so any combination of flags can be
        /// passed; WizardButtons.None disables Back, Next and Cancel and shows Next.
        /// </summary>
        public void ApplyButtonState(WizardButtons buttons)
        {
            // Cancel button
            bool allowCancel = (buttons & WizardButtons.Cancel) != 0;
            buttonBack.Enabled = (buttons & WizardButtons.Back) != 0;

            buttonCancel.Enabled = allowCancel;
            // The system-menu close item follows the Cancel button, so the title-bar close cannot
            // bypass a disabled Cancel.
            if (allowCancel)
            {
                EnableCloseMenu();
            }
            else
            {
                DisableCloseMenu();
            }

            // Next / Finish button
            bool finished = (buttons & WizardButtons.Finish) != 0;
            // Finish and Next are never visible together; AcceptButton is moved to whichever is
            // shown, so Enter triggers that button.
            if (finished)
            {
                buttonFinish.Visible = true;
                buttonFinish.Enabled = true;
                buttonNext.Visible = false;
                buttonNext.Enabled = false;
                this.AcceptButton = buttonFinish;
            }
            else
            {
                buttonFinish.Visible = false;
                buttonFinish.Enabled = false;
                buttonNext.Visible = true;
                // Unlike Finish, Next stays visible but can be disabled when the Next flag is
                // missing.
                buttonNext.Enabled = ((buttons & WizardButtons.Next) != 0);
                this.AcceptButton = buttonNext;
            }
        }

        /// <summary>
        /// Reading Handle creates the window handle if it does not exist yet; the return value of
        /// EnableMenuItem is not checked.
        /// </summary>
        public void DisableCloseMenu()
        {
            int MF_GRAYED = 0x00000001;
            int MF_BYCOMMAND = 0x00000000;
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            int result = EnableMenuItem(hMenu, 0xF060, MF_GRAYED | MF_BYCOMMAND);
        }

        /// <summary>
        /// Passing only MF_BYCOMMAND with no gray flag re-enables the same item that
        /// DisableCloseMenu grays.
        /// </summary>
        public void EnableCloseMenu()
        {
            int MF_BYCOMMAND = 0x00000000;
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            int result = EnableMenuItem(hMenu, 0xF060, MF_BYCOMMAND);
        }

        #endregion

        #region Wizard Logic

        /// <summary>
        /// Sizes all pages before the first page is shown, so page 0 appears at its final size;
        /// with no pages only the buttons are set, all disabled.
        /// </summary>
        void Wizard_Load(object sender, EventArgs e)
        {
            if (wizardPages.Count > 0)
            {
                UpdateSize();
                ShowPage(0);
            }
            else
            {
                ApplyButtonState(WizardButtons.None);
            }
        }

        void ShowPage(int index)
        {
            if (index < 0 || index >= wizardPages.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            WizardPage2 page = wizardPages[index];
            ShowPage(page);
        }

        /// <summary>
        /// Makes page current before raising activation, so the page sees itself as current while
        /// its handler runs. If the handler cancels, currentPage goes back to the previous page and
        /// the hiding loop leaves only that page visible; if there was none, every page ends
        /// hidden.
        /// </summary>
        void ShowPage(WizardPage2 page)
        {
            WizardPage2 oldPage = currentPage;

            // A page is added to the panel once, sized to the panel and anchored on all sides so
            // it resizes with the form afterwards.
            if (!panel.Controls.Contains(page))
            {
                page.Size = panel.Size;
                panel.Controls.Add(page);
                page.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }

            page.Visible = true;
            currentPage = page;

            CancelEventArgs e = new CancelEventArgs();
            page.OnActivatingInternal(e);

            if (e.Cancel)
            {
                page.Visible = false;
                currentPage = oldPage;
            }

            // Hide other pages
            foreach (WizardPage2 otherPage in wizardPages)
            {
                // The object casts force a reference comparison, so two distinct page instances
                // are never treated as the same page.
                if ((object)otherPage != (object)currentPage)
                {
                    otherPage.Visible = false;
                }
            }
        }

        /// <summary>
        /// Width is at least the panel's width, but height starts from 0, so the tallest page sets
        /// it even when that is smaller than the panel. The form keeps its border and button area
        /// by adding the old form-minus-panel difference back.
        /// </summary>
        void UpdateSize()
        {
            int fullWidth = panel.Width;
            int fullHeight = 0;
            foreach (WizardPage2 page in wizardPages)
            {
                if ((page).Width > fullWidth)
                {
                    fullWidth = (page).Width;
                }

                if ((page).Height > fullHeight)
                {
                    fullHeight = (page).Height;
                }
            }

            foreach (WizardPage2 page in wizardPages)
            {
                page.Size = new Size(fullWidth, fullHeight);
            }

            // Example: form 1061x728 and panel 1029x633 give diff 32x95; pages at most 1029x600
            // then make the form 1061x695.
            Size diff = Size - panel.Size;
            Size newSize = new Size(fullWidth, fullHeight) + diff;
            this.Size = newSize;
        }

        /// <summary>
        /// The page's Next handler may change the target name or set Cancel before navigation; on
        /// the last page the target stays the current page.
        /// </summary>
        public void HandleNextClick(object sender, EventArgs e)
        {
            PageNavigationEventArgs ea = CreateWizardPageEventArgs(1);
            currentPage.OnNextInternal(ea);
            PerformGoToPage(ea);
        }

        /// <summary>
        /// Returns -1 when no page is current or the current page is not in the list.
        /// </summary>
        int GetCurrentPageIndex()
        {
            WizardPage2 current = GetCurrentPage();

            for (int i = 0; i < wizardPages.Count; i++)
            {
                if ((object)wizardPages[i] == (object)current)
                {
                    return i;
                }
            }

            return -1;
        }

        WizardPage2 GetCurrentPage()
        {
            return currentPage;
        }

        /// <summary>
        /// Linear search by Name; the first page with a matching name wins, and null means none
        /// matched.
        /// </summary>
        WizardPage2 GetPage(string name)
        {
            WizardPage2 actualPage = null;
            bool found = false;

            foreach (WizardPage2 page in wizardPages)
            {
                if (page.Name == name)
                {
                    actualPage = page;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                actualPage = null;
            }

            return actualPage;
        }

        /// <summary>
        /// Throws a plain Exception when no page has the name.
        /// </summary>
        void GoToPage(string name)
        {
            WizardPage2 page = GetPage(name);

            if (page == null)
            {
                throw new Exception(String.Format("Page named '{0}' not found", name));
            }
            ShowPage(page);
        }

        /// <summary>
        /// A target outside the list falls back to the current index. Example: current 6 with
        /// offset 1 gives 7, which is at least the count of 7, so the target stays page 6.
        /// </summary>
        PageNavigationEventArgs CreateWizardPageEventArgs(int offset)
        {
            int currentIndex = GetCurrentPageIndex();
            int targetIndex = currentIndex + offset;

            if ((targetIndex) < 0 || ((targetIndex) >= wizardPages.Count))
            {
                targetIndex = currentIndex;
            }

            // Create event arguments
            WizardPage2 targetPage = wizardPages[targetIndex];
            PageNavigationEventArgs e = new PageNavigationEventArgs();
            e.SetPageName(targetPage.Name);
            e.Cancel = false;
            return e;
        }

        /// <summary>
        /// Navigation happens only if neither the page's handler nor the creator set Cancel.
        /// </summary>
        void PerformGoToPage(PageNavigationEventArgs e)
        {
            bool cancel = e.Cancel;

            if (!cancel)
            {
                GoToPage(e.GetPageName());
            }
        }

        void OnButtonBackClick(object sender, EventArgs e)
        {
            PageNavigationEventArgs ea;

            // From the progress page (6), Back jumps 5 places to index 1; from the server page (3)
            // it jumps 2 places, also to index 1; any other page steps back one.
            if (GetCurrentPageIndex() == 6)
            {
                ea = CreateWizardPageEventArgs(-5);
            }
            else
            {
                if (GetCurrentPageIndex() == 3)
                {
                    ea = CreateWizardPageEventArgs(-2);
                }
                else
                {
                    ea = CreateWizardPageEventArgs(-1);
                }
            }
            // The page can change or cancel the chosen target before the jump.
            currentPage.OnBackInternal(ea);
            PerformGoToPage(ea);
        }

        void OnButtonCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The dialog result is set to OK only when the page's finish handler does not cancel; then
        /// the form closes.
        /// </summary>
        void OnButtonFinishClick(object sender, EventArgs e)
        {
            CancelEventArgs ea = new CancelEventArgs();
            currentPage.OnFinishInternal(ea);

            if (!ea.Cancel)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Any close, including the one from Finish, is refused while Cancel is disabled. When
        /// Cancel is enabled and Finish is disabled, the current page decides through
        /// ForwardClosing; when Finish is enabled the form closes without asking the page.
        /// </summary>
        void Wizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!buttonCancel.Enabled)
            {
                e.Cancel = true;
            }
            else if (!buttonFinish.Enabled)
            {
                ForwardClosing(e);
            }
        }

        /// <summary>
        /// Passes the same event args to the current page, so setting Cancel there stops the close.
        /// </summary>
        protected void ForwardClosing(CancelEventArgs e)
        {
            currentPage.ForwardClosing(e);
        }
        #endregion

        /// <summary>
        /// components is disposed only on an explicit Dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The buttons go into a right-to-left flow panel, so Cancel, added first, sits rightmost,
        /// then Finish, Next and Back. A hidden control takes no space in a flow panel, so Finish
        /// and Next share one slot, with ApplyButtonState keeping just one visible.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Wizard));
            this.buttonFinish = new Button();
            this.buttonNext = new Button();
            this.buttonBack = new Button();
            this.buttonCancel = new Button();
            this.panel = new Panel();
            this.panelLogo = new Panel();
            this.pictureBoxLogo = new PictureBox();
            this.flowLayoutPanelButtons = new FlowLayoutPanel();
            this.labelLine = new Label();
            this.panelMain = new Panel();
            this.panel.SuspendLayout();
            this.panelLogo.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonFinish
            // 
            this.buttonFinish.AutoSize = true;
            this.buttonFinish.Dock = DockStyle.Bottom;
            this.buttonFinish.Font = new Font(StringTable.aaz(-1082648371), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.buttonFinish.Location = new Point(820, 12);
            this.buttonFinish.Margin = new Padding(5, 0, 0, 0);
            this.buttonFinish.Name = StringTable.aaz(-1082636530);
            this.buttonFinish.Size = new Size(100, 37);
            this.buttonFinish.TabIndex = 1;
            this.buttonFinish.Text = StringTable.aaz(-1082636509);
            this.buttonFinish.UseVisualStyleBackColor = true;
            this.buttonFinish.Click += new EventHandler(this.OnButtonFinishClick);
            // 
            // buttonNext
            // 
            this.buttonNext.AutoSize = true;
            this.buttonNext.Dock = DockStyle.Bottom;
            this.buttonNext.Font = new Font(StringTable.aaz(-1082648371), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.buttonNext.Location = new Point(715, 12);
            this.buttonNext.Margin = new Padding(5, 0, 0, 0);
            this.buttonNext.Name = StringTable.aaz(-1082636498);
            this.buttonNext.Size = new Size(100, 37);
            this.buttonNext.TabIndex = 0;
            this.buttonNext.Text = StringTable.aaz(-1082636351);
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new EventHandler(this.HandleNextClick);
            // 
            // buttonBack
            // 
            this.buttonBack.AutoSize = true;
            this.buttonBack.Dock = DockStyle.Bottom;
            this.buttonBack.Font = new Font(StringTable.aaz(-1082648371), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.buttonBack.Location = new Point(610, 12);
            this.buttonBack.Margin = new Padding(0);
            this.buttonBack.Name = StringTable.aaz(-1082636340);
            this.buttonBack.Size = new Size(100, 37);
            this.buttonBack.TabIndex = 3;
            this.buttonBack.Text = StringTable.aaz(-1082636289);
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new EventHandler(this.OnButtonBackClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.Dock = DockStyle.Bottom;
            this.buttonCancel.Font = new Font(StringTable.aaz(-1082648371), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.buttonCancel.Location = new Point(929, 12);
            this.buttonCancel.Margin = new Padding(9, 0, 0, 0);
            this.buttonCancel.Name = StringTable.aaz(-1082636310);
            this.buttonCancel.Size = new Size(100, 37);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = StringTable.aaz(-1082636385);
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
            // 
            // panel
            // 
            this.panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel.BackColor = SystemColors.Control;
            this.panel.Controls.Add(this.panelLogo);
            this.panel.Location = new Point(0, 0);
            this.panel.Margin = new Padding(4, 4, 4, 4);
            this.panel.Name = StringTable.aaz(-1082636406);
            this.panel.Size = new Size(1029, 633);
            this.panel.TabIndex = 2;
            // 
            // panelLogo
            // 
            this.panelLogo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.panelLogo.BackColor = Color.FromArgb(12, 112, 184);
            this.panelLogo.Controls.Add(this.pictureBoxLogo);
            this.panelLogo.Location = new Point(0, 0);
            this.panelLogo.Margin = new Padding(4, 4, 4, 4);
            this.panelLogo.Name = StringTable.aaz(-1082653646);
            this.panelLogo.Size = new Size(221, 634);
            this.panelLogo.TabIndex = 44;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.BackColor = SystemColors.Control;
            this.pictureBoxLogo.Image = (Image)resources.GetObject(StringTable.aaz(-1082653649));
            this.pictureBoxLogo.Location = new Point(0, 0);
            this.pictureBoxLogo.Margin = new Padding(0);
            this.pictureBoxLogo.Name = StringTable.aaz(-1082636358);
            this.pictureBoxLogo.Size = new Size(221, 603);
            this.pictureBoxLogo.TabIndex = 43;
            this.pictureBoxLogo.TabStop = false;
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.BackColor = SystemColors.Control;
            this.flowLayoutPanelButtons.Controls.Add(this.buttonCancel);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonFinish);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonNext);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonBack);
            this.flowLayoutPanelButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanelButtons.Location = new Point(0, 629);
            this.flowLayoutPanelButtons.Margin = new Padding(4, 4, 4, 4);
            this.flowLayoutPanelButtons.Name = StringTable.aaz(-1082653500);
            this.flowLayoutPanelButtons.Padding = new Padding(0, 12, 0, 12);
            this.flowLayoutPanelButtons.Size = new Size(1029, 62);
            this.flowLayoutPanelButtons.TabIndex = 46;
            this.flowLayoutPanelButtons.WrapContents = false;
            // 
            // labelLine
            // 
            this.labelLine.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelLine.BorderStyle = BorderStyle.Fixed3D;
            this.labelLine.Location = new Point(0, 633);
            this.labelLine.Margin = new Padding(4, 0, 4, 0);
            this.labelLine.Name = StringTable.aaz(-1082653448);
            this.labelLine.Size = new Size(1029, 1);
            this.labelLine.TabIndex = 45;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.labelLine);
            this.panelMain.Controls.Add(this.flowLayoutPanelButtons);
            this.panelMain.Controls.Add(this.panel);
            this.panelMain.Dock = DockStyle.Fill;
            this.panelMain.Location = new Point(0, 0);
            this.panelMain.Margin = new Padding(4, 4, 4, 4);
            this.panelMain.Name = StringTable.aaz(-1082653464);
            this.panelMain.Size = new Size(1029, 690);
            this.panelMain.TabIndex = 47;
            // 
            // Wizard
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1045, 690);
            this.Controls.Add(this.panelMain);
            this.Icon = (Icon)resources.GetObject(StringTable.aaz(-1082638244));
            this.Margin = new Padding(4, 4, 4, 4);
            this.MinimumSize = new Size(1061, 728);
            this.Name = StringTable.aaz(-1082653545);
            this.Padding = new Padding(0, 0, 16, 0);
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = StringTable.aaz(-1082653566);
            this.FormClosing += new FormClosingEventHandler(this.Wizard_FormClosing);
            this.Load += new EventHandler(this.Wizard_Load);
            this.panel.ResumeLayout(false);
            this.panelLogo.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
