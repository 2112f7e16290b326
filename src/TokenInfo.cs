/*
 * Shows the name and serial number of the token at a given index, read once through SecIDLib in
 * the constructor. While open, the form hides its optional parent: Load hides it and Closing shows
 * it again. As a result, the caller reappears after OK or Escape.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using SecIDWrapper;

using UiSmartphone.Properties;
namespace UiSmartphone
{
	/// <summary>
	/// Summary description for TokenInfo.
	/// </summary>
	internal class TokenInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox logoBox;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.Label serialNum;
		private System.Windows.Forms.Label serialLabel;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem doneItem;
		private Form parentForm;
		/// <summary>
		/// index is passed unchanged to SecIDAPI_TokenGetInfo, which fills the name and serial
		/// buffers sized 160 and 250.
		/// </summary>
		public TokenInfo(Form parentForm, int index)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.parentForm = parentForm;
			logoBox.Image = LogoGetter.Instance.Logo;
			doneItem.Text = Resources.G_ok;
			StringBuilder serial = new StringBuilder(250);
			StringBuilder name = new StringBuilder(160);
			int flags = 0;
			int returnval = SecIDLib.SecIDAPI_TokenGetInfo(index, name, serial, ref flags);
			// Any return other than SecIDLib.OK shows placeholder text and a message box with the
			// numeric error code.
			if(returnval == SecIDLib.OK)
			{
				serialNum.Text = serial.ToString();
				infoLabel.Text = name.ToString();
			}
			else
			{
				serialNum.Text = "00000000";
				infoLabel.Text = "Could not get serial number";
				MessageBox.Show("Error getting token information: " + returnval.ToString(), Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// ClientSize is 176 wide, so these controls are narrowed from their designer width of
			// 234 to fit the form.
			int width = (Width-4);
			logoBox.Width = width;
			infoLabel.Width = width;
			serialNum.Width = width;
			serialLabel.Width = width;
			//Resources
			serialLabel.Text = Resources.TI_serial;

			KeyPress+=new KeyPressEventHandler(OnKeyPress);

		}

		/// <summary>
		/// Escape closes with Cancel, while the OK menu item closes with OK.
		/// </summary>
		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if(e.KeyChar == (char)Keys.Escape)
			{
				e.Handled = true;
				DialogResult = DialogResult.Cancel;
				Close();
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
			this.logoBox = new System.Windows.Forms.PictureBox();
			this.infoLabel = new System.Windows.Forms.Label();
			this.serialNum = new System.Windows.Forms.Label();
			this.serialLabel = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.doneItem = new System.Windows.Forms.MenuItem();
			// 
			// logoBox
			// 
			this.logoBox.Location = new System.Drawing.Point(4, 0);
			this.logoBox.Size = new System.Drawing.Size(234, 26);
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new System.Drawing.Point(4, 30);
			this.infoLabel.Size = new System.Drawing.Size(234, 20);
			this.infoLabel.Text = "Token Name";
			// 
			// serialNum
			// 
			this.serialNum.Font = new System.Drawing.Font("Nina", 18F, System.Drawing.FontStyle.Regular);
			this.serialNum.Location = new System.Drawing.Point(4, 78);
			this.serialNum.Size = new System.Drawing.Size(234, 34);
			this.serialNum.Text = "123456789123";
			// 
			// serialLabel
			// 
			this.serialLabel.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Regular);
			this.serialLabel.Location = new System.Drawing.Point(4, 54);
			this.serialLabel.Size = new System.Drawing.Size(234, 18);
			this.serialLabel.Text = "Serial Number:";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.doneItem);
			// 
			// doneItem
			// 
			this.doneItem.Text = "OK";
			this.doneItem.Click += new System.EventHandler(this.doneItem_Click);
			// 
			// TokenInfo
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.serialLabel);
			this.Controls.Add(this.serialNum);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.logoBox);
			this.Menu = this.mainMenu1;
			this.Text = "RSA LanveNex";
			this.Closing+=new CancelEventHandler(TokenInfo_Closing);
			this.Load +=new EventHandler(TokenInfo_Load);
		}
		#endregion
		#region Handlers
		private void doneItem_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
		/// <summary>
		/// parentForm may be null, in which case nothing is hidden or shown again.
		/// </summary>
		private void TokenInfo_Load(object sender, EventArgs e)
		{
			if(parentForm != null)
				parentForm.Hide();
			Cursor.Current = Cursors.Default;
		}
		private void TokenInfo_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(parentForm != null)
				parentForm.Show();
		}
		#endregion
	}
}
