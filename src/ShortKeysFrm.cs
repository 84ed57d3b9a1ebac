/*
 * Maps short typed words to hotkeys. ShortKeysFrm is a grid dialog where each row pairs a short
 * key with a hotkey. ConfigPlugin loads "shortkey,hotkey" strings into that grid and writes them
 * back when the dialog closes with OK. Run then watches the digit and letter keys for three
 * seconds, builds a word from the keys pressed, and passes the matching entry's hotkey to
 * PluginHelper.RunHotkey; UnLoad can end that watch early.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace ZenbeDex.HotkeyControl
{
    public class ShortKeysFrm: Form
    {
        #region Declaration

            /// <summary>
            /// Holds the short key cell's text from when editing began (empty if the cell was
            /// null), so an invalid edit can be put back.
            /// </summary>
            string oldValue;
            private System.ComponentModel.IContainer components;

            private Button BtnCancel;
            private Button BtnOk;
            internal DataGridView dataGridView;
            DataGridViewTextBoxColumn ShortKey;
            DataGridViewComboBoxColumn Hotkey;
            TextBox DescriptionTxt;

        #endregion

        #region Constructor

            internal ShortKeysFrm()
            {
                InitializeComponent();
                // Must follow InitializeComponent, which creates the Hotkey column; the combo
                // choices come from PluginHelper.
                Hotkey.Items.AddRange(PluginHelper.GetInformation("ListHotkeys"));
            }

        #endregion

        #region Methods

            //  Close button
            private void Buttons_Click(object sender, EventArgs e)
            {
                Close();
            }

            //  Dispose
            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

        #endregion

        #region Windows form designer

            /// <summary>
            /// Besides layout, this wires the short key check. CellBeginEdit stores column 0's text
            /// in oldValue. CellEndEdit rejects any value containing a character outside A-Z, a-z
            /// and 0-9, such as "ab-c", and restores the stored text. An empty value passes.
            /// </summary>
            private void InitializeComponent()
            {
                System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
                System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
                System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShortKeysFrm));

                this.BtnOk = new System.Windows.Forms.Button();
                this.BtnCancel = new System.Windows.Forms.Button();
                this.dataGridView = new System.Windows.Forms.DataGridView();
                ShortKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
                Hotkey = new System.Windows.Forms.DataGridViewComboBoxColumn();
                DescriptionTxt = new System.Windows.Forms.TextBox();

                ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
                this.SuspendLayout();

                //  BtnOk
                this.BtnOk.DialogResult = DialogResult.OK;
                this.BtnOk.Location = new System.Drawing.Point(235, 171);
                this.BtnOk.Name = "BtnOk";
                this.BtnOk.Size = new System.Drawing.Size(62, 22);
                this.BtnOk.TabIndex = 2;
                this.BtnOk.Text = "Ok";
                this.BtnOk.Click += new System.EventHandler(Buttons_Click);

                //  BtnCancel
                this.BtnCancel.DialogResult = DialogResult.Cancel;
                this.BtnCancel.Location = new System.Drawing.Point(303, 171);
                this.BtnCancel.Name = "BtnCancel";
                this.BtnCancel.Size = new System.Drawing.Size(62, 22);
                this.BtnCancel.TabIndex = 3;
                this.BtnCancel.Text = "Cancel";
                this.BtnCancel.Click += new System.EventHandler(Buttons_Click);

                //  dataGridView
                this.dataGridView.AllowUserToResizeColumns = false;
                this.dataGridView.AllowUserToResizeRows = false;
                this.dataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
                dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
                dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
                dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
                dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
                dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
                this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
                this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                this.dataGridView.Columns.Add(ShortKey);
                this.dataGridView.Columns.Add(Hotkey);
                dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
                dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
                dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
                dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
                dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
                this.dataGridView.DefaultCellStyle = dataGridViewCellStyle2;
                this.dataGridView.Location = new System.Drawing.Point(3, 12);
                this.dataGridView.MultiSelect = false;
                this.dataGridView.Name = "dataGridView1";
                dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
                dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
                dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
                dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
                dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
                this.dataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
                this.dataGridView.RowHeadersWidth = 30;
                this.dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
                this.dataGridView.ScrollBars = ScrollBars.Vertical;
                this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                this.dataGridView.Size = new System.Drawing.Size(312, 153);
                this.dataGridView.TabIndex = 4;
                this.dataGridView.Text = "dataGridView1";
                this.dataGridView.CellEndEdit += new DataGridViewCellEventHandler
                    (
                        delegate(object sender, DataGridViewCellEventArgs ee)
                        {
                            if ( ee.ColumnIndex == 0 && dataGridView.Rows[ee.RowIndex].Cells[ee.ColumnIndex].Value != null
                                && Regex.IsMatch(dataGridView.Rows[ee.RowIndex].Cells[ee.ColumnIndex].Value.ToString(),"[^A-Za-z0-9]", RegexOptions.IgnoreCase ))
                            {
                                MessageBox.Show("Short keys should only contain alpha numeric characters such as a short word.", "ShortKeys", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                dataGridView.Rows[ee.RowIndex].Cells[ee.ColumnIndex].Value = oldValue;
                            }
                        }
                    );
                this.dataGridView.CellBeginEdit += new DataGridViewCellCancelEventHandler
                    (
                        delegate(object sender, DataGridViewCellCancelEventArgs ee)
                        {
                            if (ee.ColumnIndex == 0)
                            {
                                if (dataGridView.Rows[ee.RowIndex].Cells[ee.ColumnIndex].Value == null)
                                {
                                    oldValue = String.Empty;
                                }
                                else
                                {
                                    oldValue = dataGridView.Rows[ee.RowIndex].Cells[ee.ColumnIndex].Value.ToString();
                                }
                            }
                        }
                    );

                //  ShortKeyColumn
                this.ShortKey.HeaderText = "Short keys";
                this.ShortKey.MaxInputLength = 10;
                this.ShortKey.Name = "ShortKey";
                this.ShortKey.Resizable = DataGridViewTriState.False;
                this.ShortKey.SortMode = DataGridViewColumnSortMode.NotSortable;
                this.ShortKey.Width = 90;

                //  HotkeyColumn
                this.Hotkey.HeaderText = "Hotkey to execute";
                this.Hotkey.Name = "Hotkey";
                this.Hotkey.Width = 190;

                //  DescriptionTxt
                this.DescriptionTxt.Location = new Point(321, 12);
                this.DescriptionTxt.Multiline = true;
                this.DescriptionTxt.Name = "DescriptionTxt";
                this.DescriptionTxt.ReadOnly = true;
                this.DescriptionTxt.ScrollBars = ScrollBars.Vertical;
                this.DescriptionTxt.Size = new Size(223, 153);
                this.DescriptionTxt.TabIndex = 5;
                this.DescriptionTxt.Text = resources.GetString("DescriptionTxt.Text");                

                //  ShortKeysFrm
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(551, 196);
                this.Controls.Add(DescriptionTxt);
                this.Controls.Add(dataGridView);
                this.Controls.Add(BtnCancel);
                this.Controls.Add(BtnOk);
                this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                this.Name = "ShortKeysFrm";
                this.ShowIcon = false;
                this.ShowInTaskbar = false;
                this.StartPosition = FormStartPosition.CenterParent;
                this.Text = "ShortKeys plugin  1.0";
                ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();

            }

        #endregion
    }

    public class ShortKeys : IHCtrl
    {
        #region Declaration

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            static extern int GetAsyncKeyState(int vKey);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            static extern short GetKeyState(int vKey);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            static extern int SetForegroundWindow(int hwnd);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            static extern int GetDesktopWindow();

            string[] shortKeyEntry;
            /// <summary>
            /// Indexed by virtual key code. Only 48-57 (digits) and 65-90 (letters) are used.
            /// </summary>
            Int32[] keyToggleStates = new Int32[256];

        #endregion

        #region Methods

            //  Config Plugin  
            public void ConfigPlugin(ref string[] hotkeyParam, ref string[] plugin)
            {
                ShortKeysFrm myForm = new ShortKeysFrm();

                if (hotkeyParam == null)
                {
                    hotkeyParam = new string[1] { "" };
                }

                for (int a = 0; a < hotkeyParam.Length; a++)
                {
                    // Each entry is split on commas into cell values, so "abc,Paste" fills the
                    // short key and hotkey cells. A null list gives one blank row.
                    myForm.dataGridView.Rows.Add(hotkeyParam[a].Split(new string[1] { "," },StringSplitOptions.None));
                }

                if (myForm.ShowDialog() == DialogResult.OK)
                {
                    // The grid's last row is the new-row placeholder and is left out. Three
                    // visible rows give two entries.
                    hotkeyParam = new string[myForm.dataGridView.Rows.Count-1];
                    for (int a = 0; a < myForm.dataGridView.Rows.Count-1; a++)
                    {
                        // A null cell concatenates as empty, so a row with no hotkey is stored as
                        // "abc,". Run recognises that through EndsWith(",").
                        hotkeyParam[a] = myForm.dataGridView.Rows[a].Cells[0].Value + "," + myForm.dataGridView.Rows[a].Cells[1].Value;
                    }
                }
                myForm.Dispose();
            }
            
            //  Display header 
            public string Display(string[] hotkeyParam)
            {
                return "Shortkeys";
            }

            //  Load   
            public void Load(string[] pluginParam) { }

            //  Run  
            DateTime m_stopTime;
            public void Run(string[] hotkeyParam)
            {
                StringBuilder typedWord = new StringBuilder(10);
                int keyState;
                // Typing is watched for three seconds; UnLoad ends the loop early by resetting
                // m_stopTime to now.
                m_stopTime = DateTime.Now.AddSeconds(3);
                SetForegroundWindow(GetDesktopWindow());
                // The foreground is moved to the desktop window, and this pause comes before the
                // baseline toggle states are read.
                System.Threading.Thread.Sleep(100);

                for (int a = 48; a < 91; a++)
                {
                    Application.DoEvents();
                    // Skips codes 58-64, which lie between the digit and letter key ranges.
                    if (a == 58) a = 65;
                    // GetKeyState's low bit is the toggle state, which flips on each press, so a
                    // change against the baseline in keyToggleStates means the key was pressed
                    // once since the last scan.
                    keyToggleStates[a] = Math.Abs(GetKeyState(a)) % 2;
                }

                // Polls every 50 ms. DoEvents inside the scans processes pending window messages
                // while Run blocks.
                while (System.DateTime.Now < m_stopTime)
                {
                    System.Threading.Thread.Sleep(50);
                    // Keys are read only while neither Windows key, Shift, Ctrl nor Alt is held, so
                    // keys pressed as part of a modifier chord are not added to the typed word.
                    if (GetAsyncKeyState((int)Keys.RWin) == 0 && GetAsyncKeyState((int)Keys.LWin) == 0
                        && GetAsyncKeyState((int)Keys.ShiftKey) == 0 && GetAsyncKeyState((int)Keys.ControlKey) == 0
                        && GetAsyncKeyState((int)Keys.Menu) == 0)
                    {
                        for (int a = 48; a < 91; a++)
                        {
                            Application.DoEvents();
                            if (a == 58) a = 65;
                            keyState = Math.Abs(GetKeyState(a)) % 2;
                            if (keyState != keyToggleStates[a])
                            {
                                // Key codes 48-57 and 65-90 convert to '0'-'9' and 'A'-'Z'.
                                // typedWord is never cleared, so only a word typed from the first
                                // key can match.
                                typedWord.Append( Convert.ToChar(a));
                                keyToggleStates[a] = keyState;

                                for (int b = 0; b < hotkeyParam.Length; b++)
                                {
                                    shortKeyEntry = hotkeyParam[b].Split(new string[1] { "," }, StringSplitOptions.None);
                                    // The stored short key is upper-cased to match typedWord.
                                    // Typing a then b builds "AB", which matches an entry
                                    // "ab,...". Empty short keys never match.
                                    if (shortKeyEntry[0] != "" && shortKeyEntry[0].ToUpperInvariant() == typedWord.ToString())
                                    {
                                        // An entry ending in a comma has an empty hotkey part. It
                                        // shows a message instead of running anything.
                                        if (!hotkeyParam[b].EndsWith(","))
                                        {               
                                            PluginHelper.RunHotkey(shortKeyEntry[1]);
                                            return;
                                        }
                                        else
                                        {
                                            MessageBox.Show("The hotkey to execute was not set.", "ShortKeys", MessageBoxButtons.OK, MessageBoxIcon.Information);                                        
                                            return;
                                        }
                                    }
                                }
                                // Only one changed key is taken per scan. Any other changed key
                                // keeps its old baseline, so it is picked up on the next 50 ms
                                // scan.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Presses made while a modifier is held are taken into the baseline, so
                        // they are not added once it is released.
                        for (int a = 48; a < 91; a++)
                        {
                            if (a == 58) a = 65;
                            keyToggleStates[a] = Math.Abs(GetKeyState(a)) % 2;
                        }
                    }
                }
            }

            //  Unload  
            public void UnLoad() { m_stopTime = System.DateTime.Now; }

        #endregion
    
    }
}
