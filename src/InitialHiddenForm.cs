/*
 * Drives start-up from the Load handler of a form with no controls. It checks the license,
 * installs token files, then picks one path: show passcodes, show demo mode, run the token
 * installer, or report that nothing can be installed. Every path ends in Application.Exit.
 * Passcode display goes through StateLoop, which shows State's current form again and again, so
 * other forms can switch screens by replacing State.Instance.CurrentForm.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SecIDWrapper;

namespace UiSmartphone
{
	internal class InitialHiddenForm : System.Windows.Forms.Form
	{
		private ConfigProvider config;
		private TokenWorker tknWorker;
		private InstallWorker instWorker;
		private State state;
		/// <summary>
		/// An empty string means no file was passed; the constructor resets it to "", so the setter
		/// must be called after construction and before Load.
		/// </summary>
		private string importFileZero;

		public string ImportFileZero
		{
			set
			{
				this.importFileZero = value;
			}
		}

		public InitialHiddenForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.tknWorker = new TokenWorker();
			this.instWorker = new InstallWorker(null);
			config = ConfigProvider.Instance;
			this.state = State.Instance;
			this.Load += new EventHandler(InitialHiddenForm_Load);
			importFileZero = "";
		}
		
	
		/// <summary>
		/// Re-reads CurrentForm on each pass and stops only when the form just shown closed with
		/// Abort.
		/// </summary>
		private void StateLoop()
		{
			Form form;

			do
			{
				CurrentToken.Instance.ResetEvent();
				form = State.Instance.CurrentForm;
				form.ShowDialog();
			} while (form.DialogResult != DialogResult.Abort);
		}

		private void InitialHiddenForm_Load(object sender, EventArgs e)
		{
			int licenseStatus = 0;
			// The license screen appears when the status is 0 or when the status query itself
			// fails.
			int ret = SecIDLib.SecIDAPI_GetLicenseStatus(ref licenseStatus);
			if (ret == SecIDLib.OK)
			{
				if (licenseStatus == 0)
				{
					this.ShowLicenseScreen();

				}
			}
			else 
			{
				this.ShowLicenseScreen();
			}

			if (this.importFileZero.Length > 0)
			{
				// Only a file ending in ".sdtid" (in any case) is queued. installAllFiles below
				// runs in every case.
				if (this.importFileZero.ToLower().EndsWith(".sdtid"))
				{
					// handle single sdtid file
					ArrayList fileList = new ArrayList(1);
					fileList.Add(this.importFileZero);
					this.instWorker.InstallFiles(fileList);
				}
			}
			this.instWorker.installAllFiles();

			// A count of exactly one skips this branch and falls through to the demo and install
			// checks.
			if (this.tknWorker.getTknCount() > 1)
			{
				// More than one token exists
				CurrentToken.Instance.changeToken(tknWorker.getActiveTokenIndex());
				this.ShowTokenCode();
				Application.Exit();
				return;
			}

			if (config.DemoEnabled)
			{
				CurrentToken.Instance.changeToken(tknWorker.getActiveTokenIndex());
				MessageBox.Show("Application is in demo mode. To authenticate you must install a token.", "Demo mode",
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				this.ShowTokenCode();

				Application.Exit();
				return;
			}

			if (this.userInstallPossible())
			{
				// Passcodes are shown only when the installer reports SUCCESS; the application
				// exits either way.
				if (TokenInstaller.InstallerLoop() == TokenInstaller.installReturn.SUCCESS)
				{
					ShowTokenCode();
				}
			}
			else
			{
				MessageBox.Show("There are no tokens installed, and your administrator has removed all installation " +
					"options. The application cannot start in this configuration. The application will exit.",
					"Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			Application.Exit();
		}

		private void ShowTokenCode()
		{
			this.state.CurrentForm = new ShowPasscode();
			this.StateLoop();
		}

		private void ShowLicenseScreen()
		{
			ShowLicense licenseForm = new ShowLicense();
			DialogResult dialRes = licenseForm.ShowDialog();
			// Only an OK result acts. Accept stores status 1, any other choice kills the program,
			// and other results return unchanged.
			if (dialRes == DialogResult.OK)
			{
				if (licenseForm.AcceptClicked)
				{
					int ret = SecIDLib.SecIDAPI_SetLicenseStatus(1);
					if (ret != SecIDLib.OK)
					{
						return;
					}
				}
				else 
				{
					Killer.KillProg();
				}

			}
		}

		private bool userInstallPossible()
		{
			// Counts the allowed install methods; for example, with only file install allowed, 3 -
			// 2 = 1, so this returns true. It returns false only when all three are disallowed.
			int methods = 3; 
			if (!config.CtkipAllowed)
				methods--;
			if (!config.FileAllowed)
				methods--;
			if (!config.TsfAllowed)
				methods--;
			if (methods == 0)
				return false;
			return true;
		}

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
		}
		#endregion

	}
}
