/*
 * Runs a token install with the given activation code and URL while a one-second timer cycles a
 * progress bar. The install runs inside the Load handler, and its outcome is recorded in two
 * flags. A later timer tick reads those flags, fills the bar, sets the dialog result to OK or
 * Abort and closes the form. The parent form is hidden after the install and shown again when this
 * form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Resources;

namespace UiSmartphone
{
	internal class InProgress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label downloadingLabel;
		private System.Windows.Forms.PictureBox logoPicBox;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Timer barTimer;
		/// <summary>
		/// Set to true once the install call returns, whatever its result; the timer polls it.
		/// </summary>
		private bool installComplete;
		private bool installFailed;
		private string activationCode;
		private string ctkipURL;
		private System.Windows.Forms.Form parentForm;
		private System.Windows.Forms.MainMenu mainMenu1;

		public bool InstallComplete
		{
			get
			{
				return this.installComplete;
			}
		}

		public InProgress(System.Windows.Forms.Form parentForm, string actCode, string url)
		{
			this.parentForm = parentForm;
			InitializeComponent();
			// Starts as failed, so only OK from ctkipInstall marks success.
			this.installFailed = true;
			this.installComplete = false;
			this.activationCode = actCode;
			this.ctkipURL = url;
			this.downloadingLabel.Text = Properties.Resources.DLIP_status;

			this.progressBar.Value = progressBar.Minimum;
			this.barTimer.Enabled = true;
			// Widens the label, logo and bar to the form width minus 4, replacing the designer
			// sizes.
			int formWidth = base.Width;
			downloadingLabel.Size = new Size(formWidth - 4, 20);
			this.logoPicBox.Size = new Size(formWidth - 4, 26);
			this.progressBar.Size = new Size(formWidth - 4, 20);
			this.Load += new System.EventHandler(this.InProgress_Load);
			
		}

		private void InProgress_Load(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			InstallWorker installWorker = new InstallWorker(parentForm);
			if (installWorker.ctkipInstall(activationCode, ctkipURL) == SecIDWrapper.SecIDLib.OK)
			{
				installFailed = false;
			}
			// Marked complete even on failure, so the next tick still closes the form, with Abort.
			installComplete = true;
			if (parentForm != null)
				parentForm.Hide();		
			
			Cursor.Current = Cursors.Default;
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
			this.downloadingLabel = new System.Windows.Forms.Label();
			this.logoPicBox = new System.Windows.Forms.PictureBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.barTimer = new System.Windows.Forms.Timer();
			// 
			// downloadingLabel
			// 
			this.downloadingLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.downloadingLabel.Location = new System.Drawing.Point(4, 30);
			this.downloadingLabel.Size = new System.Drawing.Size(234, 20);
			this.downloadingLabel.Text = "Downloading Token...";
			// 
			// logoPicBox
			// 
			this.logoPicBox.Location = new System.Drawing.Point(4, 0);
			this.logoPicBox.Size = new System.Drawing.Size(234, 26);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(3, 53);
			this.progressBar.Size = new System.Drawing.Size(234, 20);
			// 
			// barTimer
			// 
			this.barTimer.Interval = 1000;
			this.barTimer.Tick += new System.EventHandler(this.barTimer_Tick);
			// 
			// InProgress
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.logoPicBox);
			this.Controls.Add(this.downloadingLabel);
			this.Menu = mainMenu1;
			this.Text = "RSA LanveNex";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.InProgress_Closing);

		}
		#endregion

		private void barTimer_Tick(object sender, System.EventArgs e)
		{
			// Wraps to Minimum before the increment, so Value++ never passes Maximum; with the
			// default 0..100 range, 100 resets to 0 and then becomes 1.
			if (progressBar.Value == progressBar.Maximum)
			{
				progressBar.Value = progressBar.Minimum;
			}
			progressBar.Value++;
			if (installComplete)
			{
				this.barTimer.Enabled = false;
				barTimer.Tick -= new System.EventHandler(this.barTimer_Tick);
				// The bar is shown full before closing, whether the install succeeded or failed.
				progressBar.Value = progressBar.Maximum;
				if (installFailed)
				{
					this.DialogResult = DialogResult.Abort;
				}
				else
				{
					this.DialogResult = DialogResult.OK;
				}
				this.Close();

			}
		}

		/// <summary>
		/// Runs on every close, so the parent reappears after both OK and Abort.
		/// </summary>
		private void InProgress_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.parentForm != null)
				this.parentForm.Show();
		}


	}
}
