/*
 * Shows the license text in a read-only box and records whether the user accepted it. The Accept
 * and Reject items both close the dialog with DialogResult.OK, so callers must read AcceptClicked
 * rather than the dialog result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace UiSmartphone
{
    internal class ShowLicense : Form
    {
        internal ShowLicense()
        {
            InitializeComponent();
            Width = ClientSize.Width;
            Height = ClientSize.Height;

            readLabel.Text = Properties.Resources.LIC_read;
            accepted = false;
            acceptMenu.Text = Properties.Resources.LIC_accept;
            rejectMenu.Text = Properties.Resources.LIC_reject;
            // Stretches the box to the form width and to the height left below it. With a form of
            // 176 by 180 and a box ending at 177, its height changes by 180 - 177 - 4 = -1, giving
            // 71.
            licenseBox.Width = Width - 8;
            licenseBox.Height += (Height - licenseBox.Bottom - 4);
            readLabel.Width = Width - 4;
            titleLabel.Width = Width - 4;
            licenseBox.Text = Properties.Resources.License;
            licenseBox.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Properties

        public bool AcceptClicked
        {
            get { return accepted; }
        }
        #endregion

        #region Windows Form Designer generated code
        void InitializeComponent()
        {
            readLabel = new Label();
            licenseBox = new TextBox();
            titleLabel = new Label();

            mainMenu1 = new System.Windows.Forms.MainMenu();
            acceptMenu = new System.Windows.Forms.MenuItem();
            rejectMenu = new System.Windows.Forms.MenuItem();

            //
            // readLabel
            //
            readLabel.Font = new Font("Nina", 10F, FontStyle.Regular);
            readLabel.Location = new Point(4, 24);
            readLabel.Size = new Size(169, 76);
            readLabel.Text = "Please read the license agreement below. To use the application, you must accept the agreement.";

            //
            // licenseBox
            //
            licenseBox.Location = new Point(4, 105);
            licenseBox.Multiline = true;
            licenseBox.ReadOnly = true;
            licenseBox.Size = new Size(169, 72);
            licenseBox.Text = "license text goes here";
            licenseBox.KeyPress += new KeyPressEventHandler(licenseBox_KeyPress);
            //
            // titleLabel
            //
            titleLabel.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            titleLabel.Location = new Point(4, 0);
            titleLabel.Size = new Size(169, 20);
            titleLabel.Text = "License Agreement";
            titleLabel.TextAlign = ContentAlignment.TopCenter;       

            //
            // mainMenu1
            //
            this.mainMenu1.MenuItems.Add(this.acceptMenu);
            this.mainMenu1.MenuItems.Add(this.rejectMenu);
            //
            // acceptMenu
            //
            this.acceptMenu.Text = "Accept";
            this.acceptMenu.Click += new System.EventHandler(acceptMenu_Click);
            //
            // rejectMenu
            //
            this.rejectMenu.Text = "Reject";
            rejectMenu.Click += new System.EventHandler(rejectMenu_Click);
            //
            // ShowLicense
            //
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(titleLabel);
            this.Controls.Add(readLabel);
            this.Controls.Add(licenseBox);
            this.Menu = mainMenu1;

            this.Text = "DraneRix";
            this.Load += new System.EventHandler(ShowLicense_Load);
        }

        void acceptMenu_Click(object sender, EventArgs e)
        {
            accepted = true;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Rejecting also returns OK; only the accepted flag tells it apart from Accept.
        /// </summary>
        void rejectMenu_Click(object sender, EventArgs e)
        {
            accepted = false;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        void ShowLicense_Load(object sender, EventArgs e)
        {
            licenseBox.Refresh();
        }

        /// <summary>
        /// Repaints the read-only box after each key press inside it.
        /// </summary>
        void licenseBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            licenseBox.Refresh();
        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem acceptMenu;
        public System.Windows.Forms.MenuItem rejectMenu;
        private Label titleLabel;

        bool accepted;
        private Label readLabel;
        private TextBox licenseBox;
    }
}
