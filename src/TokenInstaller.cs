/*
 * Drives the token installation dialogs: it picks an install method from the ConfigProvider flags,
 * runs the matching flow (CTKIP download, file import, or a typed or pasted token string) and maps
 * each outcome to installReturn. When exactly one method is allowed, that flow runs directly and
 * is repeated until it succeeds or is cancelled; otherwise the user chooses one in the
 * InstallToken selection dialog. File imports are handed to InstallWorker, while token strings go
 * straight to SecIDLib.SecIDAPI_TokenImportTSF. InstallerLoop is the static entry point, and it
 * tells the user the application will exit when no install was completed.
 */
using System.Windows.Forms;
using System.IO;
using UiSmartphone.LanveNex_Interface;
using UiSmartphone.Properties;
using SecIDWrapper;

namespace UiSmartphone
{
    class TokenInstaller
    {
        /// <summary>
        /// Both are the shared singleton instances, captured once in the constructor.
        /// </summary>
        private ConfigProvider config;
        private CurrentToken currentTkn;

        //Install types
        private enum TsfInstallType { MANUAL = 0, PASTE = 1 }
        internal enum installReturn { SUCCESS = 0, CANCEL = 1, FAIL = 2, ABORT = 3 }

        /// <summary>
        /// Passed to the InstallToken dialog to decide whether it offers Cancel; it is false by
        /// default, and InstallerLoop does not set it.
        /// </summary>
        private bool enableCancel = false;
        public bool EnableCancel
        {
            get { return enableCancel; }
            set { enableCancel = value; }
        }

        private Form parent = null;

        public TokenInstaller(Form parentForm)
        {
            parent = parentForm;
            config = ConfigProvider.Instance;
            currentTkn = CurrentToken.Instance;
        }

        //Perform the installation methods
        internal installReturn StartInstall()
        {
            // StartInstall returns only SUCCESS or CANCEL, because both branches loop until one of
            // those comes back. For example, CtkipAllowed and FileAllowed true with TsfAllowed
            // false gives countMethods 2, so the selection dialog is shown; a count of zero also
            // goes to the selection dialog.
            installReturn status = installReturn.FAIL;

            if (1 == countMethods())
            {
                do
                {
                    //set cursor to busy
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    //check to see if only 1 install type is chosen. Default to that
                    if (config.CtkipAllowed)
                    {
                        //currently no test for connection
                        status = ctkipInstall();
                    }
                    // Because countMethods returned 1, only one of these three checks is true on
                    // each pass, so status comes from that flow alone.
                    if (config.FileAllowed)
                    {
                        status = importInstall();
                    }
                    if (config.TsfAllowed)
                    {
                        // On a smartphone the typed token string flow runs directly; on other
                        // devices the selection dialog is shown, where paste and the other methods
                        // can also be picked.
                        if (config.IsSmartphone)
                        {
                            //is a smartphon
                            status = tsfTypeInstall();
                        }
                        else
                        {//is a desktop or ce
                            Cursor.Current = System.Windows.Forms.Cursors.Default;//set the cursor back
                            status = showInstallSelection();
                        }
                    }
                    if (installReturn.SUCCESS == status)
                    {
                        currentTkn.Pin = "";
                        break;
                    }
                    else if (installReturn.CANCEL == status)
                    {
                        break;
                    }
                    else  //retry the install
                    {
                        // In the flows shown here only importInstall returns FAIL, for an empty
                        // file name, and that result reruns the same flow here.
                        continue;
                    }
                } while (true);
            }
            else
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;//set the cursor back
                status = showInstallSelection();
            }
            Cursor.Current = System.Windows.Forms.Cursors.Default;

            return status;
        }

        private int countMethods()
        {
            // Counts down from all three methods, one for each disallowed flag; if only TsfAllowed
            // is true the result is 3 - 2 = 1.
            int methodCount = 3;
            
            if(!config.CtkipAllowed)
            {
                methodCount--;
            }
            if(!config.FileAllowed)
            {
                methodCount--;
            }
            if(!config.TsfAllowed)
            {
                methodCount--;
            }
            return methodCount;
        }

