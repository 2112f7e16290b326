using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UiSmartphone.LanveNex_Interface;
using SecIDWrapper;

namespace UiSmartphone
{
	/// <summary>
	/// Screen for managing installed tokens. Every exit path either sets State.Instance.CurrentForm
	/// to the next form to run or sets DialogResult to Abort so the caller ends the application.
	/// </summary>
	internal class Management : Form
	{
		System.Windows.Forms.PictureBox logoPicBox;
		System.Windows.Forms.ListView tokenListBox;
		ConfigProvider configuration;
		System.Windows.Forms.MenuItem mainMenu;
		TokenWorker worker;
		System.Windows.Forms.MenuItem displayCode;
		System.Windows.Forms.MenuItem editName;
		System.Windows.Forms.MenuItem showInfoItem;
		System.Windows.Forms.MenuItem tokenPwd;
		System.Windows.Forms.MenuItem menuItem6;
		System.Windows.Forms.MenuItem delTkn;
		System.Windows.Forms.MenuItem menuItem8;
		System.Windows.Forms.MenuItem installTkn;
		System.Windows.Forms.MenuItem menuItem10;
		System.Windows.Forms.MenuItem helpItem;
		System.Windows.Forms.Label titleLabel;

		System.Windows.Forms.MenuItem contents;
		System.Windows.Forms.MenuItem about;
		System.Windows.Forms.MenuItem okMenu;
		System.Windows.Forms.MenuItem exitItem;
		bool refreshingList;
		System.Windows.Forms.ColumnHeader columnHead;
		System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Set by SetNextState so Management_Closed does not overwrite the next form it already
		/// chose.
		/// </summary>
		bool restart;

		// Specifies the action to take on closing, for readability
		internal enum actions
		{
			DISPLAY_CODE, 
			EDIT_NAME, 
			SHOW_INFO, 
			CHANGE_PWD,
			DEL_TKN,
			INSTALL_TKN,
			SETTINGS,
			ABOUT,
			HELP,
		};

		internal Management()
		{            
			worker = new TokenWorker();
            configuration = ConfigProvider.Instance;
			InitializeComponent();
			// Cleared before any handler can run, so only an explicit SetNextState call marks this
			// close as a planned transition.
			restart = false;			
			displayCode.Text = Properties.Resources.MANAGE_tokencode;
			editName.Text = Properties.Resources.MANAGE_changeName; 
			showInfoItem.Text = Properties.Resources.MANAGE_show;
			tokenPwd.Text = Properties.Resources.MANAGE_token_pwd;
			delTkn.Text = Properties.Resources.MANAGE_delete;
			installTkn.Text = Properties.Resources.G_install;
			helpItem.Text = Properties.Resources.G_help;
			contents.Text = Properties.Resources.G_helpContents;
			about.Text = Properties.Resources.G_about;
			okMenu.Text = Properties.Resources.G_ok;
			exitItem.Text = Properties.Resources.G_exit;
			mainMenu.Text = Properties.Resources.G_menu;
			
			SizeControls();
			refreshingList = false;

			// The list is filled before the event handlers below are attached, so this first fill
			// does not go through Management_GotFocus.
			RefreshList();

			this.GotFocus += new System.EventHandler (this.Management_GotFocus);
			this.Closed += new System.EventHandler (this.Management_Closed);			
			// The list holds the focus, so the form sees Escape only ahead of it.
			this.KeyPreview = true;
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.OnKeyPress);
		}

		private void SizeControls()
		{
			int width = this.Width;

			this.logoPicBox.Image = LogoGetter.Instance.Logo;
			this.logoPicBox.Size = new Size(width - 4, 26);
			this.titleLabel.Size = new Size(width - 4, 20);
			this.titleLabel.Text = Properties.Resources.MANAGE_manage;
			this.tokenListBox.HeaderStyle = ColumnHeaderStyle.None;
			this.tokenListBox.View = View.Details;
			this.tokenListBox.FullRowSelect = true;
			// Leaves about an eighth of the width as margin. On a 176 pixel wide form the list is
			// 154 wide and its only column is 139.
			this.tokenListBox.Width = width - (width / 8);
			this.columnHead.Width = this.tokenListBox.Width - 15;
		}

