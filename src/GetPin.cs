/*
 * Asks for the active token's PIN and reports the outcome only through DialogResult, setting
 * State.Instance.CurrentForm first when another screen must follow. Each showing runs Load, which
 * hides the parent, shows the current token name, empties the box, rebuilds the token submenu and
 * subscribes to CurrentToken's token change. Closing shows the parent again and drops that
 * subscription, so a token switch while the screen is up closes it as No. OK does not check the
 * PIN itself; PinValidate is left to the caller.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

namespace UiSmartphone
{
    /// <summary>
    /// PIN screen for the current token; the caller reads DialogResult: OK to check Pin, No to
    /// redisplay, Retry to switch to State.Instance.CurrentForm, Abort to exit.
    /// </summary>
    class GetPin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox pinBox;
        private System.Windows.Forms.Label instructionLabel;
        private System.Windows.Forms.Label noPinLabel;
        private System.Windows.Forms.Label tokenNameLabel;
        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.MainMenu mainMenu1;
        private MenuItem okMenu;
        private MenuItem menu;
        private MenuItem tokenMenu;
        private MenuItem manageTkns;
        private MenuItem InstallTkn;
        private MenuItem help;
        private MenuItem helpContents;
        private MenuItem helpAbout;
        private MenuItem exitItem;
        private CurrentToken currTkn;
        private ConfigProvider config;
        private TokenWorker worker;
        /// <summary>
        /// May be null, as in the tests; Load and Closing check it before hiding or showing it.
        /// </summary>
        private Form parentForm;

        internal GetPin(Form parentForm)
        {
            this.parentForm = parentForm;
            worker = new TokenWorker();
            config = ConfigProvider.Instance;
            currTkn = CurrentToken.Instance;
            InitializeComponent();
            logoBox.Image = LogoGetter.Instance.Logo;
            instructionLabel.Text = Properties.Resources.GPin_enter;
            noPinLabel.Text = Properties.Resources.GPin_0000;
            tokenNameLabel.Width = this.ClientSize.Width - 4;
            this.Load += new EventHandler(GetPin_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(GetPin_Closing);
            this.KeyPress += new KeyPressEventHandler(OnKeyPress);
            // Escape closes as No whether the form or the box gets the key; Enter counts only
            // while the PIN box has focus.
            pinBox.KeyPress += new KeyPressEventHandler(OnKeyPress);
        }

        public string Pin
        {
            // Trimmed, so surrounding spaces do not fail PinValidate; the box's MaxLength of 8
            // already caps what can be typed.
            get { return pinBox.Text.Trim(); }
        }

        /// <summary>
        /// A PIN is 4 to 8 digits; anything else shows the PIN error and is refused.
        /// </summary>
        public bool PinValidate()
        {
            // Anchored, so the whole trimmed text must be digits: "1234" and "12345678" pass,
            // while "123", "12a4" and an empty box fail.
            if (Regex.IsMatch(Pin, @"^[0-9]{4,8}$"))
                return true;
            MessageBox.Show(Properties.Resources.GPin_error, Properties.Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            return false;
        }

        void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.No;
                this.Close();
            }
            if (e.KeyChar == '\r' && pinBox.Focused)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Raised by CurrentToken only between Load and Closing, while this screen is subscribed;
        /// No asks the caller to show the screen again.
        /// </summary>
        void Instance_TokenChange(object sender)
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        void GetPin_Load(object sender, EventArgs e)
        {
            if (parentForm != null) parentForm.Hide();
            // Subscribed while shown, as closing unsubscribes.
            currTkn.TokenChange += new ActiveTokenChangedHandler(Instance_TokenChange);
            // The token list and the active token may have changed since the last showing.
            tokenNameLabel.Text = CurrentToken.Instance.Name;
            pinBox.Text = "";
            // The menu is taken off the form while its first submenu is replaced, then put back,
            // so the form shows the rebuilt token list; the new submenu goes to index 0 to stay
            // ahead of the management, install, help and exit items.
            this.Menu = null;
            menu.MenuItems.Remove(tokenMenu);
            tokenMenu = new TokenMenuFactory().getTknMenu();
            menu.MenuItems.Add(0, tokenMenu);
            this.Menu = mainMenu1;
            pinBox.Focus();
            Cursor.Current = Cursors.Default;
        }

        void GetPin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (parentForm != null)
                parentForm.Show();
            // A fresh delegate removes the earlier one because delegates compare by target and
            // method; when a menu handler has already unsubscribed, this removal finds nothing and
            // does nothing.
            currTkn.TokenChange -= new ActiveTokenChangedHandler(Instance_TokenChange);
        }

        /// <summary>
        /// Reads config and worker to decide which menu items exist, so both must be set before
        /// this runs, as the constructor does; the token submenu built here is replaced on every
        /// Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.okMenu = new System.Windows.Forms.MenuItem();
            this.menu = new System.Windows.Forms.MenuItem();
            this.tokenMenu = new TokenMenuFactory().getTknMenu();
            this.manageTkns = new System.Windows.Forms.MenuItem();
            this.InstallTkn = new System.Windows.Forms.MenuItem();
            this.help = new System.Windows.Forms.MenuItem();
            this.helpContents = new System.Windows.Forms.MenuItem();
            this.helpAbout = new System.Windows.Forms.MenuItem();
            this.exitItem = new System.Windows.Forms.MenuItem();
            this.pinBox = new System.Windows.Forms.TextBox();
            this.instructionLabel = new System.Windows.Forms.Label();
            this.noPinLabel = new System.Windows.Forms.Label();
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.tokenNameLabel = new System.Windows.Forms.Label();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.okMenu);
            this.mainMenu1.MenuItems.Add(this.menu);
            // 
            // okMenu
            // 
            this.okMenu.Text = Properties.Resources.G_ok;
            this.okMenu.Click += new System.EventHandler(this.okMenu_Click);
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.tokenMenu);
            // In demo mode with exactly one token, management is hidden, as on the password
            // screen.
            if (!config.DemoEnabled || worker.getTknCount() != 1)
                this.menu.MenuItems.Add(this.manageTkns);
            if (this.config.InstallAllowed)
                this.menu.MenuItems.Add(this.InstallTkn);
            this.menu.MenuItems.Add(this.help);
            this.menu.MenuItems.Add(this.exitItem);
            this.menu.Text = Properties.Resources.G_menu;
            // 
            // manageTkns
            // 
            this.manageTkns.Text = Properties.Resources.G_manage;
            this.manageTkns.Click += new System.EventHandler(this.manageTkns_Click);
            // 
            // InstallTkn
            // 
            this.InstallTkn.Text = Properties.Resources.G_install;
            this.InstallTkn.Click += new System.EventHandler(this.InstallTkn_Click);
            // 
            // help
            // 
            this.help.MenuItems.Add(this.helpContents);
            this.help.MenuItems.Add(this.helpAbout);
            this.help.Text = Properties.Resources.G_help;
            // 
            // helpContents
            // 
            this.helpContents.Text = Properties.Resources.G_helpContents;
            this.helpContents.Click += new System.EventHandler(this.helpContents_Click);
            // 
            // helpAbout
            // 
            this.helpAbout.Text = Properties.Resources.G_about;
            this.helpAbout.Click += new System.EventHandler(this.helpAbout_Click);
            // 
            // exitItem
            // 
            this.exitItem.Text = Properties.Resources.G_exit;
            this.exitItem.Click += new System.EventHandler(this.exitItem_Click);
            // 
            // pinBox
            // 
            this.pinBox.MaxLength = 8;
            this.pinBox.PasswordChar = '*';
            this.pinBox.Location = new System.Drawing.Point(4, 78);
            this.pinBox.Size = new System.Drawing.Size(169, 24);
            // 
            // instructionLabel
            // 
            this.instructionLabel.Location = new System.Drawing.Point(4, 54);
            this.instructionLabel.Size = new System.Drawing.Size(169, 20);
            // 
            // noPinLabel
            // 
            this.noPinLabel.Location = new System.Drawing.Point(4, 108);
            this.noPinLabel.Size = new System.Drawing.Size(169, 40);
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(4, 0);
            this.logoBox.Size = new System.Drawing.Size(169, 26);
            // 
            // tokenNameLabel
            // 
            this.tokenNameLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.tokenNameLabel.Location = new System.Drawing.Point(3, 30);
            this.tokenNameLabel.Size = new System.Drawing.Size(169, 20);
            // 
            // GetPin
            // 
            this.Text = "LanveNex";
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.logoBox);
            this.Controls.Add(this.tokenNameLabel);
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.pinBox);
            this.Controls.Add(this.noPinLabel);
            this.Menu = this.mainMenu1;
        }

        void okMenu_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        void manageTkns_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            currTkn.TokenChange -= new ActiveTokenChangedHandler(Instance_TokenChange);
            State.Instance.CurrentForm = new Management();
            this.DialogResult = DialogResult.Retry;
            this.Close();
        }

        void InstallTkn_Click(object sender, EventArgs e)
        {
            // Unsubscribed first, so the installer's token change does not close this form as No.
            currTkn.TokenChange -= new ActiveTokenChangedHandler(Instance_TokenChange);
            TokenInstaller installer = new TokenInstaller(this);
            installer.EnableCancel = true;
            // Only ABORT from the installer becomes Abort; every other result hands over to the
            // code screen through Retry.
            if (installer.StartInstall() == TokenInstaller.installReturn.ABORT)
            {
                this.DialogResult = DialogResult.Abort;
            }
            else
            {
                State.Instance.CurrentForm = new ShowPasscode();
                this.DialogResult = DialogResult.Retry;
            }
            this.Close();
        }

        void helpContents_Click(object sender, EventArgs e)
        {
            HelpRunner.HelpContents();
        }

        void helpAbout_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            Form aboutBox = new AboutBox(this);
            aboutBox.ShowDialog();
            aboutBox.Dispose();
            this.pinBox.Focus();
        }

        void exitItem_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }
    }
}