        private installReturn showInstallSelection()
        {
            installReturn status = installReturn.SUCCESS;
            while (true)
            {
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;//set cursor to busy
                InstallToken selection = new InstallToken(parent, !enableCancel);
                selection.CancelEnabled = enableCancel;
                DialogResult dResult = selection.ShowDialog();

                //set cursor to busy
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                if (dResult == DialogResult.OK)
                {
                    // The flags are tested in this order, and when none of the first three is set
                    // the typed token string flow is the fallback.
                    if (selection.DownloadInstall)
                    {
                        status = this.ctkipInstall();
                    }
                    else if (selection.ImportInstall)
                    {
                        status = this.importInstall();
                    }
                    else if (selection.KeyCodePasteInstall)
                    {
                        status = this.tsfPasteInstall();
                    }
                    else
                    {
                        status = this.tsfTypeInstall();
                    }
                }   // fi (dResult == DialogResult.OK)
                else
                {
                    // Any dialog result other than OK ends with CANCEL, even if a flow earlier in
                    // this loop returned FAIL.
                    status = installReturn.CANCEL;
                    break;  //break out if cancel was pressed
                }

                // CANCEL or FAIL from a flow reopens the selection dialog, so backing out of one
                // method returns the user to the method choice.
                if (installReturn.SUCCESS == status)
                {
                    break;
                }
                //set cursor back
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }   // elihw

            return status;
        }

        private installReturn tsfTypeInstall()
        {
            string retTsfString = "";
            installReturn ret;

            //get tsfString
            do
            {
                // A fresh entry dialog on each attempt, prefilled with the previous string after a
                // failed install so the user can correct it instead of retyping.
                TSFManualEntry tsf = new TSFManualEntry(parent);
                if (retTsfString != "")
                {
                    tsf.TSFString = retTsfString;
                }
                DialogResult res = tsf.ShowDialog();
                //if user presses cancel return cancel
                if (res != DialogResult.OK)
                {
                    return installReturn.CANCEL;
                }
                retTsfString = tsf.TSFString;
                // doTsfInstall returns FAIL only after its Invalid entry message, so bad strings
                // loop here; SUCCESS and CANCEL (a duplicate token or a cancelled password prompt)
                // end the loop.
                ret = doTsfInstall(retTsfString);
            }
            //retry while the install failed
            while (ret == installReturn.FAIL);

            return ret;
        }

        private installReturn tsfPasteInstall()
        {
            string retTsfString = "";
            installReturn ret;

            //get tsfString
            do
            {
                // Same retry loop as tsfTypeInstall, but using the paste entry dialog.
                TSFPasteEntry tsf = new TSFPasteEntry(parent);
                if (retTsfString != "")
                {
                    tsf.TSFString = retTsfString;
                }
                DialogResult res = tsf.ShowDialog();
                //if user presses cancel return cancel
                if (res != DialogResult.OK)
                {
                    return installReturn.CANCEL;
                }
                retTsfString = tsf.TSFString;
                ret = doTsfInstall(retTsfString);
            }
            //retry while the install failed
            while (ret == installReturn.FAIL);

            return ret;
        }

