/*
 * Lets the user pick how a new token will be installed and reports that choice to the caller after
 * the dialog closes. The constructor reads the shared configuration and lists only the methods it
 * allows. On a smartphone it shows a numeric-entry item; otherwise it shows paste and manual entry
 * items. Opening the form hides the parent form, and closing it shows the parent again. The
 * Closing handler turns the selected list item into an install type, which the four Install
 * properties then read. Callers check DialogResult for OK, Cancel or Abort.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace UiSmartphone
{

    internal class InstallToken : Form
    {

        /// <summary>
        /// The cancel menu item is added in the Load handler, so noCancel (or a later CancelEnabled
        /// change) only takes effect if it is set before the form is shown.
        /// </summary>
        internal InstallToken(Form parentForm, bool noCancel)
        {
            this.parentForm = parentForm;
            config = ConfigProvider.Instance;
            if (noCancel == false)
                CancelEnabled = true;

            Width = ClientSize.Width;
            Height = ClientSize.Height;

            InitializeComponent();

            tsfItem.Text = Properties.Resources.INSTALL_tsf;                           
            doneItem.Text = Properties.Resources.G_ok;
            menuItem.Text = Properties.Resources.G_menu;
            cancelItem.Text = Properties.Resources.G_cancel;
            helpItem.Text = Properties.Resources.G_help;
            exitItem.Text = Properties.Resources.G_exit;

            titleLabel.Text = Properties.Resources.INSTALL_new; 
            instrLabel.Text = Properties.Resources.INSTALL_select;
            SizeControls();

            ctkipInstallItem = new ListViewItem(Properties.Resources.INSTALL_web); 
            fileInstallItem = new ListViewItem(Properties.Resources.INSTALL_file);
            // On a smartphone the paste item is never created and stays null, so the item
            // comparisons in the Closing handler simply never match it.
            if (config.IsSmartphone)
                tsfManualInstallItem = new ListViewItem(Properties.Resources.INSTALL_numeric); 
            else
            {
                tsfManualInstallItem = new ListViewItem(Properties.Resources.INSTALL_manual); 
                tsfPasteInstallItem = new ListViewItem(Properties.Resources.INSTALL_paste); 
            }

            // Items are added in a fixed order: download, file, paste, then manual. At least one
            // Allowed flag must be true, or indexing item 0 below throws because the list is
            // empty.
            methodList.Items.Clear();
            if (config.CtkipAllowed == true)
                methodList.Items.Add(ctkipInstallItem);
            if (config.FileAllowed == true)
                methodList.Items.Add(fileInstallItem);
            if (config.TsfAllowed == true)
            {
                if (!config.IsSmartphone)
                    methodList.Items.Add(tsfPasteInstallItem);
                methodList.Items.Add(tsfManualInstallItem);
            }
            methodList.Items[0].Selected = true;
            methodList.Items[0].Focused = true;

            KeyPress += new KeyPressEventHandler(OnKeyPress);
        }

        #region Properties

        internal enum sources { TSF_MANUAL, TSF_PASTE, DOWNLOAD, IMPORT };

        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set { cancelEnabled = value; }
        }
        public bool DownloadInstall
        {
            get
            {
                // installType starts as the enum's first value, TSF_MANUAL, so these properties
                // only mean something once the Closing handler has run.
                if (sources.DOWNLOAD == installType)
                    return true;
                return false;
            }
        }
        public bool ImportInstall
        {
            get
            {
                if (sources.IMPORT == installType)
                    return true;
                return false;
            }
        }
        public bool KeyCodePasteInstall
        {
            get
            {
                if (sources.TSF_PASTE == installType)
                    return true;
                return false;
            }
        }
        public bool KeyCodeTypeInstall
        {
            get
            {
                if (sources.TSF_MANUAL == installType)
                    return true;
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Lays out the controls from the current form width. For a width of 176, the logo and
        /// labels become 172 wide, the list becomes 176 - 22 = 154 (integer division by 8), and the
        /// single column becomes 149 so it fits inside the list.
        /// </summary>
        private void SizeControls()
        {
            Int32 width = Width;

            logoBox.Image = LogoGetter.Instance.Logo;
            logoBox.Size = new Size(width - 4, 26);
            titleLabel.Size = new Size(width - 4, 20);
            instrLabel.Size = new Size(width - 4, 20);
            methodList.Width = width - (width / 8);
            columnHeader.Width = methodList.Width - 5;
        }

        private void OnKeyPress(
            object sender,
            KeyPressEventArgs e)
        {
            //catch Escape key
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            mainMenu1 = new System.Windows.Forms.MainMenu();
            doneItem = new System.Windows.Forms.MenuItem();
            menuItem = new System.Windows.Forms.MenuItem();
            menuItemAbout = new System.Windows.Forms.MenuItem();
            helpItem = new System.Windows.Forms.MenuItem();
            exitItem = new System.Windows.Forms.MenuItem();
            cancelItem = new System.Windows.Forms.MenuItem();
            tsfItem = new System.Windows.Forms.MenuItem();
            logoBox = new System.Windows.Forms.PictureBox();
            instrLabel = new System.Windows.Forms.Label();
            titleLabel = new System.Windows.Forms.Label();
            methodList = new System.Windows.Forms.ListView();
            columnHeader = new System.Windows.Forms.ColumnHeader();

            //main menu
            this.mainMenu1.MenuItems.Add(this.doneItem);
            this.mainMenu1.MenuItems.Add(this.menuItem);

            this.doneItem.Text = "OK";
            this.doneItem.Click += new System.EventHandler(doneItem_Click);

            this.menuItem.MenuItems.Add(menuItemAbout);
            this.menuItem.MenuItems.Add(helpItem);
            this.menuItem.MenuItems.Add(exitItem);
            this.menuItem.Text = "Menu";
            this.menuItemAbout.Text = "About DraneRix";
            this.menuItemAbout.Click += new System.EventHandler(menuItemAbout_Click);
            this.helpItem.Text = "Help";
            this.helpItem.Click += new System.EventHandler(helpItem_Click);
            this.exitItem.Text = "Exit";
            this.exitItem.Click += new System.EventHandler(exitItem_Click);

            this.cancelItem.Text = "Cancel";
            cancelItem.Click += new System.EventHandler(cancelItem_Click);

            this.tsfItem.Text = "Use TSF";

            //
            // logoBox
            //
            this.logoBox.Location = new System.Drawing.Point(4, 0);
            this.logoBox.Size = new System.Drawing.Size(236, 26);
            //
            // instrLabel
            //
            this.instrLabel.BackColor = System.Drawing.Color.Transparent;
            this.instrLabel.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Regular);
            this.instrLabel.Location = new System.Drawing.Point(4, 54);
            this.instrLabel.Size = new System.Drawing.Size(169, 24);
            this.instrLabel.Text = "Select installation method:";
            //
            // titleLabel
            //
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(4, 30);
            this.titleLabel.Size = new System.Drawing.Size(182, 20);
            this.titleLabel.Text = "Install New Token";

            // 
            // methodList
            // 
            this.methodList.Columns.Add(this.columnHeader);
            this.methodList.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Bold);
            this.methodList.FullRowSelect = true;
            this.methodList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.methodList.Location = new System.Drawing.Point(4, 81);
            this.methodList.Size = new System.Drawing.Size(153, 84);
            this.methodList.View = System.Windows.Forms.View.Details;
            this.methodList.ItemActivate += new System.EventHandler(doneItem_Click);
            // 
            // columnHeader
            // 
            this.columnHeader.Text = "";
            this.columnHeader.Width = 60;

            // 
            // InstallToken
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(logoBox);

            this.Controls.Add(instrLabel);

            this.Controls.Add(titleLabel);

            this.Controls.Add(methodList);
 
            this.Menu = mainMenu1;

            this.Text = "DraneRix";
            this.Resize += new System.EventHandler(InstallToken_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(InstallToken_Closing);
            this.GotFocus += new System.EventHandler(InstallToken_GotFocus);
            // The list holds the focus, so the form sees Escape only ahead of it.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(InstallToken_KeyDown);
            this.Load += new System.EventHandler(InstallToken_Load);
        }

        /// <summary>
        /// Also wired to the list's ItemActivate event, so activating an item accepts it just as OK
        /// does.
        /// </summary>
        void doneItem_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        void helpItem_Click(object sender, EventArgs e)
        {
            HelpRunner.HelpContents();
        }

        void cancelItem_Click(object sender, EventArgs e)
        {
            // When cancelling is disabled, the click does nothing and the dialog stays open.
            if (CancelEnabled == true)
            {
                TokenWorker worker = new TokenWorker();
                this.DialogResult = DialogResult.Cancel;
                // Returns Abort instead of Cancel when the worker's count is exactly 1 and demo
                // mode is off, so the caller can handle that case separately.
                if (worker.getTknCount() == 1 && ConfigProvider.Instance.DemoEnabled == false)
                {
                    this.DialogResult = DialogResult.Abort;
                }
                Close();
            }
        }

        void InstallToken_KeyDown(object sender, KeyEventArgs e)
        {
            // Leaves every key unhandled so the form's key preview does not stop keys from
            // reaching the focused list.
            e.Handled = false;
        }

        void exitItem_Click(object sender, EventArgs e)
        {
            Killer.KillProg();
        }

        void InstallToken_GotFocus(object sender, EventArgs e)
        {
            // Passes the form's focus on to the list so keypad navigation and selection work right
            // away.
            methodList.Focus();
        }

        void InstallToken_Load(object sender, EventArgs e)
        {
            if (parentForm != null)
                parentForm.Hide();

            if (cancelEnabled == true)
            {
                menuItem.MenuItems.Add(cancelItem);
            }

            Cursor.Current = Cursors.Default;
        }

        void InstallToken_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shows a wait cursor for whatever the caller does next. The Load handler of the next
            // form resets it to the default.
            Cursor.Current = Cursors.WaitCursor;

            // Maps the selected item to an install type, using reference comparison with the
            // stored items. The file item falls through to IMPORT, and when nothing is selected
            // the result defaults to TSF_MANUAL.
            if (methodList.SelectedIndices.Count > 0)
            {
                ListViewItem item = methodList.Items[methodList.SelectedIndices[0]];
                if (item == tsfManualInstallItem)
                    installType = sources.TSF_MANUAL;
                else if (item == tsfPasteInstallItem)
                    installType = sources.TSF_PASTE;
                else if (item == ctkipInstallItem)
                    installType = sources.DOWNLOAD;
                else
                    installType = sources.IMPORT;
            }
            else
                installType = sources.TSF_MANUAL;

            if (parentForm != null)
                parentForm.Show();
        }

        void InstallToken_Resize(object sender, EventArgs e)
        {
            SizeControls();
        }

        void menuItemAbout_Click(object sender, System.EventArgs e)
        {
            // The About box is modal and is disposed as soon as it closes. Focus then goes back to
            // the list and the form is raised in front again.
            Cursor.Current = Cursors.WaitCursor;
            Form aboutBox = new AboutBox(this);
            aboutBox.ShowDialog();
            aboutBox.Dispose();
            methodList.Focus();
            BringToFront();
        }

        #endregion

        #region Other Objects

        private ConfigProvider config;
        private PictureBox logoBox;
        private Label instrLabel;
        private Label titleLabel;

        MenuItem doneItem, tsfItem, menuItem, cancelItem, helpItem;
        sources installType;
        private ListView methodList;
        private MainMenu mainMenu1;
        private ListViewItem ctkipInstallItem, fileInstallItem, tsfPasteInstallItem, tsfManualInstallItem;
        private MenuItem exitItem;
        private bool cancelEnabled;
        private MenuItem menuItemAbout;
        private ColumnHeader columnHeader;
        private Form parentForm;

        #endregion
    }
}
