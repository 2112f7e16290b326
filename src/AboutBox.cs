/*
 * Shows an about screen whose label texts and logo come from resources and the logo provider. The
 * parent form is hidden while the screen loads and shown again when it closes. The More item asks
 * the token library for the device ID and displays it in a message box, and OK or Escape close the
 * screen.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using UiSmartphone.Properties;

using System.Security.Cryptography;

namespace UiSmartphone
{
    class AboutBox : Form
    {
        private PictureBox logoBox;
        private Label copyrightLabel;
        private Label line3Label;
        private Label line2Label;
        private Label line1Label;
        private MainMenu mainMenu1;
        private MenuItem doneMenu;
        private Label line4Label;
        private Form parentForm;
        private MenuItem moreItem;

        #region defaultMethods
        internal AboutBox(Form parentForm)
        {
            this.parentForm = parentForm;
            this.InitializeComponent();
            // Read after InitializeComponent so the logo can be sized to the form; a form 176
            // pixels wide gives a 172-pixel logo starting at x 4.
            int formWidth = this.Width;
            // These resource strings replace the placeholder texts set in InitializeComponent, so
            // the assignments must come after that call.
            this.line1Label.Text = Resources.ABOUT_about;
            this.line2Label.Text = Resources.ABOUT_platform;
            this.line3Label.Text = Resources.ABOUT_build;
            this.line4Label.Text = Resources.ABOUT_rights;
            this.copyrightLabel.Text = Resources.ABOUT_copright;
            this.logoBox.Image = LogoGetter.Instance.Logo;
            this.logoBox.Size = new Size(formWidth - 4, 26);
            this.doneMenu.Text = Resources.G_ok;
            this.KeyPress += new KeyPressEventHandler(OnKeyPress); 
        }
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape is treated here the same as cancelling the dialog.
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.copyrightLabel = new System.Windows.Forms.Label();
            this.line3Label = new System.Windows.Forms.Label();
            this.line2Label = new System.Windows.Forms.Label();
            this.line1Label = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.doneMenu = new System.Windows.Forms.MenuItem();
            this.line4Label = new System.Windows.Forms.Label();
            this.moreItem = new System.Windows.Forms.MenuItem();
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(4, 0);
            this.logoBox.Size = new System.Drawing.Size(234, 26);
            // 
            // copyrightLabel
            // 
            this.copyrightLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.copyrightLabel.Location = new System.Drawing.Point(4, 116);
            this.copyrightLabel.Size = new System.Drawing.Size(169, 40);
            this.copyrightLabel.Text = "Copyright © 2007 Northwind Labs";
            // 
            // line3Label
            // 
            this.line3Label.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.line3Label.Location = new System.Drawing.Point(4, 96);
            this.line3Label.Size = new System.Drawing.Size(234, 20);
            this.line3Label.Text = "Version: 2.2.0.0";
            // 
            // line2Label
            // 
            this.line2Label.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.line2Label.Location = new System.Drawing.Point(4, 50);
            this.line2Label.Size = new System.Drawing.Size(169, 46);
            this.line2Label.Text = "DraneRix Token 2.2 for Windows Mobile ™";
            // 
            // line1Label
            // 
            this.line1Label.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.line1Label.Location = new System.Drawing.Point(3, 30);
            this.line1Label.Size = new System.Drawing.Size(234, 20);
            this.line1Label.Text = "About DraneRix";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.doneMenu);
            this.mainMenu1.MenuItems.Add(moreItem);
            // 
            // doneMenu
            // 
            this.doneMenu.Text = "OK";
            this.doneMenu.Click += new System.EventHandler(this.doneMenu_Click);
            // 
            // line4Label
            // 
            this.line4Label.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.line4Label.Location = new System.Drawing.Point(3, 156);
            this.line4Label.Size = new System.Drawing.Size(168, 24);
            this.line4Label.Text = "All Rights Reserved.";

            this.moreItem.Text = "More";
            this.moreItem.Click += new EventHandler(moreItem_Click);
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.line4Label);
            this.Controls.Add(this.line1Label);
            this.Controls.Add(this.line2Label);
            this.Controls.Add(this.line3Label);
            this.Controls.Add(this.copyrightLabel);
            this.Controls.Add(this.logoBox);
            this.Menu = this.mainMenu1;
            this.Text = "DraneRix";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AboutBox_Closing);
            this.Load += new System.EventHandler(this.AboutBox_Load);



        }
        #endregion

        private void doneMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AboutBox_Load(object sender, EventArgs e)
        {
            // The parent stays hidden only while this form is up, and AboutBox_Closing shows it
            // again; a null parent skips both steps.
            if (this.parentForm != null)
                this.parentForm.Hide();
            Cursor.Current = Cursors.Default;
        }

        private void AboutBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.parentForm != null)
                this.parentForm.Show();
        }

        private void moreItem_Click(object sender, EventArgs e)
        {
            // The device-ID call is given a builder reserved for 256 characters, and its text is
            // shown as returned.
            StringBuilder buffer = new StringBuilder(256);
            SecIDWrapper.SecIDLib.SecIDAPI_GetDeviceId(buffer);
            MessageBox.Show(buffer.ToString(),"Device ID");
        }
    }
}
