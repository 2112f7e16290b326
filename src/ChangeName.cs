/*
 * Lets the user rename the current token: the dialog opens with the token's present name in an
 * edit box, hides the form that opened it while shown, and shows that form again when it closes.
 * The OK item and the Return key both set an OK result and close, and the Closing handler then
 * checks the name, cancelling the close if the name is rejected. Escape and the Cancel item set a
 * Cancel result first, so the check is skipped. The caller reads the result from NewName.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using UiSmartphone.Properties;

namespace UiSmartphone
{
	internal class ChangeName : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.TextBox newNameBox;
		private System.Windows.Forms.PictureBox logoBox;
		private System.Windows.Forms.MenuItem doneItem;
		private System.Windows.Forms.MenuItem menuItem;
		/// <summary>
		/// Shared token whose name seeds the box and which validateEntry exempts from the
		/// duplicate-name check.
		/// </summary>
		private CurrentToken currentTkn;
		private System.Windows.Forms.MenuItem helpItem;
		private System.Windows.Forms.MenuItem cancelItem;
		/// <summary>
		/// Hidden on load and shown again on close; it may be null, in which case both steps are
		/// skipped.
		/// </summary>
		private System.Windows.Forms.Form parentForm;
		private System.Windows.Forms.Label tokenNameLabel;
		private System.Windows.Forms.MainMenu mainMenu1;

		internal ChangeName(System.Windows.Forms.Form parentForm)
		{
			this.parentForm = parentForm;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			int actualWidth = this.Width;
			currentTkn = CurrentToken.Instance;
            logoBox.Image = LogoGetter.Instance.Logo;
            // The logo spans the form width less 4 pixels, which offsets its 4-pixel left
            // position.
            this.logoBox.Size = new Size(actualWidth - 4, 26);

			
			this.tokenNameLabel.Width = this.ClientSize.Width;

			this.descriptionLabel.Text = Resources.G_newName;
			this.descriptionLabel.Size = new Size(actualWidth - 4, 20);
			this.tokenNameLabel.Text = currentTkn.Name;
						
			menuItem.Text = Resources.G_menu;
			helpItem.Text = Resources.G_helpContents;
			cancelItem.Text = Resources.G_cancel;
			doneItem.Text = Resources.G_ok;
			
			this.newNameBox.Text = currentTkn.Name;
			this.newNameBox.Focus();

			// Places the caret after the last character with nothing selected, so typing appends
			// to the name; for a name "Token1" the caret lands at position 6.
			this.newNameBox.Select(this.newNameBox.Text.Length, 0);
			this.Load += new EventHandler(ChangeName_Load);
			this.Closing += new CancelEventHandler(ChangeName_Closing);
			this.newNameBox.KeyDown += new KeyEventHandler(ChangeName_KeyDown);

			// The name box holds the focus, so the form sees Escape only ahead of it.
			this.KeyPreview = true;
			this.KeyPress += new KeyPressEventHandler(OnKeyPress);
		}

		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			// Setting Cancel first makes the Closing handler skip validation.
			if (e.KeyChar == (char)Keys.Escape)
			{
				e.Handled = true;
				this.DialogResult = DialogResult.Cancel;
				this.Close();
			}
		}




		/// <summary>
		/// Runs for every close, including those started by doneItem_Click and the Return key, so
		/// the name is checked here even when doneItem_Click has just checked it.
		/// </summary>
		private void ChangeName_Closing(object sender, CancelEventArgs e)
		{
			if (DialogResult != DialogResult.Cancel)
			{
				if (!validateEntry())
				{
					e.Cancel = true;
				}
			}
			// The parent is shown only when the close goes ahead; after a rejected name the dialog
			// stays open and the parent stays hidden.
			if (e.Cancel == false && parentForm != null)
			{
				parentForm.Show();
			}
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
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.cancelItem = new System.Windows.Forms.MenuItem();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.newNameBox = new System.Windows.Forms.TextBox();
			this.logoBox = new System.Windows.Forms.PictureBox();
			this.tokenNameLabel = new System.Windows.Forms.Label();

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
			this.menuItem.MenuItems.Add(this.helpItem);
			this.menuItem.MenuItems.Add(this.cancelItem);
			this.menuItem.Text = "Menu";
			this.helpItem.Text = "Help";
			this.helpItem.Click += new EventHandler(helpItem_Click);
			this.cancelItem.Text = "Cancel";
			this.cancelItem.Click += new System.EventHandler(this.cancelItem_Click);

			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.descriptionLabel.Location = new System.Drawing.Point(4, 53);
			this.descriptionLabel.Size = new System.Drawing.Size(169, 26);
			this.descriptionLabel.Text = "Change Name:";
			// 
			// newNameBox
			// 
            this.newNameBox.Location = new System.Drawing.Point(4, 82);
			this.newNameBox.MaxLength = 15;
			this.newNameBox.Size = new System.Drawing.Size(169, 21);
			this.newNameBox.Text = "newNameBox";
			// 
			// logoBox
			// 
            this.logoBox.Location = new System.Drawing.Point(4, 0);
			this.logoBox.Size = new System.Drawing.Size(234, 26);
			// 
			// tokenNameLabel
			// 
			this.tokenNameLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.tokenNameLabel.Location = new System.Drawing.Point(4, 33);
			this.tokenNameLabel.Size = new System.Drawing.Size(153, 20);
			this.tokenNameLabel.Text = "Token Name";
			// 
			// ChangeName
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.tokenNameLabel);
			this.Controls.Add(this.logoBox);
			this.Controls.Add(this.newNameBox);
			this.Controls.Add(this.descriptionLabel);
			this.Menu = this.mainMenu1;
			this.Text = "EVREREN LanveNex";

		}
		public string NewName
		{
			get { return this.newNameBox.Text; }
		}

		/// <summary>
		/// Trims the box in place, so NewName returns the trimmed text after a successful check.
		/// Rejects empty, the reserved name "demo" and any name already in the token list other
		/// than the token's own. The comparisons are exact and case-sensitive, so "Demo" passes.
		/// </summary>
		private bool validateEntry()
		{
			string newName = this.newNameBox.Text.Trim();
			this.newNameBox.Text = newName;
			if (newName.Length == 0)
			{
				MessageBox.Show("Token name cannot be blank.", "Name Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return false;
			}
			if (newName == "demo")
			{
				MessageBox.Show("Cannot change name to 'demo'.", "Name Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return false;
			}
			TokenWorker tw = new TokenWorker();
			ArrayList names = tw.getTknNameList();
			foreach (string name in names)
			{
				if (name == newName && name != currentTkn.Name)
				{
					MessageBox.Show("The name '" + newName + "' is already in use.", "Name Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// On a rejected name, validateEntry has already shown its message, and the dialog stays
		/// open with the trimmed text.
		/// </summary>
		private void doneItem_Click(object sender, System.EventArgs e)
		{
			if (validateEntry())
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void helpItem_Click(object sender, System.EventArgs e)
		{
			HelpRunner.HelpContents();
		}

		private void cancelItem_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void ChangeName_Load(object sender, EventArgs e)
		{
			if (this.parentForm != null)
			{
				this.parentForm.Hide();
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Return does not check the name here; the Closing handler runs validateEntry because the
		/// result is OK, and keeps the form open if the check fails.
		/// </summary>
		private void ChangeName_KeyDown(object sender, KeyEventArgs e)
		{
			// Return key.
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}
	}
}
