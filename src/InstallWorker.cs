/*
 * Imports token files and CTKIP-provisioned tokens through SecIDLib, and makes each imported
 * handle the current token through CurrentToken.Instance.changeToken. The single-file and CTKIP
 * methods pass the raw library code back so that callers such as TokenInstaller can react to it.
 * installAllFiles gathers .sdtid candidates from My Documents (or its storage path), the
 * application directory and storage-card folders, then hands them to InstallFiles. InstallFiles
 * asks the user about each file, retries encrypted ones with a password dialog and reports every
 * outcome in a message box. parentForm is kept only so that password dialogs opened here have an
 * owner.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using UiSmartphone.LanveNex_Interface;
using SecIDWrapper;

namespace UiSmartphone
{
    /// <summary>
    /// Wraps the SecIDLib import calls and makes each imported token current. Callers receive the
    /// raw library return code, for example ERR_DECRYPT when a password is needed or
    /// ERR_DUPLICATE_TOKEN for a duplicate.
    /// </summary>
    class InstallWorker
    {
        /// <summary>
        /// Owner passed to the GetInstallPassword dialogs that InstallFiles creates; the
        /// constructor stores whatever it receives, so a caller that has no form passes null
        /// through.
        /// </summary>
        private Form parentForm = null;

        public InstallWorker(Form parentForm)
        {
            this.parentForm = parentForm;
        }

        /// <summary>
        /// Returns OK only when the file exists and the library import succeeds, and only then is
        /// the handle made current, so a failed import leaves the current token unchanged. The
        /// nickname buffer is passed to the import but is not read afterwards.
        /// </summary>
        internal int installFromFile(string filename)
        {
            int handle = 0;
            int ret = SecIDLib.ERR_FILE_NOT_FOUND;

            StringBuilder nickname = new StringBuilder();
            // When the file does not exist the library is not called and ERR_FILE_NOT_FOUND is returned.
            if (File.Exists(filename) == true)
            {
                // The import is tried first with an empty password. Encrypted files then produce
                // ERR_DECRYPT, which the callers use to ask for a password.
                ret = SecIDLib.SecIDAPI_TokenImport(ref handle, filename, "", nickname);
                // The early return keeps a handle from a failed import away from changeToken.
                if (ret != SecIDLib.OK)
                {
                    return ret;
                }
                CurrentToken.Instance.changeToken(handle);
            }
            return ret;
        }

        /// <summary>
        /// Provisions a token over CTKIP from an activation code and server URL, sending a fixed
        /// XML descriptor (version, manufacturer, form factor) as the provisioning data. On OK the
        /// returned handle becomes current, and any other code is returned unchanged.
        /// </summary>
        internal int ctkipInstall(string actCode, string url)
        {
            string prData = "<?xml version=\"1.0\"?><ProvisioningData><Version>2.2.0.0</Version><Manufacturer>RSA Security, RENRILIO</Manufacturer><FormFactor>Windows Mobile</FormFactor></ProvisioningData>";

            int handle = 0;
            int ret = SecIDLib.SecIDAPI_TokenImportCTKIP(actCode, prData, url, ref handle);
            if (ret != SecIDLib.OK)
            {
                // CTKIP_ERROR_CERTAUTH gets its own certificate message here. The caller still receives the code
                // and may report an error as well.
                if (ret == SecIDLib.CTKIP_ERROR_CERTAUTH)
                {
                    MessageBox.Show(Properties.Resources.INSTALL_errorCertAuth, Properties.Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return ret;
            }
            CurrentToken.Instance.changeToken(handle);
            return ret;
        }
        // Install using passphrase
        internal int installFromFilePwd(string filename, string password)
        {
            // Same flow as installFromFile but with the caller's passphrase; a wrong passphrase
            // comes back as ERR_DECRYPT, which InstallFiles and TokenInstaller.importInstall treat
            // as a cue to ask again. The extra brace block only scopes nickname.
            int handle = 0;
            int ret = SecIDLib.ERR_FILE_NOT_FOUND;
            {
                StringBuilder nickname = new StringBuilder();
                if (File.Exists(filename) == true)
                {
                    ret = SecIDLib.SecIDAPI_TokenImport(ref handle, filename, password, nickname);
                    if (ret != SecIDLib.OK)
                    {
                        return ret;
                    }
                    CurrentToken.Instance.changeToken(handle);
                }
                return ret;
            }
        }

        //install all files in My Documents folder
        internal int installAllFiles()
        {
            int ret = SecIDLib.ERR_FILE_NOT_FOUND;
            // Candidates are collected in search order and then offered in that order, so files in
            // My Documents come before those in the application directory and on storage cards.
            System.Collections.ArrayList installFiles = new System.Collections.ArrayList();
            //first get the files from My Documents (and storage card persumably)
            GetMyDocsFiles(ref installFiles);
            //get files from application directory
            GetAppDirFiles(ref installFiles);
            //get files from root directory
            GetRootFiles(ref installFiles);

            InstallFiles(installFiles);
            return ret;
        }

        /// <summary>
        /// Get any .sdtid files in the My Documents directory of CE devices
        /// </summary>
        private static void GetMyDocsFiles(ref System.Collections.ArrayList installFiles)
        {
            //My documents
            DirectoryInfo currDirInfo = new DirectoryInfo("/My Documents/");
            // A file is kept when its lower-cased name ends in sdtid, so TOKEN.SDTID matches. Only
            // a DirectoryNotFoundException for /My Documents/ triggers the fallback to /Storage/My
            // Documents/; other exceptions reach the caller, and a missing fallback folder simply
            // adds nothing.
            try
            {
                foreach (FileInfo fileInf in currDirInfo.GetFiles())
                {//found something
                    if (fileInf.Name.ToLower().EndsWith("sdtid"))
                        installFiles.Add(fileInf.FullName);
                }
            }
            catch (DirectoryNotFoundException)
            {
                //try storage card
                currDirInfo = new DirectoryInfo("/Storage/My Documents/");
                try
                {
                    foreach (FileInfo fileInf in currDirInfo.GetFiles())
                    {//found something
                        if (fileInf.Name.ToLower().EndsWith("sdtid"))
                            installFiles.Add(fileInf.FullName);
                    }
                }
                catch (DirectoryNotFoundException) { }
            }
        }

        private static void GetAppDirFiles(ref System.Collections.ArrayList installFiles)
        {
            // Directory of the running assembly; unlike the My Documents search this one has no
            // try block, so an exception from GetFiles reaches installAllFiles.
            string appDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            DirectoryInfo currDirInfo = new DirectoryInfo(appDir);
            foreach (FileInfo fileInf in currDirInfo.GetFiles())
            {
                if (fileInf.Name.ToLower().EndsWith("sdtid"))
                    installFiles.Add(fileInf.FullName);
            }
        }
        private static void GetRootFiles(ref System.Collections.ArrayList installFiles)
        {
            DirectoryInfo rootDir = new DirectoryInfo("\\");
            // A root-level directory counts as a storage card only when both the Directory and
            // Temporary bits are set, because the masked value must equal the whole mask; a plain
            // folder with only Directory set is skipped. Only the top level of each card is
            // searched.
            FileAttributes storageCardAttributes = (FileAttributes.Directory | FileAttributes.Temporary);

            foreach (DirectoryInfo currDirInfo in rootDir.GetDirectories())
            {
                if ((currDirInfo.Attributes & storageCardAttributes) == storageCardAttributes)
                {
                    foreach (FileInfo fileInf in currDirInfo.GetFiles())
                    {//found something
                        if (fileInf.Name.ToLower().EndsWith("sdtid"))
                            installFiles.Add(fileInf.FullName);
                    }//for	
                }// if 
            }//for
        }

        /// <summary>
        /// Walks the list in order and asks Yes/No for each file, and No skips the file without any
        /// library call. installFromFile runs first; only ERR_DECRYPT leads into the password loop,
        /// and every other code is reported directly by the chain below. No outcome for one file
        /// stops the remaining files from being offered.
        /// </summary>
        public void InstallFiles(System.Collections.ArrayList installFiles)
        {
            foreach(string file in installFiles)
            {
                DialogResult yesOrNo = MessageBox.Show(System.String.Format(Properties.Resources.INSTALL_foundFile, System.IO.Path.GetFileName(file), System.IO.Path.GetDirectoryName(file)),
                        Properties.Resources.INSTALL_tokenInstall, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                if(DialogResult.Yes == yesOrNo)
                {
                    int retTokImport = this.installFromFile(file);

                    //test if we need a password, prompt if needed
                    if (SecIDLib.ERR_DECRYPT == retTokImport)
                    {
                        // Each pass opens a fresh GetInstallPassword dialog. The loop ends when
                        // the import returns OK, when the user cancels either the password dialog
                        // or the Retry/Cancel box, or after any other error has been shown.
                        while (retTokImport != SecIDLib.OK)
                        {
                            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            GetInstallPassword pWord = new GetInstallPassword(parentForm);
                            pWord.Filename = file;
                            DialogResult passResult = DialogResult.Cancel;
                            do
                            {
                                // The dialog reopens while the user presses OK with a password
                                // that ValidatePassword rejects, so this loop ends only on a
                                // validated password or on a result other than OK.
                                passResult = pWord.ShowDialog();
                            } while (passResult == DialogResult.OK && !pWord.ValidatePassword());
                            string passphrase = "";
                            if (passResult == DialogResult.OK)
                            {
                                passphrase = pWord.Passphrase;
                                pWord.Dispose();
                                // pWord is disposed only after its Passphrase has been copied, and
                                // before the import runs.
                                retTokImport = this.installFromFilePwd(file, passphrase);
                                if (SecIDLib.ERR_DECRYPT == retTokImport)
                                {
                                    DialogResult ret2 = MessageBox.Show("Incorrect password.", "Password Error.", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                                    if (ret2 != DialogResult.Cancel)
                                    {
                                        // Retry starts another pass of the while loop with a new
                                        // password dialog, because retTokImport is still
                                        // ERR_DECRYPT.
                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    // OK ends the while loop through its own condition, so no
                                    // break is needed here.
                                    if (SecIDLib.OK == retTokImport)
                                    {
                                        //display message of info
                                        MessageBox.Show(Path.GetFileName(file) + " installation successful. \nToken name: " + CurrentToken.Instance.Name,
                                            "Token Install", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    else if (SecIDLib.ERR_DB_FULL == retTokImport)
                                    {
                                        MessageBox.Show("Token could not be installed. Maximum number of tokens already installed.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        break;
                                    }
                                    else if (SecIDLib.ERR_DUPLICATE_NICKNAME == retTokImport)
                                    {
                                        MessageBox.Show("Token could not be installed. Token has the same name as a previously installed token.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        break;
                                    }
                                    else if (SecIDLib.ERR_DUPLICATE_TOKEN == retTokImport)
                                    {
                                        MessageBox.Show("This token was already installed.", "Duplicate Token", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        break;
                                    }
                                    else if (SecIDLib.ERR_UNSUPPORTED == retTokImport)
                                    {
                                        MessageBox.Show("Token " + Path.GetFileName(file) + " failed to install.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        break;
                                    }
                                    else
                                    {//some other error number that we have not yet found
                                        // Codes not matched above, including ERR_WRONG_DEVICE_ID
                                        // on this password path, get the generic message from
                                        // TokenInstaller.
                                        TokenInstaller.displayInstallError("");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Cancelling the password dialog ends the loop without a message,
                                // and the next file in the list is then offered.
                                pWord.Dispose();
                                break;
                            }
                        }
                    }
                    //test for dublilcates (happens typically on import double-click at own risk)
                    else if (SecIDLib.ERR_DUPLICATE_TOKEN == retTokImport)
                    {
                        MessageBox.Show("This token was already installed.", "Duplicate Token", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_WRONG_DEVICE_ID == retTokImport)
                    {
                        MessageBox.Show("Token could not be installed. Token is bound to another device.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_DB_FULL == retTokImport)
                    {
                        MessageBox.Show("Token could not be installed. Maximum number of tokens already installed.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_DUPLICATE_NICKNAME == retTokImport)
                    {
                        MessageBox.Show("Token could not be installed. Token has the same name as a previously installed token.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.ERR_UNSUPPORTED == retTokImport)
                    {
                        MessageBox.Show("Token " + Path.GetFileName(file) + " failed to install.", "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (SecIDLib.OK == retTokImport) //there were no problems with the import
                    {
                        MessageBox.Show(Path.GetFileName(file) + " installation successful. \nToken name: " + CurrentToken.Instance.Name, 
                            "Token Install", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // Unknown codes are shown as numbers.
                        MessageBox.Show("Error installing file " + file + " Error code:" + retTokImport.ToString(), 
                            "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }//if yes or no
            }
        }// InstallFiles
    }// InstallWorker
}// namespace UiSmartphone
