/*
 * Prompts for the password of a token file. It hides the parent form while shown and shows it
 * again on close. The dialog result is OK from the OK item or the Enter key, and Cancel from the
 * Cancel item. Callers read Passphrase and may call ValidatePassword afterwards, since the form
 * itself never checks the text. "Show Password" swaps the text box for a new one with the masking
 * toggled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace UiSmartphone.LanveNex_Interface
{
	class GetInstallPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox passphraseBox;
		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.PictureBox logoBox;

		private System.Windows.Forms.MenuItem okMenu;
		private System.Windows.Forms.MenuItem menuItem;
		private string filename;
		private System.Windows.Forms.Form parentForm;
		private System.Windows.Forms.MenuItem menuItemShowPassword;
		private System.Windows.Forms.MenuItem cancelItem;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Formats the prompt with only the file's name, without its directory, using
		/// FileInfo.Name.
		/// </summary>
		public string Filename
		{
			set
			{
				this.filename = value;
				FileInfo file = new FileInfo(this.filename);
				instructionLabel.Text = String.Format(Properties.Resources.G_sdtid_passwd, file.Name);
			}
		}

		internal GetInstallPassword(Form parentForm)
		{
			//
			// Required for Windows Form Designer support
			//
			this.parentForm = parentForm;
			InitializeComponent();
			okMenu.Text = Properties.Resources.G_ok;
			menuItem.Text = Properties.Resources.G_menu;
			int formWidth = base.Width;
			// filename is still unset here; the Filename setter rewrites this label once a path is
			// supplied.
			instructionLabel.Text = String.Format(Properties.Resources.G_sdtid_passwd, filename);
			instructionLabel.Width = formWidth - 4;
			instructionLabel.Font = new Font("Tahoma", 11, FontStyle.Bold);
			logoBox.Image = LogoGetter.Instance.Logo;
			logoBox.Size = new Size(formWidth - 4, 26);
			// Clears the designer's placeholder text so the box starts empty.
			passphraseBox.Text = "";
			passphraseBox.Focus();
			menuItem.Click += new EventHandler(cancelItem_Click);
			okMenu.Click += new EventHandler(okMenu_Click);
			this.passphraseBox.KeyPress +=new KeyPressEventHandler(passphraseBox_KeyPress);
		}
		/// <summary>
		/// Enter in the text box acts as OK; the handler is hooked again on each replacement box.
		/// </summary>
		private void passphraseBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				this.okMenu_Click(sender, e);
			}
		}

		public string Passphrase
		{
			get
			{
				return this.passphraseBox.Text;
			}
			set
			{
				this.passphraseBox.Text = value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			mainMenu1 = new System.Windows.Forms.MainMenu();
			this.okMenu = new System.Windows.Forms.MenuItem();
			this.menuItem = new System.Windows.Forms.MenuItem();
			this.menuItemShowPassword = new System.Windows.Forms.MenuItem();
			this.cancelItem = new System.Windows.Forms.MenuItem();
			this.passphraseBox = new System.Windows.Forms.TextBox();
			this.instructionLabel = new System.Windows.Forms.Label();
			this.logoBox = new System.Windows.Forms.PictureBox();
			mainMenu1.MenuItems.Add(this.okMenu);
			mainMenu1.MenuItems.Add(this.menuItem);
			// 
			// okMenu
			// 
			this.okMenu.Text = "OK";
			this.okMenu.Click += new System.EventHandler(this.okMenu_Click);
			// 
			// menuItem
			// 
			this.menuItem.MenuItems.Add(this.menuItemShowPassword);
			this.menuItem.MenuItems.Add(this.cancelItem);
			this.menuItem.Text = "Menu";
			// 
			// menuItemShowPassword
			// 
			this.menuItemShowPassword.Text = "Show Password";
			this.menuItemShowPassword.Click += new System.EventHandler(this.menuItemShowPassword_Click);
			// 
			// cancelItem
			// 
			this.cancelItem.Text = "Cancel";
			this.cancelItem.Click += new System.EventHandler(this.cancelItem_Click);
			// 
			// passphraseBox
			// 
			this.passphraseBox.Location = new System.Drawing.Point(4, 91);
			this.passphraseBox.MaxLength = 20;
			this.passphraseBox.PasswordChar = '*';
			this.passphraseBox.Size = new System.Drawing.Size(152, 24);
			this.passphraseBox.Text = "01234567890123456789";
			// 
			// instructionLabel
			// 
			this.instructionLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.instructionLabel.Location = new System.Drawing.Point(4, 29);
			this.instructionLabel.Size = new System.Drawing.Size(172, 59);
			this.instructionLabel.Text = "Enter password for sdtid file: sfsfsdfsdfsdf.sdtid";
			// 
			// logoBox
			// 
			this.logoBox.Location = new System.Drawing.Point(4, 0);
			this.logoBox.Size = new System.Drawing.Size(233, 26);
			// 
			// GetInstallPassword
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.logoBox);
			this.Controls.Add(this.instructionLabel);
			this.Controls.Add(this.passphraseBox);
			this.Menu = mainMenu1;
			this.Text = "RSA LanveNex";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.GetInstallPassword_Closing);
			this.Load += new System.EventHandler(this.GetInstallPassword_Load);
		}
		#endregion

		private void cancelItem_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void okMenu_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void GetInstallPassword_Load(object sender, System.EventArgs e)
		{
			if (parentForm != null)
				parentForm.Hide();		
			
			Cursor.Current = Cursors.Default;
		}

		private void GetInstallPassword_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.parentForm != null)
				this.parentForm.Show();
		}

		/// <summary>
		/// Checks only the current box text, through GetPassword.ValidatePasswordText.
		/// </summary>
		public bool ValidatePassword()
		{
			return GetPassword.ValidatePasswordText(passphraseBox.Text);
		}

		/// <summary>
		/// Replaces the whole prompt, including any text set through Filename.
		/// </summary>
		public void SetText(string text)
		{
			this.instructionLabel.Text = text;

		}

		/// <summary>
		/// Builds a new box copying location, size, max length and text. An unmasked old box gives
		/// a masked new one with the item unchecked; a masked one gives an unmasked box with the
		/// item checked.
		/// </summary>
		private void menuItemShowPassword_Click(object sender, System.EventArgs e)
		{

			TextBox newBox = new TextBox();

			this.Controls.Remove(this.passphraseBox);
			newBox.Location = this.passphraseBox.Location;
			newBox.Size = this.passphraseBox.Size;
			newBox.MaxLength = this.passphraseBox.MaxLength;
			newBox.Text = this.passphraseBox.Text;
			if (this.passphraseBox.PasswordChar != '*')
			{
				this.menuItemShowPassword.Checked = false;
				newBox.PasswordChar = '*';
			}
			else
			{
				this.menuItemShowPassword.Checked = true;
			}
			newBox.ReadOnly = false;
			// The old box is disposed and the field repointed, so Passphrase reads the new box.
			this.passphraseBox.Dispose();
			this.passphraseBox = newBox;
			this.Controls.Add(this.passphraseBox);
			passphraseBox.KeyPress +=new KeyPressEventHandler(this.passphraseBox_KeyPress);
			passphraseBox.Visible = true;
			// Puts the caret after the last character so typing continues at the end.
			passphraseBox.Select(passphraseBox.Text.Length, 0);
			passphraseBox.Focus();
			passphraseBox.Update();
		}
	}
}
