/*
 * Shows a form that asks for an activation code and a download URL, checks both when the form
 * tries to close, and keeps it open until they pass or the user cancels. The constructor fills in
 * texts from resources, the URL from the configuration and the logo, and hides the URL row when a
 * URL is already set. OK, Enter in the URL box and Cancel all close the form, so every close path
 * runs through Download_Closing. That handler runs validateEntries unless entriesValid is already
 * true, and it shows the parent form again once the close is allowed. Choosing Change URL brings
 * back the URL row and rebuilds the menu without that item.
 */
using System;
using System.Text.RegularExpressions;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace UiSmartphone
{
    /// <summary>
    /// Summary description for Download.
    /// </summary>
    internal class Download : System.Windows.Forms.Form
    {
        internal Download( Form parentForm )
        {
            this.parentForm = parentForm;
            
            // The configuration must be set before InitializeComponent, because
            // InitializeComponent reads config.IsSmartphone to pick the menu items.
            config = ConfigProvider.Instance;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            int deviceWidth = this.Width;
            titleLabel.Text = Properties.Resources.DL_title;
            titleLabel.Size = new Size( deviceWidth - 4, 20 );
            titleLabel.Font = new Font( "Tahoma", 11, FontStyle.Bold );
            
            urlLabel.Text = Properties.Resources.DL_enterurl;
            urlLabel.Size = new Size( deviceWidth - 4, 20 );
           
            urlBox.Text = config.ctkipURL;
            // Boxes take seven eighths of the form width, so a form 176 pixels wide gets boxes 176
            // - 22 = 154 pixels wide.
            urlBox.Size = new Size( deviceWidth - ( deviceWidth / 8 ), 20 );


            actCodeLabel.Text = Properties.Resources.DL_activation;
            actCodeLabel.Size = new Size( deviceWidth - ( deviceWidth / 8 ), 20 );

            actCodeBox.Text = UiSmartphone.Properties.Resources.G_codebox;
            actCodeBox.Size = new Size( deviceWidth - ( deviceWidth / 8 ), 20 );
            InputMode.SetInputMode( actCodeBox, InputMode.InputType.Numbers );

            logoBox.Image = LogoGetter.Instance.Logo;
            logoBox.Size = new Size( deviceWidth - 4, 26 );

            menuItem.Text = Properties.Resources.G_menu;
            pasteItem.Text = Properties.Resources.G_paste;
            helpItems.Text = Properties.Resources.G_help;
            doneItem.Text = Properties.Resources.G_ok;
            helpContents.Text = Properties.Resources.G_helpContents;
            helpAbout.Text = Properties.Resources.G_about;
            cancelItem.Text = Properties.Resources.G_cancel;
            editURLItem.Text = Properties.Resources.DL_change;


            if ( urlBox.Text.Length > 8 )
            {
                urlBox.Hide();
                urlLabel.Hide();
            }
            else
            {
                removeEditItem();
            }

            // Puts the caret at the end of the URL text, with nothing selected.
            urlBox.Select( urlBox.Text.Length, 0 );
            actCodeBox.Focus();
            entriesValid = false;
       
            // Every close goes through this handler, which is where the entries are checked.
            this.Closing += new CancelEventHandler( Download_Closing );

            this.actCodeBox.KeyDown += new KeyEventHandler( actCode_KeyDown );
            this.urlBox.KeyDown += new KeyEventHandler( url_KeyDown );
        }


        /// <summary>
        /// When entriesValid is false, the entries are checked. A failed check cancels the close
        /// and leaves the form open with the error already shown. When the close goes ahead, the
        /// parent form hidden in Download_Load is shown again.
        /// </summary>
        void Download_Closing( object sender, CancelEventArgs e )
        {
            if ( !this.entriesValid )
            {                
                if ( !validateEntries() )
                {
                    this.entriesValid = false;
                    e.Cancel = true;
                }
                else
                {
                    this.entriesValid = true;
                    e.Cancel = false;
                    if ( parentForm != null )
                    {
                        parentForm.Show();
                    }
                }
            }
            else
            {
                if ( parentForm != null )
                {
                    parentForm.Show();
                }
            }
        }


        // Clean up any resources being used.
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }


        #region Public Methods


        /// <summary>
        /// Reads and writes the activation code box directly. A value read after the form closes
        /// has been trimmed by validateEntries, unless Cancel skipped the check.
        /// </summary>
        public string ActivationCode
        {
            get { return actCodeBox.Text; }
            set { actCodeBox.Text = value; }
        }

        /// <summary>
        /// Reads and writes the URL box directly. After a successful check, the value is trimmed
        /// and its scheme is lowercase.
        /// </summary>
        public string ctkipURL
        {
            get { return urlBox.Text; }
            set { urlBox.Text = value; }
        }

        #endregion // Public Methods

 
  
        #region Windows UI elements.


        // Required method for Designer support - do not modify the contents of this method with the code editor.
        private void InitializeComponent()
        {
            mainMenu1 = new System.Windows.Forms.MainMenu();
            doneItem = new System.Windows.Forms.MenuItem();
            menuItem = new System.Windows.Forms.MenuItem();
            pasteItem = new System.Windows.Forms.MenuItem();
            helpItems = new System.Windows.Forms.MenuItem();
            helpContents = new System.Windows.Forms.MenuItem();
            helpAbout = new System.Windows.Forms.MenuItem();
            cancelItem = new System.Windows.Forms.MenuItem();
            editURLItem = new System.Windows.Forms.MenuItem();
            actCodeLabel = new System.Windows.Forms.Label();
            urlLabel = new System.Windows.Forms.Label();
            urlBox = new System.Windows.Forms.TextBox();
            actCodeBox = new System.Windows.Forms.TextBox();
            logoBox = new System.Windows.Forms.PictureBox();
            titleLabel = new System.Windows.Forms.Label();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add( this.doneItem );
            this.mainMenu1.MenuItems.Add( this.menuItem );
            // 
            // doneItem
            // 
            this.doneItem.Text = "OK";
            this.doneItem.Click += new System.EventHandler( this.doneItem_Click );
            // 
            // menuItem
            // 
            if ( config.IsSmartphone )
            {
                this.menuItem.MenuItems.Add( this.helpItems );
                this.menuItem.MenuItems.Add( this.cancelItem );
                this.menuItem.MenuItems.Add( this.editURLItem );
            }
            else
            {
                this.menuItem.MenuItems.Add( this.pasteItem );
                this.menuItem.MenuItems.Add( this.helpItems );
                this.menuItem.MenuItems.Add( this.cancelItem );
                this.menuItem.MenuItems.Add( this.editURLItem );
            }
            this.menuItem.Text = "Menu";
            // 
            // pasteItem
            // 
            this.pasteItem.Text = "Paste";
            this.pasteItem.Click += new System.EventHandler( this.pasteItem_Click );
            // 
            // helpItems
            // 
            this.helpItems.MenuItems.Add( this.helpContents );
            this.helpItems.MenuItems.Add( this.helpAbout );
            this.helpItems.Text = "Help";
            // 
            // helpContents
            // 
            this.helpContents.Text = "Help Contents...";
            this.helpContents.Click += new System.EventHandler( this.helpContents_Click );
            // 
            // helpAbout
            // 
            this.helpAbout.Text = "About Token Authenticator...";
            this.helpAbout.Click += new System.EventHandler( this.helpAbout_Click );
            // 
            // cancelItem
            // 
            this.cancelItem.Text = "Cancel";
            this.cancelItem.Click += new System.EventHandler( this.cancelItem_Click );
            // 
            // editURLItem
            // 
            this.editURLItem.Text = "Change URL";
            this.editURLItem.Click += new System.EventHandler( this.editURLItem_Click );
            // 
            // actCodeLabel
            // 
            this.actCodeLabel.Location = new System.Drawing.Point( 4, 54 );
            this.actCodeLabel.Size = new System.Drawing.Size( 234, 20 );
            this.actCodeLabel.Text = "label1";
            // 
            // urlLabel
            // 
            this.urlLabel.Location = new System.Drawing.Point( 2, 102 );
            this.urlLabel.Size = new System.Drawing.Size( 235, 20 );
            this.urlLabel.Text = "label2";
            // 
            // urlBox
            // 
            this.urlBox.Location = new System.Drawing.Point( 3, 126 );
            this.urlBox.MaxLength = 1024;
            this.urlBox.Size = new System.Drawing.Size( 234, 21 );
            this.urlBox.Text = "urlBox";
            // 
            // actCodeBox
            // 
            this.actCodeBox.Location = new System.Drawing.Point( 3, 78 );
            this.actCodeBox.MaxLength = 25;
            this.actCodeBox.Size = new System.Drawing.Size( 234, 21 );
            this.actCodeBox.Text = "actCodeBox";
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point( 4, 0 );
            this.logoBox.Size = new System.Drawing.Size( 233, 26 );
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point( 4, 30 );
            this.titleLabel.Size = new System.Drawing.Size( 232, 20 );
            this.titleLabel.Text = "Download Token";
            // 
            // Download
            // 
            this.ClientSize = new System.Drawing.Size( 176, 180 );
            this.Controls.Add( this.titleLabel );
            this.Controls.Add( this.logoBox );
            this.Controls.Add( this.actCodeBox );
            this.Controls.Add( this.urlBox );
            this.Controls.Add( this.urlLabel );
            this.Controls.Add( this.actCodeLabel );
            this.Menu = this.mainMenu1;
            this.Text = "Token Authenticator";
            this.Load += new System.EventHandler( this.Download_Load );

        }


        /// <summary>
        /// Close is called here only when entriesValid is already true. Otherwise the DialogResult
        /// set above is the only step this handler takes toward closing.
        /// </summary>
        private void doneItem_Click( object sender, System.EventArgs e )
        {
            this.DialogResult = DialogResult.OK;
            if ( entriesValid )
            {
                this.Close();
            }
        }


        /// <summary>
        /// Verify that all fields are statisfactory.
        /// </summary>
        /// <returns>true if fields are valid, false otherwise</returns>
        private bool validateEntries()
        {
            // Trimming writes back into the boxes, so the caller later reads the cleaned values.
            actCodeBox.Text = actCodeBox.Text.Trim();
            urlBox.Text = urlBox.Text.Trim();

            MakeUrlFrontLowercase();

            // Check activation code first
            if ( actCodeBox.Text.Length == 0 )
            {
                showError( "Activation code is blank." );
                actCodeBox.Focus();
                return false;
            }
            else
            {
                // Accepts 1 to 25 ASCII letters or digits and nothing else, which matches the
                // box's MaxLength of 25. For example, "AB12" passes and "AB-12" fails.
                Regex actCodeRegex = new Regex( @"^[0-9A-Za-z]{1,25}$" );
                if ( !actCodeRegex.IsMatch( actCodeBox.Text ) )
                {
                    showError( "Activation code must be between 1 and 25 alphanumeric characters." );
                    actCodeBox.Focus();
                    return false;
                }
            }

            // Verify url starts with appropriate prefix and is not nuked
            if ( urlBox.Text.Length == 0 )
            {
                showError( "Download URL is blank." );
                urlBox.Focus();
                return false;
            }
            else
            {
                string lowerUrl = urlBox.Text.ToLower();
                if ( !lowerUrl.StartsWith( "http://" ) && !lowerUrl.StartsWith( "https://" ) )
                {
                    showError( "Download URL must start with http:// or https://" );
                    urlBox.Focus();
                    return false;
                }
                else
                {
                    if ( ( lowerUrl.StartsWith( "http://" ) ) && ( lowerUrl.Length == 7 ) )
                    {
                        showError( "Download URL is not valid." );
                        urlBox.Focus();
                        return false;
                    }
                    if ( ( lowerUrl.StartsWith( "https://" ) ) && ( lowerUrl.Length == 8 ) )
                    {
                        showError( "Download URL is not valid." );
                        urlBox.Focus();
                        return false;
                    }
                }
            }

            return true;
        }


        // We don't want mixed case combinations in the scheme prefix (such as http:// or https://),
        // so we'll ensure that the prefix is all lowercase.
        private void MakeUrlFrontLowercase()
        {
            if ( urlBox.Text.IndexOf( "://" ) > 0 )
            {
                string prefix = urlBox.Text.Substring( 0, urlBox.Text.IndexOf( "//" ) );
                string suffix = urlBox.Text.Substring( urlBox.Text.IndexOf( "//" ) );

                prefix = prefix.ToLower();
                urlBox.Text = prefix + suffix;
            }
        }


        /// <summary>
        /// Message box error popup.
        /// </summary>
        private void showError( string err )
        {
            // Shows a modal warning box with one OK button, so the caller's Focus call runs after
            // the user dismisses it.
            MessageBox.Show( err, "Download Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1 );
        }


        private void pasteItem_Click( object sender, System.EventArgs e )
        {
            // With neither box focused, the pasted text goes into the URL box.
            if ( !this.urlBox.Focused && !this.actCodeBox.Focused )
            {
                this.urlBox.Focus();
            }

            // The native handle of the focused control is captured after any focus change above
            // and passed to the clipboard read.
            IntPtr focused = Win32.GetFocus();

            // Only handle the case where there's something to paste into.
            if ( Clipboard.IsClipboardTextAvailable() )
            {
                if ( urlBox.Focused )
                {
                    // The clipboard text replaces the whole content of the box instead of being
                    // inserted at the caret.
                    urlBox.Text = Clipboard.GetClipboardText( focused );
                }
                else if ( actCodeBox.Focused )
                {
                    actCodeBox.Text = Clipboard.GetClipboardText( focused );
                }
            }
        }


        private void helpContents_Click( object sender, EventArgs e )
        {
            HelpRunner.HelpContents();
        }


        private void helpAbout_Click( object sender, System.EventArgs e )
        {
            Cursor.Current = Cursors.WaitCursor;
            // Opened modally and disposed as soon as it closes.
            Form aboutBox = new AboutBox( this );
            aboutBox.ShowDialog();
            aboutBox.Dispose();
        }


        private void cancelItem_Click( object sender, System.EventArgs e )
        {
            Cursor.Current = Cursors.WaitCursor;
            // Setting entriesValid to true makes Download_Closing skip the check, so Cancel always
            // closes the form and shows the parent again.
            entriesValid = true;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }


        private void editURLItem_Click( object sender, System.EventArgs e )
        {
            // Brings back the URL row hidden by the constructor and then drops the now-useless
            // Change URL item from the menu.
            urlLabel.Show();
            urlBox.Show();
            removeEditItem();
        }


        private void removeEditItem()
        {
            // Builds a new menu and new items instead of editing the old ones. The fields now
            // point to these new objects, and editURLItem is not added to this menu.
            mainMenu1 = new System.Windows.Forms.MainMenu();
            doneItem = new System.Windows.Forms.MenuItem();
            menuItem = new System.Windows.Forms.MenuItem();
            pasteItem = new System.Windows.Forms.MenuItem();
            helpItems = new System.Windows.Forms.MenuItem();
            helpContents = new System.Windows.Forms.MenuItem();
            helpAbout = new System.Windows.Forms.MenuItem();
            cancelItem = new System.Windows.Forms.MenuItem();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add( this.doneItem );
            this.mainMenu1.MenuItems.Add( this.menuItem );
            // 
            // doneItem
            // 
            this.doneItem.Text = "OK";
            this.doneItem.Click += new System.EventHandler( this.doneItem_Click );
            // 
            // menuItem
            // 
            if ( config.IsSmartphone )
            {
                // Matches the layout in InitializeComponent without Change URL: smartphones get no
                // Paste item.
                this.menuItem.MenuItems.Add( this.helpItems );
                this.menuItem.MenuItems.Add( this.cancelItem );
            }
            else
            {
                this.menuItem.MenuItems.Add( this.pasteItem );
                this.menuItem.MenuItems.Add( this.helpItems );
                this.menuItem.MenuItems.Add( this.cancelItem );
            }
            this.menuItem.Text = "Menu";
            // 
            // pasteItem
            // 
            this.pasteItem.Text = "Paste";
            this.pasteItem.Click += new System.EventHandler( this.pasteItem_Click );
            // 
            // helpItems
            // 
            this.helpItems.MenuItems.Add( this.helpContents );
            this.helpItems.MenuItems.Add( this.helpAbout );
            this.helpItems.Text = "Help";
            // 
            // helpContents
            // 
            this.helpContents.Text = "Help Contents...";
            this.helpContents.Click += new System.EventHandler( this.helpContents_Click );
            // 
            // helpAbout
            // 
            this.helpAbout.Text = "About Token Authenticator...";
            this.helpAbout.Click += new System.EventHandler( this.helpAbout_Click );
            // 
            // cancelItem
            // 
            this.cancelItem.Text = "Cancel";
            this.cancelItem.Click += new System.EventHandler( this.cancelItem_Click ); 
            // The new menu only appears once it is assigned to the form, and the resource texts
            // are applied after that to replace the fixed English defaults set above.
            this.Menu = this.mainMenu1;
            menuItem.Text = Properties.Resources.G_menu;
            pasteItem.Text = Properties.Resources.G_paste;
            helpItems.Text = Properties.Resources.G_help;
            doneItem.Text = Properties.Resources.G_ok;
            helpContents.Text = Properties.Resources.G_helpContents;
            helpAbout.Text = Properties.Resources.G_about;
            cancelItem.Text = Properties.Resources.G_cancel;
            
        }


        private void Download_Load( object sender, EventArgs e )
        {
            // Make sure our parent window is hidden while this window is active.
            if ( parentForm != null )
            {
                // The parent stays hidden until Download_Closing lets the form close.
                parentForm.Hide();
            }

            // Clears any wait cursor left over from opening this form.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }


        private void actCode_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.KeyCode == Keys.Enter )
            {
                // Marked as handled so the key is not processed further. Enter moves from the code
                // box to the URL box.
                e.Handled = true;
                urlBox.Focus();
            }
        }

        private void url_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.KeyCode == Keys.Enter )
            {
                e.Handled = true;
                // Enter in the URL box closes the form with OK, and Download_Closing still checks
                // the entries and can keep the form open.
                DialogResult = DialogResult.OK;
                Close();
            }
        }


        #endregion // Windows UI elements



        #region Private Member Variables

        private Label actCodeLabel;
        private Label urlLabel;
        private TextBox urlBox;
        private TextBox actCodeBox;

        /// <summary>
        /// Gives the starting URL and whether the device is a smartphone, which decides whether the
        /// menu includes Paste.
        /// </summary>
        private ConfigProvider config;

        private PictureBox logoBox;
        private Label titleLabel;
        private MenuItem menuItem;
        private MenuItem pasteItem;
        private MenuItem helpItems;
        private MenuItem doneItem;
        private MenuItem helpContents;
        private MenuItem helpAbout;
        private MenuItem cancelItem;

        /// <summary>
        /// True means the next close skips the check. It is set by Cancel and after a successful
        /// check, and it starts as false.
        /// </summary>
        private bool entriesValid;
        /// <summary>
        /// Present in the menu only until removeEditItem rebuilds the menu without it.
        /// </summary>
        private MenuItem editURLItem;

        /// <summary>
        /// Can be null. It is hidden on load and shown again whenever a close goes ahead.
        /// </summary>
        private Form parentForm;
        private MainMenu mainMenu1;

        #endregion // Private Member Variables
    }
}
