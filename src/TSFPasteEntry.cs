/*
 * Lets the user type or paste up to 81 characters of a numeric code into one multiline box, and
 * TSFString reads and writes that box directly. As with the manual entry form, Load hides the
 * parent form and Closing shows it again. Enter or OK closes with OK, and Escape or Cancel closes
 * with Cancel. The Paste menu item replaces the box text with clipboard text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace UiSmartphone
{
    class TSFPasteEntry : Form
    {
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox TSFEntrybox;
        private System.Windows.Forms.MenuItem menu;
        private System.Windows.Forms.MenuItem paste;
        private System.Windows.Forms.MenuItem clearAll;
        private System.Windows.Forms.MenuItem helpContents;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.MenuItem OKMenu;
        private System.Windows.Forms.MenuItem cancelItem;
        Form parentForm;
        private System.Windows.Forms.MainMenu mainMenu1;

        internal TSFPasteEntry(Form parentForm)
        {
            this.parentForm = parentForm;

            InitializeComponent();

            titleLabel.Text = UiSmartphone.Properties.Resources.G_numeric;
            descriptionLabel.Text = UiSmartphone.Properties.Resources.TSF_code;
            // The box starts with the G_codebox resource text, so TSFString returns that text if
            // the caller sets nothing and the user confirms without editing.
            TSFEntrybox.Text = UiSmartphone.Properties.Resources.G_codebox;

            logoBox.Image = LogoGetter.Instance.Logo;
            TSFEntrybox.Focus();
            menu.Text = UiSmartphone.Properties.Resources.G_menu;
            paste.Text = UiSmartphone.Properties.Resources.G_paste;
            clearAll.Text = UiSmartphone.Properties.Resources.G_clear;
            OKMenu.Text = UiSmartphone.Properties.Resources.G_ok;
            helpContents.Text = UiSmartphone.Properties.Resources.G_help;
            cancelItem.Text = UiSmartphone.Properties.Resources.G_cancel;

            // For a form 176 pixels wide, the labels and logo get 172 pixels and the box gets 176
            // − 22 = 154.
            int width = this.Width - 4;
            descriptionLabel.Width = width;
            TSFEntrybox.Width = this.Width - this.Width / 8;
            titleLabel.Width = width;
            logoBox.Width = width;

            InputMode.SetInputMode(TSFEntrybox, InputMode.InputType.Numbers);

            this.Closing += new System.ComponentModel.CancelEventHandler(TSF_Closing);

            TSFEntrybox.Refresh();
            
            TSFEntrybox.KeyDown += new KeyEventHandler(TSFEntrybox_KeyDown);

            // The entry box holds the focus, so the form sees Escape only ahead of it.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(OnKeyPress);
        }

        /// <summary>
        /// We assume the user would like to behave at this point, and the enter key is like hitting the OK Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TSFEntrybox_KeyDown(object sender, KeyEventArgs e)
        {
           //If the enter key is pressed, we assume the user is done and we give off ok as our response
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// The setter writes straight into the box, so unlike the manual entry form it takes effect
        /// before or after Load.
        /// </summary>
        public string TSFString
        {
            get
            {
                return TSFEntrybox.Text;
            }
            set
            {
                TSFEntrybox.Text = value;
            }
        }

        private void TSF_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (parentForm != null)
            {
                parentForm.Show();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.OKMenu = new System.Windows.Forms.MenuItem();
            this.menu = new System.Windows.Forms.MenuItem();
            this.paste = new System.Windows.Forms.MenuItem();
            this.clearAll = new System.Windows.Forms.MenuItem();
            this.helpContents = new System.Windows.Forms.MenuItem();
            this.cancelItem = new System.Windows.Forms.MenuItem();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.TSFEntrybox = new System.Windows.Forms.TextBox();
            this.titleLabel = new System.Windows.Forms.Label();
            this.logoBox = new System.Windows.Forms.PictureBox();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.OKMenu);
            this.mainMenu1.MenuItems.Add(this.menu);
            // 
            // OKMenu
            // 
            this.OKMenu.Text = "OK";
            this.OKMenu.Click += new System.EventHandler(this.ok_Click);
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.paste);
            this.menu.MenuItems.Add(this.clearAll);
            this.menu.MenuItems.Add(this.helpContents);
            this.menu.MenuItems.Add(this.cancelItem);
            this.menu.Text = "Menu";
            // 
            // paste
            // 
            this.paste.Text = "Paste";
            this.paste.Click += new System.EventHandler(this.paste_Click);
            // 
            // clearAll
            // 
            this.clearAll.Text = "Clear All";
            this.clearAll.Click += new System.EventHandler(this.clearAll_Click);
            // 
            // helpContents
            // 
            this.helpContents.Text = "Help";
            this.helpContents.Click += new System.EventHandler(this.helpContents_Click);
            // 
            // cancelItem
            // 
            this.cancelItem.Text = "Cancel";
            this.cancelItem.Click += new System.EventHandler(this.cancelItem_Click);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.descriptionLabel.Location = new System.Drawing.Point(4, 54);
            this.descriptionLabel.Size = new System.Drawing.Size(172, 38);
            this.descriptionLabel.Text = "Paste the numbers in the entry field.";
            // 
            // TSFEntrybox
            // 
            this.TSFEntrybox.Location = new System.Drawing.Point(4, 95);
            this.TSFEntrybox.MaxLength = 81;
            this.TSFEntrybox.Multiline = true;
            this.TSFEntrybox.Size = new System.Drawing.Size(169, 43);
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(4, 30);
            this.titleLabel.Size = new System.Drawing.Size(126, 23);
            this.titleLabel.Text = "Numeric Input";
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(4, 0);
            this.logoBox.Size = new System.Drawing.Size(234, 26);
            // 
            // TSFPasteEntry
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.logoBox);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.TSFEntrybox);
            this.Controls.Add(this.descriptionLabel);
            this.Menu = this.mainMenu1;
            this.Text = "EVREREN LanveNex";
            this.Load += new System.EventHandler(this.TSFPasteEntry_Load);

        }

        #endregion

        private void ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void helpContents_Click(object sender, EventArgs e)
        {
            HelpRunner.HelpContents();
        }

        /// <summary>
        /// TSFEntrybox is the only TextBox among the form's own controls, so this empties just that
        /// box.
        /// </summary>
        private void clearAll_Click(object sender, EventArgs e)
        {
            foreach (Control con in this.Controls)
            {
                if (con is TextBox)
                {
                    con.Text = "";
                }
            }
        }

        /// <summary>
        /// Focus moves to the box first so that GetFocus returns the box's window handle, which is
        /// then passed to GetClipboardText. Pasted text replaces the whole box content rather than
        /// being inserted at the caret.
        /// </summary>
        private void paste_Click(object sender, EventArgs e)
        {
            this.TSFEntrybox.Focus();
            System.IntPtr hwndControl = Win32.GetFocus();
            if (Clipboard.IsClipboardTextAvailable())
            {
                this.TSFEntrybox.Text = Clipboard.GetClipboardText(hwndControl);
            }
        }

        private void cancelItem_Click(object sender, EventArgs e)
        {
            // The wait cursor is set before closing with Cancel and is not reset by this form.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Wired up in InitializeComponent rather than the constructor; it hides the parent once
        /// the dialog loads and restores the default cursor.
        /// </summary>
        private void TSFPasteEntry_Load(object sender, EventArgs e)
        {
            if (parentForm != null)
            {
                parentForm.Hide();
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }
    }
}
