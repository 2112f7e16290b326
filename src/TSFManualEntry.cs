/*
 * Collects a numeric code through sixteen five-character numeric boxes and one final
 * single-character box, which are built at Load inside a scrollable panel. TSFString reads the
 * code back as the concatenation of all boxes. A value written to TSFString is stored and only
 * spread into the boxes when Load runs. While the dialog is open the parent form is hidden;
 * Closing shows it again. Filling a box moves focus to the next one, and scrolling the panel keeps
 * the focused box on screen. Enter or OK closes with OK, and Escape or Cancel closes with Cancel.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using UiSmartphone;
using UiSmartphone.Properties;

namespace UiSmartphone
{
    class TSFManualEntry : Form
    {
        #region fields

        private System.Windows.Forms.VScrollBar scrollBar;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Label instrLabel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.MenuItem doneMenu;
        private System.Windows.Forms.MenuItem menuItem;
        private System.Windows.Forms.MenuItem helpItem;
        private System.Windows.Forms.MenuItem clearAllItem;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem cancelItem;

        /// <summary>
        /// Form hidden while this dialog is open and shown again when it closes; when null, nothing
        /// is hidden or shown.
        /// </summary>
        private Form parentForm;
        /// <summary>
        /// Code handed in through the TSFString setter; it reaches the entry boxes only when Load
        /// runs, so setting it after the form has loaded changes nothing on screen. Stays null if
        /// never set.
        /// </summary>
        string oldCode;

        #endregion

        #region properties
        /// <summary>
        /// Reading concatenates the current box contents, while writing only stores the value for
        /// Load, so a read straight after a write returns the boxes' text, not the written value.
        /// </summary>
        public string TSFString
        {
            get
            {
                return buildString();
            }

            set
            {
                oldCode = value;
            }
        }
        #endregion properties

        /// <summary>
        /// Cuts the record into MaxLength-sized pieces in box order and stops at the first box the
        /// rest does not fill. A 12-character record gives 5, 5 and then the last 2 in box three. A
        /// 10-character record leaves box three empty. With 81 characters all sixteen
        /// five-character boxes plus the one-character box are filled; characters past the total
        /// capacity are dropped.
        /// </summary>
        private void spreadString(string tsfRecord)
        {
            if (tsfRecord != null)
            {
                int length = 0;
                TextBox current;
                foreach (Control con in mainPanel.Controls)
                {
                    if (con is TextBox)
                    {
                        current = (TextBox)con;
                        if (length + current.MaxLength > tsfRecord.Length)
                        {
                            current.Text = tsfRecord.Substring(length, tsfRecord.Length - length);
                            break;
                        }
                        else
                        {
                            current.Text = tsfRecord.Substring(length, current.MaxLength);
                            length += current.MaxLength;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the text of every TextBox in mainPanel in the order Load added them, so empty
        /// boxes contribute nothing and later digits shift left: '12345', '' and '67' give
        /// '1234567'.
        /// </summary>
        private string buildString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Control con in mainPanel.Controls)
            {
                if (con is TextBox)
                {
                    sb.Append(con.Text);
                }
            }
            return sb.ToString();
        }
        public TSFManualEntry(Form parentForm)
        {
            this.parentForm = parentForm;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

          
            #region dimensioning
            // The scroll range covers the part of the panel below the visible client area plus a
            // 5-pixel margin: a 599-pixel panel and a 180-pixel client height give a Maximum of
            // 424.
            scrollBar.Height = this.ClientSize.Height;
            scrollBar.Minimum = 0;
            scrollBar.Maximum = this.mainPanel.Height - this.ClientSize.Height + 5;
            // The panel fills the form width left of the scroll bar, and the three header controls
            // then take the panel width less 4 pixels.
            mainPanel.Width = this.Width  - scrollBar.Width;
            logoBox.Width = logoBox.Parent.Width - 4;
            instrLabel.Width = instrLabel.Parent.Width - 4;
            titleLabel.Width = titleLabel.Parent.Width - 4;
            #endregion

            #region stringchecks
            // Resource strings replace the fixed texts set in InitializeComponent.
            titleLabel.Text = UiSmartphone.Properties.Resources.G_numeric;
            instrLabel.Text = UiSmartphone.Properties.Resources.TSF_enter;
            doneMenu.Text = UiSmartphone.Properties.Resources.G_ok;
            menuItem.Text = UiSmartphone.Properties.Resources.G_menu;
            helpItem.Text = UiSmartphone.Properties.Resources.G_help;
            clearAllItem.Text = UiSmartphone.Properties.Resources.G_clear;
            cancelItem.Text = UiSmartphone.Properties.Resources.G_cancel;
            #endregion

            logoBox.Image = LogoGetter.Instance.Logo;

            // Load hides parentForm and Closing shows it again, whichever way the form is closed.
            this.Closing += new System.ComponentModel.CancelEventHandler(TSF_Closing);

            this.Load += new System.EventHandler(TSFManualEntry_Load);

            // The entry boxes hold the focus, so the form sees Escape only ahead of them.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(OnKeyPress);
        }
        /// <summary>
        /// If the ESC button is pressed, send back Cancel respone for dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape cancels the dialog the same way the Cancel menu item does.
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        private void TSF_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (parentForm != null)
            {
                parentForm.Show();
            }
        }
        /// <summary>
        /// Each box is added right after its numbered label, so mainPanel.Controls holds the logo,
        /// instruction and title controls followed by alternating label/box pairs;
        /// numberBox_TextChanged depends on that alternation.
        /// </summary>
        private void TSFManualEntry_Load(object sender, EventArgs e)
        {
            if (parentForm != null)
            {
                parentForm.Hide();
            }
            
            //creating panel on start
            int labelHeight = 24;
            int boxHeight = 24;
            // Rows are 28 pixels apart (24 high plus a 4-pixel gap), and labels sit 4 pixels lower
            // than their boxes; row 17 puts its box at 102 + 16 × 28 = 550, inside the 599-pixel
            // panel.
            int labelTop = 106;
            int tboxTop = 102;
            int i;
            for (i = 0; i < 16; i++)
            {
                Label tempLabel = new Label();
                TextBox tempTbox = new TextBox();

                int tboxPos = tboxTop + i * (boxHeight + 4);
                int labelPos = labelTop + i * (labelHeight + 4);

                tempLabel.Location = new Point(4, labelPos);
                tempLabel.Size = new System.Drawing.Size(20, labelHeight);
                tempLabel.Text = (i + 1) + ":";

                tempTbox.Location = new Point(30, tboxPos);
                tempTbox.MaxLength = 5;
                tempTbox.Size = new System.Drawing.Size(60, boxHeight);

                InputMode.SetInputMode(tempTbox, InputMode.InputType.Numbers);

                tempTbox.GotFocus += new EventHandler(entryBox_GotFocus);
                tempTbox.TextChanged += new EventHandler(numberBox_TextChanged);
                tempTbox.KeyDown += new KeyEventHandler(numberBox_KeyDown);

                mainPanel.Controls.Add(tempLabel);
                mainPanel.Controls.Add(tempTbox);
                // Only the first box asks for focus, so entry starts at row 1.
                if (i == 0)
                {
                    tempTbox.Focus();
                }
            }
            // After the loop i is 16, so the final box lands on row 17 and is labelled '17:'.
            Label tempCheckLabel = new Label();
            TextBox tempCheckBox = new TextBox();

            int cBoxPos = tboxTop + i * (boxHeight + 4);
            int cLabelPos = labelTop + i * (labelHeight + 4);

            tempCheckLabel.Location = new Point(4, cLabelPos);
            tempCheckLabel.Size = new System.Drawing.Size(20, labelHeight);
            tempCheckLabel.Text = (i + 1) + ":";

            tempCheckBox.Location = new Point(30, cBoxPos);
            // The last box takes one character and gets no TextChanged handler, so filling it does
            // not move focus; Enter still confirms through numberBox_KeyDown.
            tempCheckBox.MaxLength = 1;
            tempCheckBox.Size = new System.Drawing.Size(40, boxHeight);

            InputMode.SetInputMode(tempCheckBox, InputMode.InputType.Numbers);

            tempCheckBox.GotFocus += new EventHandler(entryBox_GotFocus);
            tempCheckBox.KeyDown += new KeyEventHandler(numberBox_KeyDown);

            mainPanel.Controls.Add(tempCheckLabel);
            mainPanel.Controls.Add(tempCheckBox);

            System.Windows.Forms.Cursor.Current = Cursors.Default;

            // A never-set oldCode is null, which passes this test; spreadString then does nothing
            // for null.
            if (oldCode != "")
            {
                spreadString(oldCode);
            }
        }

        void numberBox_KeyDown(object sender, KeyEventArgs e)
        {
            //If the enter key is pressed, we assume the user is done and we give off ok as our response
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// When a box reaches its MaxLength, focus jumps two controls past the focused one,
        /// skipping the next label. The first box is at index 4 (after logo, instructions, title
        /// and label 1), so focus goes to index 6, the second box. The sixteenth box at index 34
        /// passes focus to the final box at 36.
        /// </summary>
        void numberBox_TextChanged(object sender, EventArgs e)
        {
            TextBox callBox = (TextBox)sender;
            if (callBox.TextLength == callBox.MaxLength) //lenth is max
            {
                int foundPos = 0;
                foreach (Control con in mainPanel.Controls)
                {
                    if (con.Focused)
                    {
                        break;
                    }
                    foundPos++;
                }
                foundPos += 2; //plus two for going up in the amount (because a label is added for every tbox
                if (foundPos <= mainPanel.Controls.Count)
                {
                    mainPanel.Controls[foundPos].Focus();
                }
            }
        }

        /// <summary>
        /// When text box is selected, the bottom of the box is brought to the viewing level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void entryBox_GotFocus(object sender, EventArgs e)
        {
            TextBox foundBox = (TextBox)sender;
            System.Drawing.Rectangle rect = foundBox.RectangleToScreen(foundBox.ClientRectangle);
            int bottomCoordinate = Screen.PrimaryScreen.WorkingArea.Bottom;
            int topCoordinate = Screen.PrimaryScreen.WorkingArea.Top;
            // The panel moves by the overflow plus a 10-pixel margin: a box whose screen bottom is
            // 330 under a working-area bottom of 320 shifts the panel up by 20. The scroll bar's
            // Value is not changed here.
            if (rect.Bottom > bottomCoordinate)
            {
                mainPanel.Top -= rect.Bottom - bottomCoordinate + 10;
            }
            else if (rect.Top < topCoordinate)
            {
                mainPanel.Top += topCoordinate - rect.Top + 10;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.scrollBar = new System.Windows.Forms.VScrollBar();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.instrLabel = new System.Windows.Forms.Label();
            this.titleLabel = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.doneMenu = new System.Windows.Forms.MenuItem();
            this.menuItem = new System.Windows.Forms.MenuItem();
            this.helpItem = new System.Windows.Forms.MenuItem();
            this.clearAllItem = new System.Windows.Forms.MenuItem();
            this.cancelItem = new System.Windows.Forms.MenuItem();
            // 
            // scrollBar
            // 
            this.scrollBar.Location = new System.Drawing.Point(227, 0);
            this.scrollBar.Size = new System.Drawing.Size(13, 320);
            this.scrollBar.ValueChanged += new System.EventHandler(this.scrollBar_ValueChanged);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.logoBox);
            this.mainPanel.Controls.Add(this.instrLabel);
            this.mainPanel.Controls.Add(this.titleLabel);
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Size = new System.Drawing.Size(176, 599);
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(4, 0);
            this.logoBox.Size = new System.Drawing.Size(219, 26);
            // 
            // instrLabel
            // 
            this.instrLabel.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Regular);
            this.instrLabel.Location = new System.Drawing.Point(4, 54);
            this.instrLabel.Size = new System.Drawing.Size(172, 48);
            this.instrLabel.Text = "Enter the numbers into the entry field.";
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(4, 30);
            this.titleLabel.Size = new System.Drawing.Size(139, 20);
            this.titleLabel.Text = "Numeric Input";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.doneMenu);
            this.mainMenu1.MenuItems.Add(this.menuItem);
            // 
            // doneMenu
            // 
            this.doneMenu.Text = "OK";
            this.doneMenu.Click += new System.EventHandler(this.doneMenu_Click);
            // 
            // menuItem
            // 
            this.menuItem.MenuItems.Add(this.clearAllItem);
            this.menuItem.MenuItems.Add(this.helpItem);
            this.menuItem.MenuItems.Add(this.cancelItem);
            this.menuItem.Text = "Menu";
            // 
            // helpItem
            // 
            this.helpItem.Text = "Help";
            this.helpItem.Click += new System.EventHandler(this.helpItem_Click);
            // 
            // clearAllItem
            // 
            this.clearAllItem.Text = "Clear All";
            this.clearAllItem.Click += new System.EventHandler(this.clearAllItem_Click);
            // 
            // cancelItem
            // 
            this.cancelItem.Text = "Cancel";
            this.cancelItem.Click += new System.EventHandler(this.cancelItem_Click);
            // 
            // TSFManualEntry
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.scrollBar);
            this.Menu = this.mainMenu1;
            this.Text = "EVREREN LanveNex";

        }
        #endregion

        /// <summary>
        /// The bar value becomes a negative panel offset, so a Value of 100 shows the panel from
        /// its 100th pixel row.
        /// </summary>
        private void scrollBar_ValueChanged(object sender, EventArgs e)
        {
            mainPanel.Top = -scrollBar.Value;
        }


        private void doneMenu_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void helpItem_Click(object sender, EventArgs e)
        {
            HelpRunner.HelpContents();
        }

        /// <summary>
        /// Blanks every entry box, the final one included; empty text is shorter than MaxLength, so
        /// no focus jump follows.
        /// </summary>
        private void clearAllItem_Click(object sender, EventArgs e)
        {
            foreach (Control con in mainPanel.Controls)
            {
                if (con is TextBox)
                {
                    con.Text = "";
                }
            }
        }

        /// <summary>
        /// The wait cursor is set before closing with Cancel and is not reset by this form.
        /// </summary>
        private void cancelItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
