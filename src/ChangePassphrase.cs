/*
 * Sets the current token's password: a check box turns password entry on or off, and two masked
 * boxes take the new password and its confirmation. The check box starts ticked when the token
 * already has a password, and Prompt_CheckStateChanged leaves the boxes and the Show Password item
 * usable only while it is ticked. OK, or Enter in the confirmation box, closes with an OK result
 * once the trimmed entries match and are either both empty or 1 to 20 word or space characters.
 * The caller then reads NewPass, ConfirmPass and PromptChecked. The opening form is hidden on load
 * and shown again on close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using UiSmartphone.Properties;

namespace UiSmartphone
{
	internal class ChangePassphrase : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem doneItem;
		private System.Windows.Forms.MenuItem menuItem;
		private System.Windows.Forms.MenuItem cancelItem;
		private System.Windows.Forms.MenuItem helpItem;
		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Label tknNameLabel;
		/// <summary>
		/// Its state decides whether the password boxes and the Show Password item can be used; see
		/// Prompt_CheckStateChanged.
		/// </summary>
		private System.Windows.Forms.CheckBox Prompt;
		private System.Windows.Forms.PictureBox logo;
		private System.Windows.Forms.Label newPass;
		private System.Windows.Forms.Label confirmNew;
		private System.Windows.Forms.TextBox newPassBox;
		private System.Windows.Forms.TextBox confirmNewBox;
		/// <summary>
		/// Hidden on load and shown on close without a null check, so this dialog needs a non-null
		/// parent.
		/// </summary>
		private System.Windows.Forms.Form parentForm;
		private System.Windows.Forms.MenuItem menuItemShowPassword;
		private System.Windows.Forms.MainMenu mainMenu1;

		internal ChangePassphrase(System.Windows.Forms.Form parentForm)
		{
			this.parentForm = parentForm;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Width = this.ClientSize.Width - 2;
			this.Height = this.ClientSize.Height - 2;
			int newWidth = this.ClientSize.Width - 4;
		
			CurrentToken tkn = CurrentToken.Instance;


			this.newPass.Text = Resources.CP_newPass;
			this.newPass.Width = newWidth;
			this.newPassBox.Text = "";
			this.confirmNew.Text = Resources.CP_confirmPass;
			this.confirmNewBox.Text = "";
			this.tknNameLabel.Text = tkn.Name;
			this.tknNameLabel.Width = newWidth;
			this.Prompt.Size = new Size(newWidth, 20);
			this.Prompt.Text = Resources.CP_prompt;

			doneItem.Text = Resources.G_ok;
			menuItem.Text = Resources.G_menu;
			cancelItem.Text = Resources.G_cancel;
			helpItem.Text = Resources.G_helpContents;

			if (tkn.Password != "")
			{
				this.Prompt.Checked = true;	
			}

			this.logo.Image = LogoGetter.Instance.Logo;
			this.menuItemShowPassword.Checked = false;
			if (CurrentToken.Instance.HasPassword)
			{
				this.Prompt.Checked = true;	
			}
			// Setting Checked to true above fires CheckStateChanged on its own, but when Checked
			// stays false no event fires, so this call applies the unticked state to the boxes and
			// the menu item.
			this.Prompt_CheckStateChanged(this, null);
			this.Prompt.Focus();
			
			// The check box and password boxes hold the focus, so the form sees Escape only ahead
			// of them.
			this.KeyPreview = true;
			this.KeyPress += new KeyPressEventHandler(OnKeyPress);
			newPassBox.KeyPress += new KeyPressEventHandler(newPassBox_KeyPress);
			confirmNewBox.KeyPress += new KeyPressEventHandler(confirmNewBox_KeyPress);
		}

		private void confirmNewBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)Keys.Enter)
			{
				// Enter in the confirmation box acts as the OK item and runs the same checks.
				doneItem_Click(sender, e);	
			}			
		}

		private void newPassBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)Keys.Enter)
			{
				this.confirmNewBox.Focus();
				e.Handled = true;
			}			
		}


		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)Keys.Escape)
			{
				e.Handled = true;
				cancelItem_Click(sender, e);
			}
		}


		/// <summary>
		/// Both properties trim, so leading and trailing spaces are ignored in the match and
		/// pattern checks: " abc " and "abc" count as equal.
		/// </summary>
		public string NewPass
		{
			get { return this.newPassBox.Text.Trim(); }
		}
		public string ConfirmPass
		{
			get { return this.confirmNewBox.Text.Trim(); }
		}
		public bool PromptChecked
		{
			get { return this.Prompt.Checked; }
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.doneItem = new System.Windows.Forms.MenuItem();
			this.menuItem = new System.Windows.Forms.MenuItem();
			this.menuItemShowPassword = new System.Windows.Forms.MenuItem();
			this.cancelItem = new System.Windows.Forms.MenuItem();
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.Prompt = new System.Windows.Forms.CheckBox();
			this.newPassBox = new System.Windows.Forms.TextBox();
			this.confirmNewBox = new System.Windows.Forms.TextBox();
			this.newPass = new System.Windows.Forms.Label();
			this.confirmNew = new System.Windows.Forms.Label();
			this.logo = new System.Windows.Forms.PictureBox();
			this.tknNameLabel = new System.Windows.Forms.Label();


			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.doneItem);
			this.mainMenu1.MenuItems.Add(this.menuItem);
			// 
			// doneItem
			// 
			this.doneItem.Text = "OK";
			this.doneItem.Click += new System.EventHandler(this.doneItem_Click);
			// 
			// menuItem
			// 
			this.menuItem.MenuItems.Add(this.menuItemShowPassword);
			this.menuItem.MenuItems.Add(this.cancelItem);
			this.menuItem.MenuItems.Add(this.helpItem);
			this.menuItem.Text = "Menu";
			this.menuItemShowPassword.Text = "Show Password";
			this.menuItemShowPassword.Click += new EventHandler(menuItemShowPassword_Click);
			this.cancelItem.Text = "Cancel";
			this.cancelItem.Click += new System.EventHandler(this.cancelItem_Click);
			this.helpItem.Text = "Help";
			this.helpItem.Click += new System.EventHandler(this.helpItem_Click);
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.Add(this.tknNameLabel);
			this.mainPanel.Controls.Add(this.logo);
			this.mainPanel.Controls.Add(this.confirmNew);
			this.mainPanel.Controls.Add(this.newPass);
			this.mainPanel.Controls.Add(this.newPassBox);
			this.mainPanel.Controls.Add(this.confirmNewBox);
			this.mainPanel.Controls.Add(this.Prompt);
			this.mainPanel.Location = new System.Drawing.Point(0, 0);
			this.mainPanel.Size = new System.Drawing.Size(240, 244);
			// 
			// Prompt
			// 
			this.Prompt.Location = new System.Drawing.Point(3, 53);
			this.Prompt.Size = new System.Drawing.Size(153, 20);
			this.Prompt.Text = "Prompt for Password";
			this.Prompt.CheckStateChanged += new EventHandler(Prompt_CheckStateChanged);
			// 
			// newPassBox
			// 
			this.newPassBox.Location = new System.Drawing.Point(3, 99);
			this.newPassBox.MaxLength = 20;
			this.newPassBox.PasswordChar = '*';
			this.newPassBox.Size = new System.Drawing.Size(153, 24);
			this.newPassBox.Text = "12345678901234567890";
			// 
			// confirmNewBox
			// 
			this.confirmNewBox.Location = new System.Drawing.Point(3, 148);
			this.confirmNewBox.MaxLength = 20;
			this.confirmNewBox.PasswordChar = '*';
			this.confirmNewBox.Size = new System.Drawing.Size(153, 24);
			this.confirmNewBox.Text = "01234567890123456789";
			// 
			// newPass
			// 
			this.newPass.Location = new System.Drawing.Point(3, 76);
			this.newPass.Size = new System.Drawing.Size(153, 20);
			this.newPass.Text = "Enter new password:";
			// 
			// confirmNew
			// 
			this.confirmNew.Location = new System.Drawing.Point(3, 126);
			this.confirmNew.Size = new System.Drawing.Size(153, 20);
			this.confirmNew.Text = "Retype password:";
			// 
			// logo
			// 
			this.logo.Location = new System.Drawing.Point(3, 0);
			this.logo.Size = new System.Drawing.Size(231, 26);
			// 
			// tknNameLabel
			// 
			this.tknNameLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.tknNameLabel.Location = new System.Drawing.Point(3, 30);
			this.tknNameLabel.Size = new System.Drawing.Size(230, 20);
			this.tknNameLabel.Text = "TokenName";
			// 
			// ChangePassphrase
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.mainPanel);
			this.Menu = this.mainMenu1;
			this.Text = "EVREREN LanveNex";
			this.Closing += new CancelEventHandler(ChangePassphrase_Closing);
			this.Load += new EventHandler(ChangePassphrase_Load);

		}


		private void doneItem_Click(object sender, System.EventArgs e)
		{
            // check passphrase same in both boxes.
			if (this.NewPass != this.ConfirmPass)
			{
                // Retry keeps the dialog open with both entries as typed; Cancel closes it with a
                // Cancel result without clearing the boxes.
                DialogResult retDialogResult = MessageBox.Show("New Password and confirmation do not match.", "Password Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                if (retDialogResult == DialogResult.Retry)
                {
                    return;
                }
                else
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
			}

            // After the match check the entries are equal, so this is the case of nothing entered.
            // That includes an unticked check box, since unticking clears both boxes. The dialog
            // closes with OK and empty strings.
            if ((this.NewPass.Length == 0) && (this.ConfirmPass.Length == 0))
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
				return;
			}

			// Allows 1 to 20 letters, digits, underscores or white-space characters; "my pass_1"
			// passes, while "pa$$" fails and both boxes are cleared for another try.
			Match matchCurrentPass = Regex.Match(this.NewPass, @"^[\w\s]{1,20}$");
			Match matchConfirmPass = Regex.Match(this.ConfirmPass, @"^[\w\s]{1,20}$");
			if (!matchCurrentPass.Success || !matchConfirmPass.Success)
			{
				MessageBox.Show("Password must be alpha-numeric and contain between 1 and 20 characters.", Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				this.newPassBox.Text = "";
				this.confirmNewBox.Text = "";
				return;
			}
			
			this.DialogResult = DialogResult.OK;
			this.Close();
		}


		private void cancelItem_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.newPassBox.Text = "";
			this.confirmNewBox.Text = "";
			this.Close();
		}
		
		private void helpItem_Click(object sender, System.EventArgs e)
		{
			HelpRunner.HelpContents();
		}

		private void Prompt_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.menuItemShowPassword.Enabled = this.Prompt.Checked;
			this.newPass.Enabled = this.Prompt.Checked;
			this.confirmNew.Enabled = this.Prompt.Checked;
			this.newPassBox.Enabled = this.Prompt.Checked;
			// Both read-only and disabled follow the check box; unticking also empties both boxes,
			// so NewPass and ConfirmPass then return empty strings.
			this.newPassBox.ReadOnly = !(this.Prompt.Checked);
			this.confirmNewBox.ReadOnly = !(this.Prompt.Checked);
			this.confirmNewBox.Enabled = this.Prompt.Checked;
			if (!(this.Prompt.Checked))
			{ // clear out all the passcode fields.
				this.newPassBox.Text = "";
				this.confirmNewBox.Text = ""; 
			}
			
		}

		
		/// <summary>
		/// Shows or masks the typed text by building two new boxes with the old boxes' location,
		/// length limit, size and text, masking them only while the item is unchecked. The fields
		/// are pointed at the new boxes so NewPass, ConfirmPass and the handlers use them. The
		/// Enter handlers are attached again because the new boxes start without them.
		/// </summary>
		private void menuItemShowPassword_Click(object sender, EventArgs e)
		{
			menuItemShowPassword.Checked = !menuItemShowPassword.Checked;
			mainPanel.Controls.Remove(newPassBox);
			mainPanel.Controls.Remove(confirmNewBox);

			TextBox txtbox_newPass = new System.Windows.Forms.TextBox();
			TextBox txtbox_confirmNew = new System.Windows.Forms.TextBox();

			txtbox_newPass.Location = newPassBox.Location;
			txtbox_newPass.MaxLength = newPassBox.MaxLength;
			txtbox_newPass.Size = newPassBox.Size;
			txtbox_newPass.Text = newPassBox.Text;

			txtbox_confirmNew.Location = confirmNewBox.Location;
			txtbox_confirmNew.MaxLength = confirmNewBox.MaxLength;
			txtbox_confirmNew.Size = confirmNewBox.Size;
			txtbox_confirmNew.Text = confirmNewBox.Text;

			if (!menuItemShowPassword.Checked)
			{
				txtbox_newPass.PasswordChar = '*';
				txtbox_confirmNew.PasswordChar = '*';
			}

			newPassBox.Dispose();
			confirmNewBox.Dispose();
			newPassBox = txtbox_newPass;
			confirmNewBox = txtbox_confirmNew;

			newPassBox.KeyPress += new KeyPressEventHandler(newPassBox_KeyPress);
			confirmNewBox.KeyPress += new KeyPressEventHandler(confirmNewBox_KeyPress);

			mainPanel.Controls.Add(newPassBox);
			mainPanel.Controls.Add(confirmNewBox);

			// New boxes start enabled and editable, so this reapplies the check box's state to
			// them.
			Prompt_CheckStateChanged(sender, e);
		}

		private void ChangePassphrase_Load(object sender, EventArgs e)
		{
			this.parentForm.Hide();

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Nothing here cancels the close, so the parent is shown on every close: OK, Cancel and
		/// Escape alike.
		/// </summary>
		private void ChangePassphrase_Closing(object sender, CancelEventArgs e)
		{
			this.parentForm.Show();
		}
	}
}