		private void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Escape is treated the same as pressing OK: go back to the tokencode display.
			if(e.KeyChar == (char)Keys.Escape)
			{
				e.Handled = true;
				okMenu_Click(sender, e);
			}
		}

		private void Management_Closed(object sender, System.EventArgs e)
		{
			// A planned transition has already set the next form. Overwriting it here would
			// discard that choice.
			if(!restart)
			{
				// None is included because a plain close leaves DialogResult unset. Abort is
				// excluded so exit paths fall through without a next form.
				if(DialogResult == DialogResult.OK || DialogResult == DialogResult.None)
				{
                    Cursor.Current = Cursors.WaitCursor;
					State.Instance.CurrentForm = new ShowPasscode();
				}
			}
		}

		// If the user clicks back to the application, refresh the list
		// of tokens.
		private void Management_GotFocus(object sender, System.EventArgs e)
		{ 
			// GotFocus can fire while the form is hidden during a state change. Rebuilding the
			// list then would be wasted work.
			if(Visible)
			{
				RefreshList();
			}
		}

		// This method refreshes the names of the tokens in the token list.
		// The reason it is necessary to do this rather than simply reading
		// in from the list when needed is that the the user can change the name 
		// of a token. The goal here is to eliminate the need to restart
		// the application if the name of a token changes.
		private void RefreshList()
		{
			// Clearing and refilling the list raises SelectedIndexChanged. The flag stops those
			// events from changing the active token.
			refreshingList = true;
			tokenListBox.Enabled = true;
			tokenListBox.Items.Clear();
			// A new worker is created so the names are read afresh after a rename, delete or
			// install.
			worker = new TokenWorker();
			ArrayList tokenNames = worker.getTknNameList();
			
			foreach(string name in tokenNames)
			{
				ListViewItem lItem = new ListViewItem();
				lItem.Text = name;
				tokenListBox.Items.Add(lItem);
			}

			// CurrentToken.Index is treated as 1-based below, except in demo mode with a single
			// token, where it is used directly.
			int i = CurrentToken.Instance.Index;
			
			// Select the current token in the lists.
			if(tokenListBox.Items.Count > 0)
			{
				// In demo mode with more than one token, and outside demo mode, index 1 is the
				// first list row, so an index below 1 is clamped to the first row.
				if(configuration.DemoEnabled && worker.getTknCount() > 1)
				{
					if(i < 1)
					{
						i = 1;
					}
					tokenListBox.Items[i - 1].Selected = true;
					tokenListBox.Items[i - 1].Focused = true;
				} 
				else if(!configuration.DemoEnabled)
				{
					if(i < 1)
					{
						i = 1;
					}
					tokenListBox.Items[i - 1].Selected = true;
					tokenListBox.Items[i - 1].Focused = true;
				} 
				else
				{
					// In demo mode with one token, the index is used directly as a list row. It
					// must be 0 here, or this line throws.
					tokenListBox.Items[i].Selected = true;
					tokenListBox.Items[i].Focused = true;
				}
			}
			refreshingList = false;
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.okMenu = new System.Windows.Forms.MenuItem();
			this.mainMenu = new System.Windows.Forms.MenuItem();
			this.displayCode = new System.Windows.Forms.MenuItem();
			this.editName = new System.Windows.Forms.MenuItem();
			this.showInfoItem = new System.Windows.Forms.MenuItem();
			this.tokenPwd = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.delTkn = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.contents = new System.Windows.Forms.MenuItem();
			this.about = new System.Windows.Forms.MenuItem();
			this.exitItem = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.installTkn = new System.Windows.Forms.MenuItem();
			this.logoPicBox = new System.Windows.Forms.PictureBox();
			this.tokenListBox = new System.Windows.Forms.ListView();
			this.columnHead = new System.Windows.Forms.ColumnHeader();
			this.titleLabel = new System.Windows.Forms.Label();

			this.mainMenu1.MenuItems.Add(this.okMenu);
            this.mainMenu1.MenuItems.Add(this.mainMenu);

            this.okMenu.Text = "OK";
            this.okMenu.Click += new System.EventHandler(this.okMenu_Click);

            this.mainMenu.MenuItems.Add(this.displayCode);
            this.mainMenu.MenuItems.Add(this.editName);
            this.mainMenu.MenuItems.Add(this.showInfoItem);
            this.mainMenu.MenuItems.Add(this.tokenPwd);
            this.mainMenu.MenuItems.Add(this.menuItem6);
            this.mainMenu.MenuItems.Add(this.delTkn);
            this.mainMenu.MenuItems.Add(this.menuItem8);
            if (configuration.InstallAllowed)
			{
				this.mainMenu.MenuItems.Add(this.installTkn);		
				this.mainMenu.MenuItems.Add(this.menuItem10);
			}
			this.mainMenu.MenuItems.Add(this.helpItem);
            this.mainMenu.MenuItems.Add(this.exitItem);
            this.mainMenu.Text = "Menu";

            this.displayCode.Text = "Get Tokencode";
            this.displayCode.Click += new System.EventHandler(this.displayCode_Click);

            this.editName.Text = "Change Name...";
            this.editName.Click += new System.EventHandler(this.editName_Click);

            this.showInfoItem.Text = "Show Info";
            this.showInfoItem.Click += new System.EventHandler(this.showInfoItem_Click);

            this.tokenPwd.Text = "Token Password...";
            this.tokenPwd.Click += new System.EventHandler(this.tokenPwd_Click);

            this.menuItem6.Text = "-";

            this.delTkn.Text = "Delete Token";
            this.delTkn.Click += new System.EventHandler(this.delTkn_Click);

            this.menuItem8.Text = "-";

            this.helpItem.MenuItems.Add(this.contents);
            this.helpItem.MenuItems.Add(this.about);
            this.helpItem.Text = "Help";

            this.contents.Text = "Contents...";
            this.contents.Click += new System.EventHandler(this.contents_Click);

            this.about.Text = "About Example LanveNex";
            this.about.Click += new System.EventHandler(this.about_Click);

            this.exitItem.Text = "Exit";
            this.exitItem.Click += new System.EventHandler(this.exitItem_Click);

            this.menuItem10.Text = "-";

            this.installTkn.Text = "Install New Token...";
            this.installTkn.Click += new System.EventHandler(this.installTkn_Click);

            // 
			// logoPicBox
			// 
			this.logoPicBox.Location = new System.Drawing.Point(4, 0);
			this.logoPicBox.Size = new System.Drawing.Size(234, 26);
			// 
			// tokenListBox
			// 
			this.tokenListBox.Columns.Add(this.columnHead);
			this.tokenListBox.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Regular);
			this.tokenListBox.Location = new System.Drawing.Point(4, 60);
			this.tokenListBox.Size = new System.Drawing.Size(169, 100);
			this.tokenListBox.View = System.Windows.Forms.View.List;
			this.tokenListBox.SelectedIndexChanged += new System.EventHandler(this.tokenListBox_SelectedIndexChanged);
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.titleLabel.Location = new System.Drawing.Point(4, 30);
			this.titleLabel.Size = new System.Drawing.Size(234, 19);
			this.titleLabel.Text = "Manage Tokens";
			// 
			// Management
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.tokenListBox);
			this.Controls.Add(this.logoPicBox);
			this.Menu = mainMenu1;
			this.Text = "Example LanveNex";
			this.Resize += new System.EventHandler (this.Management_Resize);
			this.Load += new System.EventHandler(this.Management_Load);
		}
		#endregion

		private void Management_Load(object sender, System.EventArgs args)
		{
            Cursor.Current = Cursors.Default;

            // Make it so that the box is focused when the form first loads. This is
			// mainly to prevent the user from using the keyboard to trigger events on
			// the logo graphic.
			tokenListBox.Focus();
		}

		// This method makes sure that the list is not being refreshed while the
		// selection changes. It sets the current token to the token
		// selected in the token list, and updates the Active Token object with
		// the new token.
		private void tokenListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Ignores the selection changes that RefreshList itself causes.
			if(! refreshingList)
			{				
				CurrentToken current = CurrentToken.Instance;
				int index = selectedTokenIndex();
				// A negative value means nothing is selected or the name was not found. The active
				// token is then left unchanged.
				if(index >= 0)
				{
					current.changeToken(index);
				}
			}
		}

		// When the user elects to delete a token, this
		// method is called to determine if the user really meant to do that.
		// If they did, then the token is deleted, and the token list is
		// refreshed.
		internal void confirmDelete()
		{
			DialogResult sel = MessageBox.Show("Are you sure you want to delete " + CurrentToken.Instance.Name + "?",
				"Confirm Delete", MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if(sel == DialogResult.Yes)
			{
				CurrentToken current = CurrentToken.Instance; 
				// The index comes from the selected row's name. The confirmation message above,
				// however, uses the current token's name.
				int tokenIndex = selectedTokenIndex();
				if(tokenIndex < 0)
				{
					return;
				}
				// A nonzero return means failure. The code below runs after a failure as well as
				// after a success.
				int ret = SecIDLib.SecIDAPI_TokenDelete(tokenIndex);
				
				if(ret != SecIDLib.OK)
				{															
					MessageBox.Show("Could not delete token.", "Delete error",
						MessageBoxButtons.OK, MessageBoxIcon.Error, 
						MessageBoxDefaultButton.Button1);
				}
				// In "Long Term" mode, deleting the last token should cause the manage
				// tokens screen to close and open the install screen - after all, one
				// token MUST be installed to continue using the application.
				if(!ConfigProvider.Instance.DemoEnabled)
				{
					// An active index of 0 is taken to mean the deleted token was the active one,
					// so another token must be chosen or installed.
					if(worker.getActiveTokenIndex() == 0)
					{
						if(worker.getTknCount() >= 2)
						{
							// Selects the first remaining token using the 1-based index.
							current.changeToken(1);
						}
						else
						{
							// No tokens are installed, and the admin has
							// removed install options from the configuration.
							// The application cannot continue.
							if(!configuration.InstallAllowed)
							{
								MessageBox.Show("There are no tokens installed, and your administrator has removed all installation options. The application cannot continue in this configuration. The application will exit.", 
									"No Inatall Options Error", MessageBoxButtons.OK, MessageBoxIcon.Error, 
									MessageBoxDefaultButton.Button1);
								
								// Exit is only requested here. Abort is still set and the form
								// closed so the caller does not run any next form.
								Application.Exit();
								DialogResult = DialogResult.Abort;
								Close();
								return;
							}
							else if(TokenInstaller.InstallerLoop() != TokenInstaller.installReturn.SUCCESS)
							{	
								DialogResult = DialogResult.Abort;
								Close();
								return;                                
							}
							else
							{
								// Installation succeeded, so the new token is shown straight away.
								SetNextState(new ShowPasscode());
								return;
							}
						}
					}
				}
				else
				{
					// Demo mode, after deleting the last token,
					// set the current token to the first entry.
					if(worker.getTknCount() == 1)
					{
                        // Demo mode with one token left: index 0 is the entry used when only the
                        // demo token remains.
                        current.changeToken(0);
						SetNextState(new ShowPasscode());
						return;
					}
					else
					{
                        current.changeToken(1);
					}			
				}
				RefreshList();
			}
		}

		// Execute a state change by setting the given form as the current
		// state, so when this form exits, the new one will run.
		private void SetNextState(Form nextForm)
		{     
			// Must be set before Close, because Management_Closed reads it during Close.
			restart = true;

            Cursor.Current = Cursors.WaitCursor;

			State.Instance.CurrentForm = nextForm;
			// OK lets the caller run the form just stored in State.
			DialogResult = DialogResult.OK;
			Close();
		}

		private int selectedTokenIndex()
		{
			if(tokenListBox.SelectedIndices.Count > 0)
			{
				// The row is mapped back by name, so token indexes depend on names that
				// getTokenIndex can resolve.
				string name = tokenListBox.Items[tokenListBox.SelectedIndices[0]].Text;
				return worker.getTokenIndex(name);                
			}
			return -1;
		}


		// Close this window and go back to the tokencode display window.
		private void displayCode_Click(object sender, System.EventArgs e)
		{
			okMenu_Click(sender, e);
		}

		// Display the "Token Info" dialog, showing all the info about the
		// currently selected token, then reopen this window.
		private void showInfoItem_Click(object sender, System.EventArgs e)
		{
            int index = selectedTokenIndex();
            if (index >= 0)
            {
                Cursor.Current = Cursors.WaitCursor;
                Form tokenInfo = new TokenInfo(this, index);
                tokenInfo.ShowDialog();
            }
            // This form is always replaced by a fresh Management, even when nothing was selected.
            SetNextState(new Management());
		}

		// Start the "Change Password" sequence to change the password for 
		// the seleted token.
		private void tokenPwd_Click(object sender, System.EventArgs e)
		{
			ChangePassphrase pwdWindow = new ChangePassphrase(this);
			CurrentToken current = CurrentToken.Instance;
			bool hasPwd = false;
			
			// If the current token has a password, verify it with the
			// user first.
			if(current.HasPassword)
			{
				hasPwd = true;
				// Starts as Retry to enter the loop. Only a validated OK, Cancel, Abort or No ends
				// it.
				DialogResult pval = DialogResult.Retry;
				while(pval == DialogResult.Retry)
				{
					GetInstallPassword locPwd = new GetInstallPassword(this);
					locPwd.SetText("Enter Password for " + current.Name + ":");
					pval = locPwd.ShowDialog();
					if(pval == DialogResult.OK)
					{
						if(! GetPassword.ValidatePwd(locPwd.Passphrase))
						{
							pval = DialogResult.Retry;
						}
					}
				}
				if(pval == DialogResult.Cancel)
				{
					SetNextState(new Management()); 
					return;
				}
				else if(pval == DialogResult.Abort)
				{
					DialogResult = DialogResult.Abort;						
					Close();
					return;
				}
				else if(pval == DialogResult.No)
				{
					// No ends the flow like OK: close and return to the tokencode display.
					DialogResult = DialogResult.OK;
					Close();
					return;
				}
			}
			// If we got past the preceding loop, the user entered the correct password, 
			// so continue with the change password procedure.
			if(pwdWindow.ShowDialog() == DialogResult.OK)
			{
				// An unchecked prompt, or two empty fields, means the password should be removed.
				// That only happens if the token currently has one.
				if(! pwdWindow.PromptChecked || (pwdWindow.NewPass == "" && pwdWindow.ConfirmPass == ""))
				{
					// The prompt checkbox was not checked, and there is a password on the current
					// token, so it MUST be removed to cancle the prompt option.
					if(current.HasPassword)
					{
						int removeVal = removePwd();
						if(removeVal != SecIDLib.OK)
						{
							DialogResult setVal = setPwdError();
							if(setVal == DialogResult.Retry)
							{
								// Retry restarts the whole flow recursively; the inner call picks
								// the next form, so this one returns.
								tokenPwd_Click(sender, e);
								return;
							}
						}
					}
				}
				else
				{	// The check box is checked and the two password fields match,
					// so we can verify the new password.						
					if(pwdWindow.NewPass == pwdWindow.ConfirmPass)
					{							
						// Authorized with the current password, which the prompt above has just
						// validated.
						int setVal = SecIDLib.SecIDAPI_TokenSetPassphrase(selectedTokenIndex(), 
							current.Password, 
							pwdWindow.NewPass);
								
						if(setVal != SecIDLib.OK)
						{
							DialogResult ret = setPwdError();
							if(ret == DialogResult.Retry)
							{
								tokenPwd_Click(sender, e);
								return;
							}									
						}
						else
						{
							if(hasPwd)
                                MessageBox.Show(Properties.Resources.MANAGE_pwdSuccess, Properties.Resources.G_success,
									MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
							else
                                MessageBox.Show(Properties.Resources.MANAGE_pwdEnabled, Properties.Resources.G_success,
									MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
						}
					}
					else
					{
						DialogResult result = MessageBox.Show(Properties.Resources.MANAGE_matchError, Properties.Resources.MANAGE_pwdError,
							MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

						if(result == DialogResult.Retry)
						{
							tokenPwd_Click(sender, e);
							return;
						}
					}
				}
			}
			SetNextState(new Management());
		}

        //remove the tokenpassword!
		private int removePwd()
		{
			CurrentToken current = CurrentToken.Instance;
			
			DialogResult confirm = MessageBox.Show(Properties.Resources.MANAGE_sureDisable, 
				Properties.Resources.MANAGE_securityWarning, 
				MessageBoxButtons.OKCancel, 
				MessageBoxIcon.Warning, 
				MessageBoxDefaultButton.Button1);

			if(confirm == DialogResult.OK)
			{
				// An empty new passphrase disables the password. The confirmation message is shown
				// only when setVal reports success.
				int setVal = SecIDLib.SecIDAPI_TokenSetPassphrase(selectedTokenIndex(), current.Password, ""); 
				if(setVal == SecIDLib.OK)
                MessageBox.Show("Password disabled.", "Confirmation",
						MessageBoxButtons.OK, MessageBoxIcon.Information, 
						MessageBoxDefaultButton.Button1);
				return setVal;
			} 
			// A cancelled confirmation counts as success, so no error prompt is shown.
			return SecIDLib.OK;
		}

		private DialogResult setPwdError()
		{
			return MessageBox.Show("Error changing password settings.", 
				"Setting Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, 
				MessageBoxDefaultButton.Button1);			           
		}

		// Close this window and go back to the tokencode display window.
		private void okMenu_Click(object sender, System.EventArgs e)
		{
			SetNextState(new ShowPasscode());
			// SetNextState has already closed the form. This second Close does not undo the next
			// state it set.
			Close();
		}

		// Close this window, and Exit the application.
		private void exitItem_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Abort;
			Close();
		}

		// Delete the current token.
		private void delTkn_Click(object sender, System.EventArgs e)
		{
			confirmDelete();
		}

		// Display the application help contents.
		private void contents_Click(object sender, System.EventArgs e)
		{
			HelpRunner.HelpContents();
		}

		// Display the "About" dialog box, then reopen this window.
		private void about_Click(object sender, System.EventArgs e)
		{
            Cursor.Current = Cursors.WaitCursor;
            Form about = new AboutBox(this);
			about.ShowDialog();
			about.Dispose();
            SetNextState(new Management());
		}

		// Start the install mode, which will guide the user through the
		// configured installation steps.
		private void installTkn_Click(object sender, System.EventArgs e)
		{
			TokenInstaller setup = new TokenInstaller(this);
			// Cancel is allowed here because tokens already exist, unlike the forced install after
			// the last token is deleted.
			setup.EnableCancel = true;
			TokenInstaller.installReturn val = setup.StartInstall();

			switch(val)
			{
				case TokenInstaller.installReturn.SUCCESS:
					SetNextState(new ShowPasscode());
					break;
				case TokenInstaller.installReturn.ABORT:
					DialogResult = DialogResult.Abort;
					Close();
					return;
				default:
					SetNextState(new Management());
					return;
			}
		}

		// Switch to the dialow that allows the user to change the name of the 
		// currently active token.
		private void editName_Click(object sender, System.EventArgs e)
		{
			// The index is taken before the dialog is shown, so the name is set on the row that
			// was selected at that moment.
			int index = selectedTokenIndex();
			Cursor.Current = Cursors.WaitCursor;
			ChangeName changeName = new ChangeName(this);
			DialogResult val = changeName.ShowDialog();

			if(val == DialogResult.OK)
			{									
				int ret = SecIDLib.SecIDAPI_TokenSetName(index, changeName.NewName);
				
				if(ret == SecIDLib.OK)
				{
					// Shows CurrentToken's name as it reads after SetName. The rename is made on
					// the selected index.
					MessageBox.Show(Properties.Resources.MANAGE_tokenNameChange + CurrentToken.Instance.Name,
                        Properties.Resources.G_success,
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(Properties.Resources.MANAGE_errorChangingName, Properties.Resources.G_error,
						MessageBoxButtons.OK, MessageBoxIcon.Error, 
						MessageBoxDefaultButton.Button1);
				}		
			}
			SetNextState(new Management());
		}

		private void Management_Resize(object sender, System.EventArgs e)
		{ 
			SizeControls();
		}
	}
}
