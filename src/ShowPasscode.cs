/*
 * Shows the current token's code on a small phone form, refreshes it every two seconds and closes
 * on exit, timeout or a move to another screen. The constructor builds and localizes the controls.
 * The Load handler then loops through password and PIN dialogs for the shared CurrentToken
 * singleton. Only after they succeed does it start the timer, subscribe to token changes and
 * rebuild the menu. Each timer tick marshals UpdateProgressBar onto the UI thread, which checks
 * the three-minute limit and calls GenerateCurrentPasscode. To move to another screen, a handler
 * stores the next form in State.Instance.CurrentForm and closes this one with OK; Closing ends the
 * program whenever no successor was stored.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using SecIDWrapper;

using UiSmartphone.Properties;
namespace UiSmartphone
{
	/// <summary>
	/// Summary description for ShowPasscode.
	/// </summary>
	internal class ShowPasscode : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox logoBox;
		private System.Windows.Forms.Label tokenNameLabel;
		private System.Windows.Forms.Label codeLabel;
		private UiSmartphone.CustomProgressBar countdownBar;
		private System.Windows.Forms.Timer countdownTimer;
		/// <summary>
		/// Start of the three-minute display window, reset to now after each successful load and
		/// after each PIN re-entry.
		/// </summary>
		private System.DateTime timeZero;
		/// <summary>
		/// Shared singleton: the Pin and password flags written here are what other forms and the
		/// next ShowPasscode instance see.
		/// </summary>
		private CurrentToken currentTkn;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem exitItem;
		private System.Windows.Forms.MenuItem menuItem;
		private System.Windows.Forms.MenuItem tokenListItem;
		private System.Windows.Forms.MenuItem manageItem;
		private System.Windows.Forms.MenuItem copyItem;
		private System.Windows.Forms.MenuItem reenterPinItem;
		private System.Windows.Forms.MenuItem installTknItem;
		private System.Windows.Forms.MenuItem helpItem;
		private System.Windows.Forms.MenuItem helpContentsItem;
		private System.Windows.Forms.MenuItem helpAboutItem;
		private TokenWorker worker;
		/// <summary>
		/// One delegate is created once and reused by every timer tick's Invoke.
		/// </summary>
		private System.EventHandler updateHandler;
		private System.Windows.Forms.Label pinEntryLabel;
		private System.Windows.Forms.Label codeDescriptionLabel;
		private ConfigProvider config;


		internal ShowPasscode()
		{
			config = ConfigProvider.Instance;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// ClientSize is 176 wide from InitializeComponent, so Width becomes 174 and the
			// stretched controls below get 174 - 4 = 170.
			this.Width = ClientSize.Width - 2;
			this.Height = ClientSize.Height - 2;
			logoBox.Image = LogoGetter.Instance.Logo;
			currentTkn = CurrentToken.Instance;
			worker = new TokenWorker();
			//Resource Strings
			tokenNameLabel.Text = Resources.SHOW_passcode;
			// These texts apply only to the designer items, which regenerateMenu replaces with
			// fresh items after authentication.
			exitItem.Text = Resources.G_exit;
			menuItem.Text = Resources.G_menu;
			manageItem.Text = Resources.G_manage;
			copyItem.Text = Resources.SHOW_copyTokencode;
			reenterPinItem.Text = Resources.SHOW_reenter;
			installTknItem.Text = Resources.G_install;
			helpItem.Text = Resources.G_help;
			helpContentsItem.Text = Resources.G_helpContents;
			helpAboutItem.Text = Resources.G_about;
			//Center forms
			int width = (Width-4);
			logoBox.Width = width;
			tokenNameLabel.Width = width;
			codeLabel.Width = width;

			pinEntryLabel.Width = width;
			// Authentication runs in Load rather than here, so a replacement instance built by a
			// token change or install prompts only when it is actually shown.
			this.Load += new EventHandler(ShowPasscode_Load);
			updateHandler = new EventHandler(UpdateProgressBar);
			Closing+=new CancelEventHandler(ShowPasscode_Closing);
			
		}

		/// <summary>
		/// Clearing the password forces the password dialog again on the next load. Navigation
		/// handlers assign a new CurrentForm before calling Close, so the hash codes differ and the
		/// program keeps running; exit, abort and timeout leave this form current, which ends the
		/// program.
		/// </summary>
		private void ShowPasscode_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			currentTkn.Password = "";
			currentTkn.PasswordValid = false;
			if(GetHashCode() == State.Instance.CurrentForm.GetHashCode())
				Killer.KillProg();
		}


		/// <summary>
		/// The finalizer also turns off the timer and drops the token-change subscription.
		/// </summary>
		~ShowPasscode()
		{
			DisableEvents();
		}

		#region ensure new form after token change
		/// <summary>
		/// Replaces this form with a fresh instance that re-authenticates for the newly selected
		/// token; because CurrentForm changes first, Closing does not end the program.
		/// </summary>
		private void currentTkn_TokenChange(object sender)
		{
			Cursor.Current =  Cursors.WaitCursor;
			//disable events so as not to trigger in here while its the current form after this
			DisableEvents();
			//generate a new instance of this form
			State.Instance.CurrentForm = new ShowPasscode();
			DialogResult = DialogResult.OK;
			Close();
		}
		#endregion
		#region timer code
		/// <summary>
		/// Runs on the UI thread through countdownBar.Invoke from the timer tick.
		/// </summary>
		private void UpdateProgressBar(object sender, EventArgs args)
		{
			// timeZero stays at its default DateTime (year 1) until ShowPasscode_Load finishes
			// authentication, so ticks before then do nothing.
			if(timeZero.Year == 1)
				return;
			TimeSpan timeDiff = DateTime.Now.Subtract(timeZero);
			// The screen closes with Abort after three minutes shown in all, e.g. at 3:00 elapsed
			// since the last PIN or load, or at 1:05:00 after the device slept.
			if(timeDiff.TotalMinutes >= 3)
			{
				DialogResult = DialogResult.Abort;
				Close();
			}
			GenerateCurrentPasscode();
		}
		#endregion
		#region menu generation code

		/// <summary>
		/// Builds a new menu from the token list, the config flags and whether the token has a PIN,
		/// replacing the designer menu. It is called only after authentication, so HasPIN and Pin
		/// reflect the entered values.
		/// </summary>
		private void regenerateMenu()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.exitItem = new System.Windows.Forms.MenuItem();
			this.menuItem = new System.Windows.Forms.MenuItem();
			// The Tokens submenu comes from TokenMenuFactory, which lists the installed tokens.
			this.tokenListItem = new TokenMenuFactory().getTknMenu();
			this.manageItem = new System.Windows.Forms.MenuItem();
			this.copyItem = new System.Windows.Forms.MenuItem();
			if(currentTkn.HasPIN)
				this.reenterPinItem = new System.Windows.Forms.MenuItem();
			
			this.installTknItem = new System.Windows.Forms.MenuItem();
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.helpContentsItem = new System.Windows.Forms.MenuItem();
			this.helpAboutItem = new System.Windows.Forms.MenuItem();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.exitItem);
			this.mainMenu1.MenuItems.Add(this.menuItem);
			// 
			// exitItem
			// 
			this.exitItem.Text = Resources.G_exit;
			this.exitItem.Click += new System.EventHandler(this.exitItem_Click);
			// 
			// menuItem
			// 
			this.menuItem.MenuItems.Add(this.tokenListItem);
			// Manage is hidden only in demo mode with exactly one token; with demo on and two
			// tokens it still appears.
			if(!config.DemoEnabled || worker.getTknCount() != 1)
				this.menuItem.MenuItems.Add(this.manageItem);
			if(this.config.CopyEnabled)//takes advantage of built-in smallscreen menu hotkeys on phones
				this.menuItem.MenuItems.Add(this.copyItem);
			if(currentTkn.HasPIN)
			{
				this.reenterPinItem.Text = Resources.SHOW_reenter;
				this.reenterPinItem.Click += new System.EventHandler(this.reenterPinItem_Click);
				this.menuItem.MenuItems.Add(this.reenterPinItem);
				// A PIN of "0000" gets the instruction label, and both the copy item and the code
				// description say tokencode instead of passcode.
				if(currentTkn.Pin == "0000")
					pinEntryLabel.Text = Resources.SHOW_pinInstructions;
			}
			else
				pinEntryLabel.Text = Resources.blank;
			if(config.InstallAllowed)
				this.menuItem.MenuItems.Add(this.installTknItem);
			this.menuItem.MenuItems.Add(this.helpItem);
			this.menuItem.Text = Resources.G_menu;
			// 
			// tokenListItem
			// 
			this.tokenListItem.Text = "Tokens";
			// 
			// manageItem
			// 
			this.manageItem.Text = Resources.G_manage;
			this.manageItem.Click += new System.EventHandler(this.manageItem_Click);
			// 
			// copyItem
			// 
			if (currentTkn.HasPIN && currentTkn.Pin != "0000")
			{
				this.copyItem.Text = Resources.SHOW_copyPasscode;
			}
			else
			{
				this.copyItem.Text = Resources.SHOW_copyTokencode;
			}
			this.copyItem.Click += new EventHandler (copyItem_Click);
			// 
			// installTknItem
			// 
			this.installTknItem.Text = Resources.G_install;
			this.installTknItem.Click += new System.EventHandler(this.installTknItem_Click);
			// 
			// helpItem
			// 
			this.helpItem.MenuItems.Add(this.helpContentsItem);
			this.helpItem.MenuItems.Add(this.helpAboutItem);
			this.helpItem.Text = Resources.G_help;
			// 
			// helpContentsItem
			// 
			this.helpContentsItem.Text = Resources.G_helpContents;
			this.helpContentsItem.Click += new System.EventHandler(this.helpContentsItem_Click);
			// 
			// helpAboutItem
			// 
			this.helpAboutItem.Text = Resources.G_about;
			this.helpAboutItem.Click += new System.EventHandler(this.helpAboutItem_Click);
			// 
			// mainMenu1
			// 
			this.Menu = this.mainMenu1;
		}
		#endregion
		private void ShowPasscode_Load(object sender, EventArgs e)
		{
			bool success = false;
			// The timer stays off while the modal dialogs run, so no tick regenerates a code
			// before authentication.
			countdownTimer.Enabled = false;
			ResolvePasscodeLabelText();
			Cursor.Current = Cursors.Default;
			// Loops until password and PIN are accepted; a failed validation throws and the dialog
			// is shown again. If no token exists the form closes with Abort.
			while(!success)
			{
				if(worker.getTknCount() > 0)
				{
					try
					{
						// The password is asked for only once per session, until Closing resets
						// PasswordValid.
						if(currentTkn.HasPassword && !currentTkn.PasswordValid)//should test for password and if invalid, then request
						{
							GetPassword pwidget = new GetPassword(this);
							DialogResult result = pwidget.ShowDialog();
							if(result == DialogResult.OK)
							{
								// Throwing jumps to the catch below, which leaves success false,
								// so the loop shows the dialog again.
								if(!GetPassword.ValidatePwd(pwidget.Passphrase))
									throw new Exception();
							}
							else if(result == DialogResult.Abort)
							{
								FormAbort();
								return;
							}
							else if(result == DialogResult.Retry)//Manage or Install has set the next form
							{
								DialogResult = DialogResult.OK;
								Close();
								return;
							}
							else if(result == DialogResult.Yes)
							{
								DialogResult = DialogResult.OK;
								Close();
								return;
							}
							else
								throw new Exception();
						}
						// An empty Pin means none has been entered yet; the manage and install
						// handlers clear it to force this prompt on the next load.
						if (currentTkn.HasPIN && currentTkn.Pin == "")
						{
							Cursor.Current = Cursors.WaitCursor;
							GetPin pwidget = new GetPin(this);
							DialogResult result = pwidget.ShowDialog();
							if(result == DialogResult.OK)
							{
								if(!pwidget.PinValidate())
									throw new Exception();
								else
									currentTkn.Pin = pwidget.Pin;
							}
							else if (result == DialogResult.Abort)
							{
								this.FormAbort();
								return;
							}
							else if(result == DialogResult.Retry)//Manage or Install has set the next form
							{
								DialogResult = DialogResult.OK;
								Close();
								return;
							}
							else if(result == DialogResult.Yes)//existing pin
							{
								DialogResult = DialogResult.OK;
								Close();
								return;
							}
							else
							{
								// Any other result, such as Cancel, clears the PIN and repeats the
								// prompt.
								currentTkn.Pin = "";
								throw new Exception();
							}
						}
						success = true;
					}
					catch
					{
						success=false;
					}
					// Returns keyboard focus to this form after a dialog closes.
					Focus();
				}
				else
				{
					FormAbort();
					return;
				}
			}
			// The timeout clock starts only here, once both checks have passed.
			timeZero = DateTime.Now;
			// Subscribed only after authentication so a token change during the dialogs is handled
			// through their own results instead.
			currentTkn.TokenChange+=new ActiveTokenChangedHandler(currentTkn_TokenChange);
			this.regenerateMenu();
			countdownTimer.Enabled = true;
			Cursor.Current = Cursors.Default;
			GenerateCurrentPasscode();
		}
		private void FormAbort()
		{
			countdownTimer.Enabled = false;
			DialogResult = DialogResult.Abort;
			Close();
		}

		#region passcode generation code
		/// <summary>
		/// Asks the token for its current code and the seconds left in its period, then shows the
		/// code split in the middle, e.g. "12345678" gives half 4 and the text "1234 5678".
		/// </summary>
		private void GenerateCurrentPasscode()
		{
			try
			{
				ResolvePasscodeLabelText();
				int secondsLeft = 0;
				// secondsLeft is filled through ref and drives countdownBar, whose Maximum is 59.
				string tokenCode = currentTkn.GetPasscode(currentTkn.Pin, ref secondsLeft);
				countdownBar.Value = secondsLeft;
				int half = tokenCode.Length/2;
				codeLabel.Text = tokenCode.Substring(0, half) + " " + tokenCode.Substring(half,half);
			}
			catch(ObjectDisposedException)//thrown if disp during communications
			{
			}
			Focus();
		}
		/// <summary>
		/// Updates the passcode label and the token name label as necessary.
		/// </summary>
		private void ResolvePasscodeLabelText()
		{
			// A PIN other than "0000" means the shown code includes the PIN, so it is labelled as
			// a passcode.
			if(currentTkn.HasPIN && currentTkn.Pin != "0000")
				codeDescriptionLabel.Text = Resources.SHOW_passcode;
			else
				codeDescriptionLabel.Text = Resources.SHOW_tokencode;
			tokenNameLabel.Text = currentTkn.Name;
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.logoBox = new System.Windows.Forms.PictureBox();
			this.tokenNameLabel = new System.Windows.Forms.Label();
			this.codeLabel = new System.Windows.Forms.Label();
			this.countdownTimer = new System.Windows.Forms.Timer();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.exitItem = new System.Windows.Forms.MenuItem();
			this.menuItem = new System.Windows.Forms.MenuItem();
			this.tokenListItem = new System.Windows.Forms.MenuItem();
			this.manageItem = new System.Windows.Forms.MenuItem();
			this.copyItem = new System.Windows.Forms.MenuItem();
			this.reenterPinItem = new System.Windows.Forms.MenuItem();
			this.installTknItem = new System.Windows.Forms.MenuItem();
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.helpContentsItem = new System.Windows.Forms.MenuItem();
			this.helpAboutItem = new System.Windows.Forms.MenuItem();
			this.pinEntryLabel = new System.Windows.Forms.Label();
			this.codeDescriptionLabel = new System.Windows.Forms.Label();
			this.countdownBar = new UiSmartphone.CustomProgressBar();
			// 
			// logoBox
			// 
			this.logoBox.Location = new System.Drawing.Point(4, 0);
			this.logoBox.Size = new System.Drawing.Size(154, 26);
			// 
			// tokenNameLabel
			// 
			this.tokenNameLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.tokenNameLabel.Location = new System.Drawing.Point(3, 30);
			this.tokenNameLabel.Size = new System.Drawing.Size(155, 24);
			this.tokenNameLabel.Text = "TokenName";
			// 
			// codeLabel
			// 
			this.codeLabel.Font = new System.Drawing.Font("Nina", 20F, System.Drawing.FontStyle.Regular);
			this.codeLabel.Location = new System.Drawing.Point(3, 80);
			this.codeLabel.Size = new System.Drawing.Size(155, 34);
			this.codeLabel.Text = "0000 0000";
			// 
			// countdownTimer
			// 
			this.countdownTimer.Interval = 2000;
			this.countdownTimer.Tick += new System.EventHandler(this.countdownTimer_Tick);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.exitItem);
			this.mainMenu1.MenuItems.Add(this.menuItem);
			// 
			// exitItem
			// 
			this.exitItem.Text = "Exit";
			this.exitItem.Click += new System.EventHandler(this.exitItem_Click);
			// 
			// menuItem
			// 
			this.menuItem.MenuItems.Add(this.tokenListItem);
			this.menuItem.MenuItems.Add(this.manageItem);
			this.menuItem.MenuItems.Add(this.copyItem);
			this.menuItem.MenuItems.Add(this.reenterPinItem);
			this.menuItem.MenuItems.Add(this.installTknItem);
			this.menuItem.MenuItems.Add(this.helpItem);
			this.menuItem.Text = "Menu";
			// 
			// tokenListItem
			// 
			this.tokenListItem.Text = "Tokens";
			// 
			// manageItem
			// 
			this.manageItem.Text = "Manage Tokens...";
			this.manageItem.Click += new System.EventHandler(this.manageItem_Click);
			// 
			// copyItem
			// 
			this.copyItem.Text = "Copy Tokencode";
			this.copyItem.Click += new EventHandler (copyItem_Click);
			// 
			// reenterPinItem
			// 
			this.reenterPinItem.Text = "Re-enter PIN";
			this.reenterPinItem.Click += new System.EventHandler(this.reenterPinItem_Click);
			// 
			// installTknItem
			// 
			this.installTknItem.Text = "Install New Token...";
			this.installTknItem.Click += new System.EventHandler(this.installTknItem_Click);
			// 
			// helpItem
			// 
			this.helpItem.MenuItems.Add(this.helpContentsItem);
			this.helpItem.MenuItems.Add(this.helpAboutItem);
			this.helpItem.Text = "Help";
			// 
			// helpContentsItem
			// 
			this.helpContentsItem.Text = "Help Contents...";
			this.helpContentsItem.Click += new System.EventHandler(this.helpContentsItem_Click);
			// 
			// helpAboutItem
			// 
			this.helpAboutItem.Text = "About RSA LanveNex...";
			this.helpAboutItem.Click += new System.EventHandler(this.helpAboutItem_Click);
			// 
			// pinEntryLabel
			// 
			this.pinEntryLabel.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Regular);
			this.pinEntryLabel.Location = new System.Drawing.Point(4, 150);
			this.pinEntryLabel.Size = new System.Drawing.Size(154, 42);
			this.pinEntryLabel.Text = "To use a new PIN, select Re-enter PIN menu item.";
			// 
			// codeDescriptionLabel
			// 
			this.codeDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.codeDescriptionLabel.Location = new System.Drawing.Point(3, 62);
			this.codeDescriptionLabel.Size = new System.Drawing.Size(167, 18);
			this.codeDescriptionLabel.Text = "Passcode:";
			// 
			// countdownBar
			// 
			this.countdownBar.Location = new System.Drawing.Point(3, 127);
			this.countdownBar.Maximum = 59;
			this.countdownBar.Size = new System.Drawing.Size(155, 20);
			this.countdownBar.Text = "60";
			this.countdownBar.Value = 59;
			this.countdownBar.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ShowPasscode_KeyPress);
			// 
			// ShowPasscode
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.codeDescriptionLabel);
			this.Controls.Add(this.countdownBar);
			this.Controls.Add(this.codeLabel);
			this.Controls.Add(this.tokenNameLabel);
			this.Controls.Add(this.logoBox);
			this.Controls.Add(this.pinEntryLabel);
			this.Menu = this.mainMenu1;
			this.Text = "RSA LanveNex";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ShowPasscode_KeyPress);

		}
		#endregion

		#region handlers
		/// <summary>
		/// Turning the timer off for the update stops ticks from stacking if generating a code
		/// takes longer than the 2000 ms interval.
		/// </summary>
		private void countdownTimer_Tick(object sender, System.EventArgs e)
		{
			countdownTimer.Enabled = false;
			// Invoke runs UpdateProgressBar on the bar's thread and waits for it to finish before
			// the timer is restarted.
			countdownBar.Invoke(updateHandler);
			countdownTimer.Enabled = true;
		}
		/// <summary>
		/// Clearing the PIN makes the user enter it again when a ShowPasscode is next loaded.
		/// </summary>
		private void manageItem_Click(object sender, System.EventArgs e)
		{
			currentTkn.Pin = "";
			DisableEvents();
			Cursor.Current =  Cursors.WaitCursor;
			State.Instance.CurrentForm = new Management();
			DialogResult = DialogResult.OK;
			Close();
		}
		/// <summary>
		/// Removes the display space, so "1234 5678" is copied as "12345678", and passes the
		/// focused window's handle to the clipboard helper.
		/// </summary>
		private void copyItem_Click(object sender, EventArgs e)
		{
			string passcode = codeLabel.Text;
			passcode = passcode.Replace(" ", "");
			IntPtr handle = Win32.GetFocus();
			Clipboard.SetClipboardText(handle, passcode);
			
		}
		/// <summary>
		/// Shows the PIN dialog until a valid PIN is entered. Results with no case, such as Cancel,
		/// simply show the dialog again. Afterwards it re-enables the timer, resubscribes to token
		/// changes and restarts the three-minute window.
		/// </summary>
		private void reenterPinItem_Click(object sender, System.EventArgs e)
		{
			DisableEvents();
			Cursor.Current =  Cursors.WaitCursor;
			GetPin npin = new GetPin(this);
			bool success = false;
			while(!success)
			{
				DialogResult result = npin.ShowDialog();
				switch(result)
				{
					case DialogResult.Abort:
						FormAbort();
						return;
					case DialogResult.Retry:
					case DialogResult.Yes:
						DialogResult = DialogResult.OK;
						Close();
						return;
					case DialogResult.OK:
						if(npin.PinValidate())
						{
							currentTkn.Pin = npin.Pin;
							success = true;
						}
						break;
				}
			}
			countdownTimer.Enabled = true;
			currentTkn.TokenChange+=new ActiveTokenChangedHandler(currentTkn_TokenChange);
			timeZero = DateTime.Now;
			GenerateCurrentPasscode();
		}
		/// <summary>
		/// Unsubscribing with a new delegate works because delegate equality compares the target
		/// and the method.
		/// </summary>
		private void DisableEvents()
		{
			countdownTimer.Enabled = false;
			currentTkn.TokenChange-=new ActiveTokenChangedHandler(currentTkn_TokenChange);
		}
		/// <summary>
		/// Installing pauses the timer and token-change events. Cancel or failure restores them and
		/// leaves this form in place. Success or any other result clears the PIN and opens a new
		/// ShowPasscode for the installed token.
		/// </summary>
		private void installTknItem_Click(object sender, System.EventArgs e)
		{
			countdownTimer.Enabled = false;
			currentTkn.TokenChange-=new ActiveTokenChangedHandler(currentTkn_TokenChange);
			Cursor.Current =  Cursors.WaitCursor;
			TokenInstaller installer = new TokenInstaller(this);
			installer.EnableCancel = true;
			switch(installer.StartInstall())
			{
				case(TokenInstaller.installReturn.CANCEL):
				case(TokenInstaller.installReturn.FAIL):
					currentTkn.TokenChange+=new ActiveTokenChangedHandler(currentTkn_TokenChange);
					countdownTimer.Enabled = true;
					return;
				// Abort closes this form and leaves the current form as it is.
				case(TokenInstaller.installReturn.ABORT):
					DialogResult = DialogResult.Abort;
					Close();
					return;
				case(TokenInstaller.installReturn.SUCCESS):
					break;
				default:
					break;
			}
			currentTkn.Pin = "";
			Cursor.Current =  Cursors.WaitCursor;
			State.Instance.CurrentForm = new ShowPasscode();
			DialogResult = DialogResult.OK;
			Close();
		}
		private void helpContentsItem_Click(object sender, System.EventArgs e)
		{
			HelpRunner.HelpContents();
		}
		/// <summary>
		/// The about box is disposed as soon as its modal display ends.
		/// </summary>
		private void helpAboutItem_Click(object sender, System.EventArgs e)
		{
			Cursor.Current =  Cursors.WaitCursor;
			Form about = new AboutBox(this);
			about.ShowDialog();
			about.Dispose();
		}
		/// <summary>
		/// Abort without a new CurrentForm means Closing will end the program.
		/// </summary>
		private void exitItem_Click(object sender, System.EventArgs e)
		{
			countdownTimer.Enabled = false;
			DialogResult = DialogResult.Abort;
			Close();
		}
		#endregion

		/// <summary>
		/// This handler is also attached to countdownBar, so Escape works while the bar has focus.
		/// </summary>
		private void ShowPasscode_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Escape is handled the same as Exit.
			if (e.KeyChar == (char)Keys.Escape)
			{
				e.Handled = true;
				this.exitItem_Click(sender, null);
			}
		}




	}

}
