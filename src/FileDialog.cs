/*
 * Lets the user pick a token file by browsing the device file system in a tree that starts at the
 * root folder. The tree lists subfolders and files ending in .sdtid, matched without regard to
 * case. Folders are read lazily: each folder node gets a blank placeholder child so it can be
 * expanded, and the placeholder is replaced with real entries just before expansion. Selecting a
 * node records its path; OK or Enter close the dialog only when that path is an existing .sdtid
 * file, and Cancel or Escape clear the path. The parent form is hidden on load and shown again on
 * close.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using UiSmartphone;
using UiSmartphone.Properties;

namespace UiSmartphone
{
    public class FileDialog : Form
    {
        /// <summary>
        /// Indexes into imageList in the order the constructor adds images: open folder, folder,
        /// token file. The two must stay in the same order.
        /// </summary>
        private const int icoOpen = 0;
        private const int icoClose = 1;
        private const int icoFile = 2;
        private string pathName;
        private TreeView fileTree;
        private MenuItem menuItemOk;
        private ImageList imageList;
        private MenuItem menuItem;
        private Form parentForm;
        private MenuItem cancelItem;
        private MenuItem helpItem;
        private MainMenu mainMenu1;
        /// <summary>
        /// Returns the path only when a file exists there, so a folder or a cancelled dialog gives
        /// an empty string; an unset path also gives empty, since File.Exists reports false for
        /// null.
        /// </summary>
        public string FileName
        {
            get
            {
                if (File.Exists(this.pathName))
                    return this.pathName;
                return "";
            }
            set
            {
                this.pathName = value;
            }
        }

        public FileDialog(Form parentForm)
        {
            this.parentForm = parentForm;
            this.InitializeComponent();
            this.imageList.Images.Add(Resources.OpenFolder_16);
            this.imageList.Images.Add(Resources.Folder_16);
            this.imageList.Images.Add(Resources._16rsa);
            // The tree is stretched to the form's client area after InitializeComponent has given
            // it its default size.
            this.fileTree.Width = this.ClientSize.Width;
            this.fileTree.Height = this.ClientSize.Height;
            // The tree holds the focus, so the form sees Escape only ahead of it.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(OnKeyPress); 
        }
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                this.cancelItem_Click(sender, e);
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The image list is no child control, so it is released here.
            if (disposing)
                imageList.Dispose();
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        // Required method for Designer support - do not modify 
        // the contents of this method with the code editor.
        //
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOk = new System.Windows.Forms.MenuItem();
            this.menuItem = new System.Windows.Forms.MenuItem();
            this.fileTree = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList();
            this.cancelItem = new System.Windows.Forms.MenuItem();
            this.helpItem = new System.Windows.Forms.MenuItem();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemOk);
            this.mainMenu1.MenuItems.Add(this.menuItem);
            // 
            // menuItemOk
            // 
            this.menuItemOk.Text = "Ok";
            this.menuItemOk.Click += new System.EventHandler(this.menuItemOK_Click);
            // 
            // menuItem
            // 
            this.menuItem.MenuItems.Add(this.cancelItem);
            this.menuItem.MenuItems.Add(this.helpItem);
            this.menuItem.Text = "Menu";
            // 
            // fileTree
            // 
            this.fileTree.ImageIndex = 0;
            this.fileTree.ImageList = this.imageList;
            this.fileTree.Indent = 20;
            this.fileTree.Location = new System.Drawing.Point(0, 0);
            this.fileTree.SelectedImageIndex = 0;
            this.fileTree.Size = new System.Drawing.Size(176, 180);
            this.fileTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.fileTree_BeforeExpand);
            this.fileTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.fileTree_AfterSelect);
            this.fileTree.KeyPress += new KeyPressEventHandler(this.fileTree_KeyPress);
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);

            this.cancelItem.Text = "Cancel";
            this.cancelItem.Click += new System.EventHandler(this.cancelItem_Click);
            this.helpItem.Text = "Help";
            this.helpItem.Click += new System.EventHandler(this.helpItem_Click);
            // 
            // FileDialog
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.fileTree);
            this.Menu = this.mainMenu1;
            this.Text = "DraneRix";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FileDialog_Closing);
            this.Load += new System.EventHandler(this.FileDialog_Load);



        }


        #endregion

        public string stripExtraSlash(string str)
        {
            string s = string.Empty;
            // Root text "\" joined by the tree's separator gives paths like "\\Temp", which become
            // "\Temp" (Mono finds a file by a backslash path only from the root); the root alone
            // ("\", length 1) is left unchanged.
            if ((str.Length > 1) && (str.StartsWith(@"\")))
            {
                s = str.Substring(1, str.Length - 1);
            }
            else
            {
                s = str;
            }
            return s;
        }
        
        private void displayChildNodes(TreeNode parentNode)
        {
            // Folders are added before files, so subfolders appear above token files under each
            // node.
            DirectoryInfo folder = new DirectoryInfo(stripExtraSlash(parentNode.FullPath));
            FileDialog.ExpandFolders(parentNode, folder);
            FileDialog.ExpandFiles(parentNode, folder);
        }

        private static void ExpandFolders(TreeNode parentNode, DirectoryInfo folder)
        {
            try
            {
                TreeNode childNode;
                foreach (DirectoryInfo entry in folder.GetDirectories())
                {
                    childNode = new TreeNode();
                    childNode.Text = entry.Name;
                    childNode.ImageIndex = icoClose;
                    childNode.SelectedImageIndex = icoOpen;
                    parentNode.Nodes.Add(childNode);
                    // The blank child makes the folder expandable before its contents are read;
                    // fileTree_BeforeExpand clears it and lists the real entries.
                    childNode.Nodes.Add("");
                }
            }
            catch (Exception ex)
            {
                // A folder that cannot be read shows the error and keeps whatever nodes were added
                // before the failure.
                MessageBox.Show(ex.Message);
            }
        }

        private static void ExpandFiles(TreeNode parentNode, DirectoryInfo folder)
        {
            try
            {
                TreeNode childNode;
                foreach (FileInfo entry in folder.GetFiles())
                {
                    // Lowercasing first makes the match case-insensitive, so TOKEN.SDTID is listed
                    // too; every other file is skipped.
                    if (entry.Name.ToLower().EndsWith(".sdtid"))
                    {
                        childNode = new TreeNode();
                        childNode.Text = entry.Name;
                        childNode.ImageIndex = icoFile;
                        childNode.SelectedImageIndex = icoFile;
                        parentNode.Nodes.Add(childNode);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

       
        private void FileDialog_Load(Object sender, EventArgs e)
        {
            TreeNode rootNode = new TreeNode();
            try
            {
                rootNode.ImageIndex = icoClose;
                rootNode.SelectedImageIndex = icoOpen;
                rootNode.Text = @"\";
                // The root must be in the tree before its children are filled, because
                // displayChildNodes reads its FullPath.
                this.fileTree.Nodes.Add(rootNode);
                this.displayChildNodes(rootNode);
                rootNode.Expand();
                this.fileTree.SelectedNode = rootNode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            if (this.parentForm != null)
                this.parentForm.Hide();
            Cursor.Current = Cursors.Default;
        }

        private void fileTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // File nodes have nothing to load, so they are recognised by their icon index and left
            // alone.
            if (e.Node.ImageIndex == icoFile)
                return;
            try
            {
                // Clearing first removes the placeholder and any entries from an earlier
                // expansion, so re-expanding a folder shows its current contents without
                // duplicates.
                e.Node.Nodes.Clear();
                displayChildNodes(e.Node);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Folder icons are set again only when the listing produced children; an empty folder
            // keeps the icons it had.
            if (e.Node.GetNodeCount(false) > 0)
            {
                e.Node.ImageIndex = icoClose;
                e.Node.SelectedImageIndex = icoOpen;
            }
        }
        private void menuItemOK_Click(object sender, EventArgs e)
        {
            // File.Exists is checked first, so a null path never reaches ToLower; a selected
            // folder or a file with another extension leaves the dialog open.
            if (File.Exists(this.pathName) && this.pathName.ToLower().EndsWith(".sdtid"))
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void fileTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Every selection, folder or file, overwrites the path; menuItemOK_Click decides later
            // whether it is acceptable.
            this.pathName = stripExtraSlash(this.fileTree.SelectedNode.FullPath);
        }

        private void FileDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.parentForm != null)
                this.parentForm.Show();
        }
        private void fileTree_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Enter acts as OK, matching Escape acting as Cancel.
            if (e.KeyChar == (char)Keys.Enter)
            {
                this.menuItemOK_Click(sender, null);
            }
        }

        private void cancelItem_Click(object sender, EventArgs e)
        {
            // Clearing the path makes FileName return empty after a cancel, even if a token file
            // had been selected.
            this.pathName = "";
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void helpItem_Click(object sender, EventArgs e)
        {
            HelpRunner.HelpContents();
        }
    }
}
