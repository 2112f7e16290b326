/*
 * Shows a modal passphrase screen for the active token and reports the user's choice through
 * DialogResult. Enter or the OK soft key gives OK, Escape or a change of active token gives No,
 * and Exit or an aborted install gives Abort. Managing tokens, or an install that ends in success,
 * cancel or fail, queues the next screen in State.Instance.CurrentForm and gives Retry. The parent
 * form is hidden while this screen is up and shown again on closing. Callers read the trimmed text
 * through Passphrase and can check it with the static ValidatePwd.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;


namespace UiSmartphone
{
    class GetPassword : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox passphraseBox;
        private System.Windows.Forms.Label instructionLabel;
        private MenuItem okMenu;
        private MenuItem menu;
        private MenuItem manageTkns;
        private MenuItem InstallTkn;
        private PictureBox logoBox;
        private MenuItem help;
        private MenuItem helpContents;
        private MenuItem helpAbout;
        private MenuItem tokenMenu;
        private MenuItem showPwd;
        private MenuItem exitItem;
        private Label tokenNameLabel;
        private CurrentToken currTkn;
        /// <summary>
        /// Set while RegenerateMenu runs, so a nested call returns at once instead of rebuilding a
        /// half-built menu.
        /// </summary>
        private bool amRegenerating;
        private ConfigProvider config;
        private TokenWorker worker;
        /// <summary>
        /// May be null; both the hide on load and the show on closing check for that.
        /// </summary>
        private Form parentForm;
        private MainMenu mainMenu1;
        internal GetPassword(Form parentForm)
        {
            this.parentForm = parentForm;
            worker = new TokenWorker();
            config = ConfigProvider.Instance;
            // InitializeComponent reads config.InstallAllowed, so config must be assigned before
            // this call.
            InitializeComponent();
            amRegenerating = false;
            instructionLabel.Text = Properties.Resources.G_password;
            logoBox.Image = LogoGetter.Instance.Logo;
            currTkn = CurrentToken.Instance;
            passphraseBox.Focus();
            this.Load += new EventHandler(GetPassword_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GetPassword_Closing);
            tokenNameLabel.Text = currTkn.Name;
            tokenNameLabel.Font = new Font("Tahoma", 9, FontStyle.Bold);
            okMenu.Text = Properties.Resources.G_ok;
            menu.Text = Properties.Resources.G_menu;
            manageTkns.Text = Properties.Resources.G_manage;
            InstallTkn.Text = Properties.Resources.G_install;
            help.Text = Properties.Resources.G_help;
            helpContents.Text = Properties.Resources.G_helpContents;
            helpAbout.Text = Properties.Resources.G_about;
            showPwd.Text = Properties.Resources.GP_Show;
            exitItem.Text = Properties.Resources.G_exit;
            // Overrides the designer width of 117 to span the form; with the designer client width
            // of 176 this gives 172.
            tokenNameLabel.Width = this.ClientSize.Width - 4;
            // Any change of active token closes this screen, since the name label and menu would
            // be stale; closing unsubscribes.
            currTkn.TokenChange += new ActiveTokenChangedHandler(Instance_TokenChange);
            // The flag is cleared when the rebuild ends, so GetPassword_Load rebuilds the menu
            // again rather than skipping it.
            this.RegenerateMenu();
            showPwd.Checked = false;
            // Both the form and the text box route keys here, so Escape works wherever focus is,
            // while Enter counts only in the box.
            this.KeyPress += new KeyPressEventHandler(this.OnKeyPress);
            passphraseBox.KeyPress += new KeyPressEventHandler(this.OnKeyPress);
        }
        /// <summary>
        /// Handled is set so the closing key is not also passed on to the control.
        /// </summary>
        void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.No;
                this.Close();
            }
            if (e.KeyChar == '\r' && passphraseBox.Focused)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }

        }
        /// <summary>
        /// Closes with No, so the caller does not treat this close as an entered passphrase.
        /// </summary>
        void Instance_TokenChange(object sender)
        {
            Cursor.Current = Cursors.WaitCursor;
            this.DialogResult = DialogResult.No;
            this.Close();
        }



        void GetPassword_Load(object sender, EventArgs e)
        {
            // The parent is hidden while this screen is up and shown again in
            // GetPassword_Closing.
            if(parentForm != null) parentForm.Hide();
            this.RegenerateMenu();
            // Clears any wait cursor that was left set before this screen appeared.
            Cursor.Current = Cursors.Default; 
        }
        /// <summary>
        /// Builds new menu items instead of editing the designer-built ones, and attaches the Click
        /// handlers to the new instances. Menu is detached first and set again only when the whole
        /// tree is built. The Tokens submenu comes from TokenMenuFactory.
        /// </summary>
        void RegenerateMenu()
        {
            if (amRegenerating) return;
            amRegenerating = true;
            this.Menu = null;
            TokenMenuFactory tMenuFact = new TokenMenuFactory();
            mainMenu1 = new System.Windows.Forms.MainMenu();
            okMenu = new System.Windows.Forms.MenuItem();
            menu = new System.Windows.Forms.MenuItem();
            tokenMenu = tMenuFact.getTknMenu();
            showPwd = new System.Windows.Forms.MenuItem();
            manageTkns = new System.Windows.Forms.MenuItem();
            InstallTkn = new System.Windows.Forms.MenuItem();
            help = new System.Windows.Forms.MenuItem();
            helpContents = new System.Windows.Forms.MenuItem();
            helpAbout = new System.Windows.Forms.MenuItem();
            exitItem = new System.Windows.Forms.MenuItem();
            mainMenu1.MenuItems.Add(this.okMenu);
            mainMenu1.MenuItems.Add(this.menu);
            okMenu.Text = Properties.Resources.G_ok;
            okMenu.Click += new EventHandler(okMenu_Click);
            menu.MenuItems.Add(this.tokenMenu);
            menu.MenuItems.Add(this.showPwd);
            // Manage is left out only when demo mode is on and exactly one token exists; a demo
            // setup with two tokens still shows it.
            if(!config.DemoEnabled || worker.getTknCount() != 1)
                menu.MenuItems.Add(this.manageTkns);
            if (this.config.InstallAllowed)
                menu.MenuItems.Add(this.InstallTkn); 
            menu.MenuItems.Add(this.help);
            menu.MenuItems.Add(this.exitItem);
            menu.Text = Properties.Resources.G_menu;
            showPwd.Text = Properties.Resources.GP_Show;
            showPwd.Click += new EventHandler(showPwd_Click);
            manageTkns.Text = Properties.Resources.G_manage;
            manageTkns.Click += new EventHandler(manageTkns_Click);
            InstallTkn.Text = Properties.Resources.G_install;
            InstallTkn.Click += new EventHandler(InstallTkn_Click);
            help.MenuItems.Add(this.helpContents);
            help.MenuItems.Add(this.helpAbout);
            help.Text = Properties.Resources.G_help;
            helpContents.Text = Properties.Resources.G_helpContents;
            helpContents.Click += new EventHandler(helpContents_Click);
            helpAbout.Text = Properties.Resources.G_about;
            helpAbout.Click += new EventHandler(helpAbout_Click);
            exitItem.Text = Properties.Resources.G_exit;
            exitItem.Click += new EventHandler(exitItem_Click);
            // The check mark follows the box's actual masking, because showPwd_Click may have
            // swapped the box before this rebuild.
            if (this.passphraseBox.PasswordChar != '*')
            {
                this.showPwd.Checked = true;
            }
            else
            {
                this.showPwd.Checked = false;
            }
            this.Menu = mainMenu1;
            amRegenerating = false;
        }

        public string Passphrase
        {
            get
            {
                // Leading and trailing spaces are dropped; an empty box gives an empty string.
                return passphraseBox.Text.Trim();
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.okMenu = new System.Windows.Forms.MenuItem();
            this.menu = new System.Windows.Forms.MenuItem();
            this.tokenMenu = new System.Windows.Forms.MenuItem();
            this.showPwd = new System.Windows.Forms.MenuItem();
            this.manageTkns = new System.Windows.Forms.MenuItem();
            this.InstallTkn = new System.Windows.Forms.MenuItem();
            this.help = new System.Windows.Forms.MenuItem();
            this.helpContents = new System.Windows.Forms.MenuItem();
            this.helpAbout = new System.Windows.Forms.MenuItem();
            this.exitItem = new System.Windows.Forms.MenuItem();
            this.passphraseBox = new System.Windows.Forms.TextBox();
            this.instructionLabel = new System.Windows.Forms.Label();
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
            this.okMenu.Text = "OK";
            this.okMenu.Click += new System.EventHandler(this.okMenu_Click);
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.tokenMenu);
            this.menu.MenuItems.Add(this.showPwd);
            this.menu.MenuItems.Add(this.manageTkns);
            if(this.config.InstallAllowed)
                this.menu.MenuItems.Add(this.InstallTkn);
            this.menu.MenuItems.Add(this.help);
            this.menu.MenuItems.Add(this.exitItem);
            this.menu.Text = "Menu";
            // 
            // tokenMenu
            // 
            this.tokenMenu.Text = "";
            // 
            // showPwd
            // 
            this.showPwd.Text = "Show Password";
            this.showPwd.Click += new System.EventHandler(this.showPwd_Click);
            this.showPwd.Checked = false;
            // 
            // manageTkns
            // 
            this.manageTkns.Text = "Manage Tokens...";
            this.manageTkns.Click += new System.EventHandler(this.manageTkns_Click);
            // 
            // InstallTkn
            // 
            this.InstallTkn.Text = "Install New Token...";
            this.InstallTkn.Click += new System.EventHandler(this.InstallTkn_Click);
            // 
            // help
            // 
            this.help.MenuItems.Add(this.helpContents);
            this.help.MenuItems.Add(this.helpAbout);
            this.help.Text = "Help";
            // 
            // helpContents
            // 
            this.helpContents.Text = "Contents...";
            this.helpContents.Click += new System.EventHandler(this.helpContents_Click);
            // 
            // helpAbout
            // 
            this.helpAbout.Text = "About Kestrel SecureID";
            this.helpAbout.Click += new System.EventHandler(this.helpAbout_Click);
            // 
            // exitItem
            // 
            this.exitItem.Text = "Exit";
            this.exitItem.Click += new System.EventHandler(this.exitItem_Click);
            // 
            // passphraseBox
            // 
            this.passphraseBox.MaxLength = 20;
            this.passphraseBox.PasswordChar = '*';
            this.passphraseBox.Size = new System.Drawing.Size(169, 24);
            this.passphraseBox.Location = new System.Drawing.Point(4, 78);
            // 
            // instructionLabel
            // 
            this.instructionLabel.Location = new System.Drawing.Point(4, 54);
            this.instructionLabel.Size = new System.Drawing.Size(234, 20);
            this.instructionLabel.Text = "instructionLabel";
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(4, 0);
            this.logoBox.Size = new System.Drawing.Size(234, 26);
            // 
            // tokenNameLabel
            // 
            this.tokenNameLabel.Location = new System.Drawing.Point(3, 30);
            this.tokenNameLabel.Size = new System.Drawing.Size(117, 20);
            this.tokenNameLabel.Text = "TokenName";
            // 
            // GetPassword
            // 
            this.Text = "Kestrel LanveNex";
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.logoBox);
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.passphraseBox);
            this.Controls.Add(this.tokenNameLabel);
            this.Menu = this.mainMenu1;

        }
        /// <summary>
        /// Toggles masking by building a replacement box that copies the location, size, max length
        /// and text. If the old box was unmasked, the new one gets '*'. Otherwise the new box keeps
        /// the default PasswordChar and shows its text. The old box is removed and disposed.
        /// </summary>
        void showPwd_Click(object sender, EventArgs e)
        {
            TextBox tempPwdBox = new TextBox();
            this.Controls.Remove(passphraseBox);
            tempPwdBox.Location = passphraseBox.Location;
            tempPwdBox.Size = passphraseBox.Size;
            tempPwdBox.MaxLength = passphraseBox.MaxLength;
            tempPwdBox.Text = passphraseBox.Text;
            if (this.passphraseBox.PasswordChar != '*')
            {
                this.showPwd.Checked = false;
                tempPwdBox.PasswordChar = '*';
            }
            else
            {
                this.showPwd.Checked = true;
            }
            tempPwdBox.ReadOnly = false;
            passphraseBox.Dispose();
            passphraseBox = tempPwdBox;
            this.Controls.Add(this.passphraseBox);
            // Handlers do not carry over to the new box, so OnKeyPress is attached again to keep
            // Enter and Escape working.
            this.passphraseBox.KeyPress += new KeyPressEventHandler(this.OnKeyPress);
            passphraseBox.Visible = true;
            passphraseBox.Focus();
            passphraseBox.Update();
            
        }

        /// <summary>
        /// The pattern check runs first, so a malformed entry never reaches the token test. Each
        /// failing check shows its own error box, so a false result always comes after exactly one
        /// message.
        /// </summary>
        public static bool ValidatePwd(String pwd)
        {
            if (ValidatePasswordText(pwd))
                if (TestPassword(pwd))
                    return true;
            return false;
        }

        public static bool ValidatePasswordText(String pwd)
        {
            // Accepts 1 to 20 word or whitespace characters, in line with the box's MaxLength of
            // 20. For example, "my pass 1" passes, while "p@ss" and "" fail.
            Match m = Regex.Match(pwd, @"^[\w\s]{1,20}$");
            if (!m.Success)
            {
                MessageBox.Show(Properties.Resources.PASSWORD_requirement, Properties.Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Asks the CurrentToken singleton to test the text and shows an error when the test fails.
        /// </summary>
        static private bool TestPassword(String pwd)
        {
            CurrentToken ct = CurrentToken.Instance;
            if (ct.TestPassphrase(pwd))
                return true;
            MessageBox.Show("Incorrect password", Properties.Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            return false;
        }

        /// <summary>
        /// For SUCCESS, CANCEL or FAIL, this queues ShowPasscode and closes with Retry. ABORT
        /// closes with Abort. Any other result keeps the screen open and subscribes again.
        /// </summary>
        void InstallTkn_Click(object sender, EventArgs e)
        {
            // Unsubscribes so a token change during the install does not close this screen through
            // Instance_TokenChange. Removing a new delegate instance works because delegates
            // compare equal by target and method.
            currTkn.TokenChange -= new ActiveTokenChangedHandler(Instance_TokenChange);
            TokenInstaller installer = new TokenInstaller(this);
            installer.EnableCancel = true;
            switch (installer.StartInstall())
            {
                case TokenInstaller.installReturn.SUCCESS:
                case TokenInstaller.installReturn.CANCEL:
                case TokenInstaller.installReturn.FAIL:
                    Cursor.Current = Cursors.WaitCursor;
                    State.Instance.CurrentForm = new ShowPasscode();
                    this.DialogResult = DialogResult.Retry;
                    this.Close();
                    break;
                case TokenInstaller.installReturn.ABORT:
                    this.DialogResult = DialogResult.Abort;
                    this.Close();
                    break;
                default:
                    currTkn.TokenChange += new ActiveTokenChangedHandler(Instance_TokenChange);
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes before closing so this handler cannot fire while the queued Management
        /// screen takes over.
        /// </summary>
        void manageTkns_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            currTkn.TokenChange -= new ActiveTokenChangedHandler(Instance_TokenChange);
            State.Instance.CurrentForm = new Management();
            this.DialogResult = DialogResult.Retry;
            this.Close();
        }
        void helpAbout_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Shown modally and disposed right after; then this form is brought forward and focus
            // goes back to the box.
            Form aboutBox = new AboutBox(this);
            aboutBox.ShowDialog();
            aboutBox.Dispose();
            this.BringToFront();
            this.passphraseBox.Enabled = true;
            this.passphraseBox.Focus();
        }
        void helpContents_Click(object sender, EventArgs e)
        {
            HelpRunner.HelpContents();
        }
        void exitItem_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }
        void okMenu_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Unsubscribing here stops the singleton CurrentToken from keeping a reference to this
        /// closed form and calling its handler.
        /// </summary>
        void GetPassword_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (parentForm != null)
                parentForm.Show();
            currTkn.TokenChange -= new ActiveTokenChangedHandler(Instance_TokenChange);
            
        }
    }
}