        /// <summary>
        /// Tries the import with an empty passphrase first and asks for a password only when the
        /// library returns PARSETSF_ERR_PASSPHRASE_REQUIRED or PARSETSF_ERR_DECRYPT.
        /// ERR_DUPLICATE_TOKEN is treated as a duplicate and ends with CANCEL rather than FAIL, so
        /// the caller does not ask for the string again.
        /// </summary>
        private installReturn doTsfInstall(string tsfString)
        {
            int ret = 0;
            int newHandle = 0;
            string passphrase = "";

            // passphrase starts empty, so the first import tries no password. For example: the
            // empty passphrase gives PARSETSF_ERR_PASSPHRASE_REQUIRED, the user enters abc, and
            // the loop retries with abc. If that gives PARSETSF_ERR_DECRYPT, passphrase is no
            // longer empty, so Incorrect password is shown and the dialog is prefilled with abc.
            do
            {
                // newHandle is passed by ref and is used only when the return code is OK.
                ret = SecIDLib.SecIDAPI_TokenImportTSF(ref newHandle, tsfString, passphrase);
                //if successful
                if (ret == SecIDLib.OK)
                {
                    CurrentToken.Instance.changeToken(newHandle);
                    this.displayConfirmation();
                    return installReturn.SUCCESS;
                }

                if (ret == SecIDLib.ERR_DUPLICATE_TOKEN)
                {//Check if a duplicate then
                    MessageBox.Show("This token was already installed.", "Entry Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return installReturn.CANCEL;
                }
                if (ret == SecIDLib.PARSETSF_ERR_PASSPHRASE_REQUIRED || ret == SecIDLib.PARSETSF_ERR_DECRYPT)
                {//test if password is wrong
                    GetInstallPassword pWord = new GetInstallPassword(parent);
                    pWord.SetText("Enter password to complete token installation.");
                    if (passphrase != "")
                    {
                        MessageBox.Show("Incorrect password.", "Password Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        pWord.Passphrase = passphrase;
                    }
                    DialogResult passResult = pWord.ShowDialog();
                    if (passResult == DialogResult.OK)
                    {
                        passphrase = pWord.Passphrase;
                    }
                    else
                    {
                        // Cancelling the password prompt returns CANCEL, which also ends the
                        // caller's entry loop.
                        return installReturn.CANCEL;
                    }
                }
                else
                {//i.e. something else wrong
                    MessageBox.Show("Invalid entry. Try Again.", "Entry Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return installReturn.FAIL;
                }
            } while (ret != SecIDLib.OK);
            return installReturn.SUCCESS;
        }

        /// <summary>
        /// Loops on the file picker until the user cancels it or an install ends. ERR_DB_FULL,
        /// ERR_WRONG_DEVICE_ID, ERR_DUPLICATE_TOKEN, ERR_DUPLICATE_NICKNAME and ERR_UNSUPPORTED only
        /// show a message and then reopen the picker.
        /// </summary>
        private installReturn importInstall()
        {
            do
            {
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;//set cursor to busy
                // A new picker is built on each pass; the wait cursor covers its construction and
                // is reset before the picker is shown.
                FileDialog fSelect = new FileDialog(parent);
                //set cursor back to normal
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                DialogResult dResult = fSelect.ShowDialog();
                if (DialogResult.OK == dResult)
                {
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    InstallWorker installer = new InstallWorker(parent);

                    // An empty file name returns FAIL at once, and StartInstall's single-method
                    // loop answers that by running importInstall again.
                    if (fSelect.FileName.Length < 1)
                    {
                        return installReturn.FAIL;
                    }
                    int ret = installer.installFromFile(fSelect.FileName);
                    Cursor.Current = System.Windows.Forms.Cursors.Default;

                    // OK confirms and ERR_DECRYPT starts the password loop. The five listed codes
                    // show a message and fall through so the picker reopens. Any other code, such
                    // as ERR_FILE_NOT_FOUND, reopens the picker without a message.
                    if (SecIDLib.OK == ret)
                    {
                        displayConfirmation();
                        return installReturn.SUCCESS;
                    }
                    else if (SecIDLib.ERR_DECRYPT == ret)
                    {
                        Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        // One password dialog instance serves every retry for this file.
                        GetInstallPassword pWord = new GetInstallPassword(parent);
                        pWord.Filename = fSelect.FileName;
                        // ERR_DECRYPT from the file import means a password is needed. The
                        // password dialog reopens until validation passes or the user cancels, and
                        // a wrong password offers Retry or Cancel.
                        while (ret != SecIDLib.OK)
                        {
                            DialogResult passResult;
                            do
                            {
                                passResult = pWord.ShowDialog();
                            } while (passResult == DialogResult.OK && !pWord.ValidatePassword());

                            if (DialogResult.OK == passResult)
                            {
                                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                ret = installer.installFromFilePwd(fSelect.FileName, pWord.Passphrase);
                                Cursor.Current = System.Windows.Forms.Cursors.Default;
                                if (SecIDLib.OK == ret)
                                {
                                    displayConfirmation();
                                    return installReturn.SUCCESS;
                                }
                                else if (SecIDLib.ERR_DECRYPT == ret)
                                {
                                    // Retry leaves ret as ERR_DECRYPT, so the while loop shows the
                                    // same password dialog again.
                                    if (DialogResult.Cancel == displayPasswordIncorrect())
                                    {
                                        return installReturn.CANCEL;
                                    }
                                }
                                else
                                {
                                    // Any code other than OK or ERR_DECRYPT after a password
                                    // attempt ends with CANCEL instead of reopening the picker.
                                    displayInstallError("");
                                    return installReturn.CANCEL;
                                }
                            }
                            else
                            {
                                return installReturn.CANCEL;
                            }
                        }
                    }
                    else if (SecIDLib.ERR_WRONG_DEVICE_ID == ret)
                    {
                        displayInstallError(" Token is bound to another device.");
                    }
                    else if (SecIDLib.ERR_DUPLICATE_TOKEN == ret)
                    {
                        MessageBox.Show(System.IO.Path.GetFileName(fSelect.FileName) + " is a duplicate token. Token not installed.", "Duplicate Token", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_DUPLICATE_NICKNAME == ret)
                    {
                        MessageBox.Show("Token could not be installed.  Token has the same name as a previously installed token.", "Duplicate Token", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_DB_FULL == ret)
                    {
                        MessageBox.Show("Token could not be installed. Maximum number of tokens already installed.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_UNSUPPORTED == ret)
                    {
                        MessageBox.Show("Token " + System.IO.Path.GetFileName(fSelect.FileName) + " failed to install.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    break;
                }
            }
            while (true);
            // Reached only when the user closes the picker without OK.
            return installReturn.CANCEL;
        }

        /// <summary>
        /// Also called from InstallWorker.InstallFiles; extraText is appended directly, so callers
        /// begin it with a space, as in " Token is bound to another device.".
        /// </summary>
        public static void displayInstallError(string extraText)
        {
            MessageBox.Show("Token could not be installed." + extraText, "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private installReturn ctkipInstall()
        {
            // Values from the last attempt are carried into the next Download dialog, so after a
            // failed download the activation code and URL are shown again.
            string actCode = "";
            string url = "";

            do
            {
                //show on screen activation page
                Download downloadPage = new Download(parent);
                if (actCode != "")
                {
                    downloadPage.ActivationCode = actCode;
                }
                if (url != "")
                {
                    downloadPage.ctkipURL = url;
                }
                DialogResult dResult = downloadPage.ShowDialog();
                if (dResult != DialogResult.OK)
                {
                    break;
                }
                actCode = downloadPage.ActivationCode;
                url = downloadPage.ctkipURL;
                // InProgress receives the activation code and URL, and an OK result from it counts
                // as a completed download; any other result shows the download error and reopens
                // the Download page.
                InProgress progress = new InProgress(parent, actCode, url);
                DialogResult progressResult = progress.ShowDialog();
                if (progressResult == DialogResult.OK)
                {
                    displayConfirmation();
                    return installReturn.SUCCESS;
                }
                else
                {//Display messageBox "An error has occured while downloading the token" 
                    MessageBox.Show(Resources.INSTALL_errorDownload, Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
           }
           while (true);
           // Reached only when the Download page is closed without OK.
           return installReturn.CANCEL;
       }

        private void displayConfirmation()
        {
            // Reads the CurrentToken name at call time, so it must run after the new token is made
            // current; the file and token-string paths call changeToken before reaching here.
            MessageBox.Show("Token " + CurrentToken.Instance.Name + " successfully installed.",
                "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private DialogResult displayPasswordIncorrect()
        {
            // Returns the button pressed, Retry or Cancel; importInstall treats only Cancel as
            // ending the install.
            return MessageBox.Show("Incorrect password", Resources.G_error, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
        }

        public static installReturn InstallerLoop()
        {
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            while (true)
            {
                // Each pass builds a new installer with no parent form and EnableCancel left
                // false. Because StartInstall returns only SUCCESS or CANCEL, CANCEL shows the
                // exit notice and is returned, while SUCCESS breaks out and SUCCESS is returned.
                TokenInstaller installer = new TokenInstaller(null);
                installReturn installResult = installer.StartInstall();
                if (installReturn.CANCEL == installResult || installReturn.ABORT == installResult)
                {
                    MessageBox.Show("There are no tokens installed. The application will exit.", "Install Cancelled", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return installResult;
                }
                if (installReturn.CANCEL == installResult)
                {
                    continue;
                }
                break;
            }
            return installReturn.SUCCESS;
        }
    }
}
