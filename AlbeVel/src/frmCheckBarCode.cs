/*
 * Shows a topmost window that waits for a bar code and compares it with one or more expected
 * codes, closing itself once a match is found or the user overrides, types the code, or gives up.
 * Load creates the reader driver and wires its NewBarCode event to ManageNewBarcode, which records
 * the scan, compares it with the trimmed ';'-separated expected list and stores the outcome in the
 * shared CheckBarCodeArgs before calling Close. Unmatched scans are appended to an exclusion file
 * whose lines are loaded once per process into the static CheckBarCodeArgs.ListExcludeBarcode. On
 * closing, the driver is disabled and, when the driver asks for it, the outcome and the detection
 * time are appended to a second file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SelbeBex.Statics;

namespace AlbeVel
{
    public partial class frmCheckBarCode : Form
    {
        /// <summary>
        /// Created only in Load; ManageNewBarcode, the manual entry path and FormClosing all read
        /// it, so none of them may run before Load.
        /// </summary>
        private DrvBarCodeReader _BarCodeDrv;
        private CheckBarCodeArgs _BarCodeArgs;
        /// <summary>
        /// Set by a button's MouseDown, so the three Click handlers act only when a real mouse
        /// press started the click.
        /// </summary>
        private bool _Clicking;

        private List<string> ListExcludeID;
        /// <summary>
        /// Lines written here by ManageNewBarcode for unmatched scans are read back by the
        /// constructor into the static exclusion list.
        /// </summary>
        public string _ExcludeBarcodeFilePath = Path.Combine(SelbeBex.Statics.GalraTo.HERODataPath, @"TmpBarcode\BarcodeList.txt");
        /// <summary>
        /// Once the file holds more lines than this, the constructor rewrites it with only its last
        /// 100 lines.
        /// </summary>
        public int _MaxLines = 150;

        private string _ExpectedBarCode = "";
        private string _Description = "";
        /// <summary>
        /// Filled by the constructor from _ExpectedBarCode split on ';', each entry trimmed, e.g.
        /// "123; 456" gives "123" and "456".
        /// </summary>
        private List<string> _ExpectedList = new List<string>();

        private System.Windows.Forms.Timer _TakeFocusTimer;

        /// <summary>
        /// Updated on every scan or manual entry before any check, so FormClosing logs the last
        /// input even if earlier ones were rejected.
        /// </summary>
        private string _LastFullBarcodeDetected = "";
        private DateTime _LastFullBarcodeDetectedDT = DateTime.Now;

        public bool ManageSeparatorChar = true;
        public string myDetected = "";

        /// <summary>
        /// Combined in one mouse_event call these produce a left press followed by a release at the
        /// current cursor position.
        /// </summary>
        private const uint MOUSEEVENTF_LEFTDOWN = 0x02;
        private const uint MOUSEEVENTF_LEFTUP = 0x04;

        [DllImport("user32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SwitchToThisWindow(IntPtr hWnd, bool fAltTab);
        
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint cButtons, uint dwExtraInfo);

        /// <summary>
        /// Builds the expected list and, if no earlier instance has done so, loads the static
        /// exclusion list; InitializeComponent runs last, so no control is touched here.
        /// </summary>
        public frmCheckBarCode(CheckBarCodeArgs pBarCodeArgs)
        {
            _ExpectedBarCode = pBarCodeArgs.ExpectedBarCode;
            _Description = pBarCodeArgs.Description;
            _BarCodeArgs = pBarCodeArgs;

            _ExpectedList = new List<string>(_ExpectedBarCode.Split(';'));

            // The exclusion list is static, so the file is read only by the first instance in the
            // process; later instances reuse the in-memory list.
            if (CheckBarCodeArgs.ListExcludeBarcode == null)
            {
                //1) Préparation de la liste d'exlusion des codes barres qui ont été captés au scan 
                //mais pas au manuel afin que le manuel ne le récupère pas automatiquement 
                //dès que l'utilisateur clique sur le bouton "Saisir manuellement"
                CheckBarCodeArgs.ListExcludeBarcode = new List<string>();
                if (File.Exists(this._ExcludeBarcodeFilePath))
                {
                    StreamReader SR;
                    SR = new StreamReader(this._ExcludeBarcodeFilePath, true);
                    while (!SR.EndOfStream)
                    {
                        CheckBarCodeArgs.ListExcludeBarcode.Add(SR.ReadLine().Trim());
                    }
                    SR.Close();

                    // The file is trimmed while the in-memory list keeps every line read; e.g. 160
                    // lines read gives a loop from index 60 to 159, leaving 100 lines on disk.
                    if (CheckBarCodeArgs.ListExcludeBarcode.Count > this._MaxLines)
                    {
                        File.Delete(this._ExcludeBarcodeFilePath);
                        StreamWriter SW;
                        SW = new StreamWriter(this._ExcludeBarcodeFilePath, true);
                        for (int i = CheckBarCodeArgs.ListExcludeBarcode.Count - 100; i < CheckBarCodeArgs.ListExcludeBarcode.Count; i++)
                        {
                            SW.WriteLine(CheckBarCodeArgs.ListExcludeBarcode[i].Trim());
                        }
                        SW.Close();
                    }
                }
                else
                {
                    // No file yet: creates the folder so the later append in ManageNewBarcode has
                    // somewhere to write.
                    Directory.CreateDirectory(Path.Combine(SelbeBex.Statics.GalraTo.HERODataPath, "TmpBarcode"));
                }
            }
            // Trimming happens after the split so that spaces around ';' do not stop
            // OrdinalIgnoreCase matches.
            for (int i = 0; i < _ExpectedList.Count; i++)
            {
                _ExpectedList[i] = _ExpectedList[i].Trim();
            }


            InitializeComponent();
        }

        private void myBarCode_NewBarCode(object sender, NewBarCodeEventArgs e)
        {
            ManageNewBarcode(e);
        }

        /// <summary>
        /// Returns true when the form is about to close on success; btnChangeBarCode_Click uses
        /// that value to decide whether to show the manual dialog again. A driver Result already
        /// true on entry is taken as success without comparing.
        /// </summary>
        public bool ManageNewBarcode(NewBarCodeEventArgs e)
        {
            bool _Result = false;
            _LastFullBarcodeDetected = e.Sbuffer.Trim();
            _LastFullBarcodeDetectedDT = DateTime.Now;
            
            if (!_BarCodeDrv.Result)
            {
                try
                {
                    _BarCodeDrv.Result = false;
                    myDetected = e.Sbuffer.Trim();

                    // An empty or whitespace-only scan leaves _Result false and the window open,
                    // with no message shown.
                    if (myDetected != "")
                    {
                        for (int i = 0; (i < _ExpectedList.Count) && !_BarCodeDrv.Result; i++)
                        {
                            if (_ExpectedList[i].Equals(myDetected, StringComparison.OrdinalIgnoreCase))
                            {
                                _BarCodeDrv.Result = true;
                            }
                        }

                        // With no description and no expected code any non-empty input is
                        // accepted; here CheckBarCodeResult is left unchanged before Close.
                        if (_BarCodeArgs.Description == "" && _BarCodeArgs.ExpectedBarCode == "")
                        {
                            _Result = true;
                        }
                        else
                        {
                            if (!_BarCodeDrv.Result)
                            {
                                // Every unmatched input is appended to the exclusion file, even
                                // one that is already in the list.
                                System.IO.StreamWriter SW;
                                SW = new System.IO.StreamWriter(_ExcludeBarcodeFilePath, true);
                                SW.WriteLine(myDetected.Trim());
                                SW.Close();

                                // An input already excluded fails at once, so it gets no second
                                // chance through the trailing-suffix retry below.
                                if (CheckBarCodeArgs.ListExcludeBarcode.IndexOf(myDetected.Trim()) >= 0)
                                    _BarCodeDrv.Result = false;
                                else
                                {
                                    CheckBarCodeArgs.ListExcludeBarcode.Add(myDetected.Trim());

                                    // Scans from the end toward index 1 and, at the first
                                    // non-digit, cuts it and everything after it; e.g. "AB12X"
                                    // becomes "AB12" and "12345-7" becomes "12345", while an
                                    // all-digit input stays unchanged.
                                    bool _IsNumber = true;
                                    for (int i = myDetected.Length - 1; i > 0 & _IsNumber; i--)
                                    {
                                        _IsNumber = Char.IsNumber(myDetected[i]);
                                        if (!_IsNumber)
                                            myDetected = myDetected.Substring(0, i);
                                    }

                                    // The shortened input is compared again only when more than
                                    // one character is left.
                                    if (myDetected.Length > 1)
                                    {
                                        for (int i = 0; (i < _ExpectedList.Count) && !_BarCodeDrv.Result; i++)
                                        {
                                            if (_ExpectedList[i].Equals(myDetected, StringComparison.OrdinalIgnoreCase))
                                            {
                                                _BarCodeDrv.Result = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (!_BarCodeDrv.Result)
                            {
                                lblMessage.Text = "Invalid bar code...";
                            }
                            else
                            {
                                // Disabling Undo keeps a late click from setting FAILED while the
                                // form closes.
                                btn_Stop.Enabled = false;
                                lblMessage.Text = "Bar code recognized, please wait";
                                lblStartMsg.Visible = false;
                                _BarCodeArgs.CheckBarCodeResult = E_BarCodeResult.SCAN_DETECTED_OK;
                                _Result = true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Reached when the driver already reports a match, so only the success state is
                // applied.
                try
                {
                    btn_Stop.Enabled = false;
                    lblMessage.Text = "Bar code recognized, please wait";
                    lblStartMsg.Visible = false;
                    _BarCodeArgs.CheckBarCodeResult = E_BarCodeResult.SCAN_DETECTED_OK;
                    _Result = true;
                }
                catch
                {
                }
            }

            if (_Result)
            {
                Close();
            }

            return _Result;
        }

        private void frmCheckBarCode_Load(object sender, EventArgs e)
        {
            try
            {
                
                // Turns off the WinForms check on cross-thread control access, so handlers that
                // set labels do not throw InvalidOperationException if they are called off the UI
                // thread.
                CheckForIllegalCrossThreadCalls = false;

                lbDescription.Text = _Description;
                lblReqestCode.BackColor = System.Drawing.Color.Transparent;

                // Runs before the driver is created, once lbDescription holds the real text, so
                // its AutoSize width drives the window width.
                ManageSize();

                lblMessage.Text = "";

                _BarCodeDrv = new DrvBarCodeReader(this, _ExpectedBarCode, _Description);
                _BarCodeDrv.BarCodeMode = DrvBarCodeReader.E_BarCodeReaderMode.Keyboard;
                // From here on incoming codes reach ManageNewBarcode through myBarCode_NewBarCode.
                _BarCodeDrv.NewBarCode += new DrvBarCodeReader.NewBarCodeEventHandler(myBarCode_NewBarCode);
  
                btn_Stop.Enabled = true;
                _BarCodeDrv.Enabled = true;

                try
                {
                    //Timer de réactivation de la fenêtre
                    _TakeFocusTimer = new System.Windows.Forms.Timer();
                    _TakeFocusTimer.Tick += new EventHandler(_TakeFocusTimer_Tick);
                    // Fires once, half a second after load; the tick handler disposes of the
                    // timer.
                    _TakeFocusTimer.Interval = 500;
                    _TakeFocusTimer.Enabled = true;

                    WindowState = System.Windows.Forms.FormWindowState.Normal;

                    Activate();

                }
                catch
                {
                    MessageBox.Show("Error load");
                }


            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops and drops the timer so it runs a single time, then places the cursor at the
        /// horizontal middle of the form, 15 pixels below its top edge, and sends a click there so
        /// the window takes focus. Example: Left 100 and Width 544 put the cursor at x 372.
        /// </summary>
        private void _TakeFocusTimer_Tick(object sender, EventArgs e)
        {
            //Destruction du timer
            try
            {
                _TakeFocusTimer.Enabled = false;
                _TakeFocusTimer.Tick -= new EventHandler(_TakeFocusTimer_Tick);
                _TakeFocusTimer = null;

            }
            catch
            {
            }
            //Clic dans la fenêtre
            try
            {
                System.Windows.Forms.Cursor.Position = new Point(this.Left + (this.Width / 2), (this.Top)+15);
                mouse_event(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// FAILED writes nothing; OVERRIDEN and any value not listed in the switch write an empty
        /// code; scan or manual success writes _LastFullBarcodeDetected. Each line looks like
        /// "code|number", the number being the detection time as an OLE Automation date.
        /// </summary>
        private void frmCheckBarCode_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Stops the driver first so no new code is handled while the form closes.
                this._BarCodeDrv.Enabled = false;
                if (this._BarCodeDrv.ManageFullBarcodeForCustomReport)
                {
                    string _Barcode = "";
                    bool _IsValid = true;
                    switch (this._BarCodeArgs.CheckBarCodeResult)
                    {
                        case E_BarCodeResult.FAILED:
                            _IsValid = false;
                            break;
                        case E_BarCodeResult.SCAN_DETECTED_OK:
                        case E_BarCodeResult.MANUAL_DETECTED_OK:
                            _Barcode = _LastFullBarcodeDetected;
                            break;
                        case E_BarCodeResult.OVERRIDEN:
                            break;
                    }
                    if (_IsValid)
                    {
                        string _FilePath = Path.Combine(Path.Combine(SelbeBex.Statics.GalraTo.HERODataPath, "TmpBarcode"), "BarcodeListForCustomReport.txt");
                        _Barcode = _Barcode + "|" + _LastFullBarcodeDetectedDT.ToOADate().ToString();
                        StreamWriter _Writer = new StreamWriter(_FilePath, true);
                        _Writer.WriteLine(_Barcode);
                        _Writer.Close();
                        _Writer.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets FAILED before closing, so FormClosing skips the custom report entry.
        /// </summary>
        private void btn_Stop_Click(object sender, EventArgs e)
        {
            if (_Clicking)
            {
                lblStartMsg.Text = "Disconnecting";

                _BarCodeArgs.CheckBarCodeResult = E_BarCodeResult.FAILED;
                lblMessage.Text = "";
                btn_Stop.Enabled = false;
                this.Close();

                //
                // Note: do not set the DialogResult = DialogResult.Cancel
                // or you may have some trouble closing the form
                // with the red cross
                //
            }
        }

        /// <summary>
        /// Raised when clicking on the Override button
        /// </summary>
        private void btnOverride_Click(object sender, EventArgs e)
        {
            if (_Clicking)
            {
                OverrideBarCode();               
            }
        }

        /// <summary>
        /// Shared by the Override button and the F12 key; answering No leaves the form open with
        /// its state unchanged.
        /// </summary>
        private void OverrideBarCode()
        {
            DialogResult _Result = MessageBox.Show("Are you sure you want to override the bar code?", "Confirm"
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (_Result == DialogResult.Yes)
            {
                _BarCodeArgs.CheckBarCodeResult = E_BarCodeResult.OVERRIDEN;
                Close();
            }
        }

        /// <summary>
        /// Raised when clicking on the change bar code button.
        /// 
        /// </summary>
        private void btnChangeBarCode_Click(object sender, EventArgs e)
        {
            // Shows the manual dialog again after each rejected entry until a valid code is
            // accepted or Cancel is pressed; any other dialog result also shows it again.
            if (_Clicking)
            {
                FrmManualBarCode _Frm = new FrmManualBarCode(_BarCodeArgs);

                var _KeepOnGoing = true;
                while (_KeepOnGoing)
                {
                    DialogResult _DialogResult = _Frm.ShowDialog();

                    switch (_DialogResult)
                    {
                        case DialogResult.OK:
                            NewBarCodeEventArgs _BarCodeArg = new NewBarCodeEventArgs(_Frm.ManualDetected);
                            // Cleared so ManageNewBarcode really compares the typed code instead
                            // of taking the driver's earlier Result as success.
                            _BarCodeDrv.Result = false;
                            bool _Result = ManageNewBarcode(_BarCodeArg);
                            if (!_Result)
                            {
                                _Frm.Message = "Invalid BarCode";
                            }
                            else
                            {
                                // ManageNewBarcode has already set SCAN_DETECTED_OK and called
                                // Close; this marks the outcome as manual.
                                _BarCodeArgs.CheckBarCodeResult = E_BarCodeResult.MANUAL_DETECTED_OK;
                            }
                            _KeepOnGoing = !_Result;
                            break;
                        case DialogResult.Cancel:
                            _BarCodeDrv.Result = false; // Stop on going test
                            _KeepOnGoing = false;
                            _BarCodeArgs.CheckBarCodeResult = E_BarCodeResult.FAILED;
                            Close();
                            break;
                        default:
                            break;
                    }
                }

                _Frm.Dispose();
                _Frm = null;
            }
        }


        /// <summary>
        /// F12 overrides whatever the _Clicking flag says, even though the Override button is
        /// hidden by default.
        /// </summary>
        private void frmCheckBarCode_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F12) // Override
            {
                OverrideBarCode();  
            }
        }

        /// <summary>
        /// Manage size of the form
        /// </summary>
        private void ManageSize()
        {
            try
            {
                int _X = 0, _H, _W;

                // With the designer sizes (label top 9, label height 25, button 77, two messages
                // of 17) this gives 36 + 25 + 77 + 17 + 17 + 70 = 242.
                _H = (4 * lbDescription.Top) + lbDescription.Height + btn_Stop.Height + lblMessage.Height + lblStartMsg.Height + 70;
                _W = lbDescription.Width;

                // Clamped first to MinimumSize, then to the primary screen's working area, so on a
                // very small screen the working area wins.
                if (_H < MinimumSize.Height)
                    _H = MinimumSize.Height;
                if (_W < MinimumSize.Width)
                    _W = MinimumSize.Width;

                if (_H > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                    _H = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                if (_W > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                    _W = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;

                // Centres the description; with a width of 533 and a label of 131 pixels, _X is
                // 266 - 65 = 201. A negative value means the label is wider than the form, so it
                // is left-aligned at 0.
                _X = (_W / 2) - (lbDescription.Width / 2);

                if (_X < 0)
                {
                    lbDescription.TextAlign = ContentAlignment.MiddleLeft;
                    _X = 0;
                }

                SuspendLayout();

                Height = _H;
                Width = _W + 12;

                lbDescription.Left = _X;

                // The three buttons sit on one row above the status strip, laid out from the right
                // edge as Undo, Type manually, then Override; each Top uses btn_Stop.Height, so
                // they line up only while all three buttons share that height.
                btn_Stop.Top = ClientSize.Height - btn_Stop.Height - 2 - statusStrip1.Height;
                btn_Stop.Left = ClientSize.Width - btn_Stop.Width - 2;
                btn_Stop.BringToFront();

                btnChangeBarCode.Top = ClientSize.Height - btn_Stop.Height - 2 - statusStrip1.Height;
                btnChangeBarCode.Left = ClientSize.Width - btn_Stop.Width - 2 - btnChangeBarCode.Width;
                btnChangeBarCode.BringToFront();

                btnOverride.Top = ClientSize.Height - btn_Stop.Height - 2 - statusStrip1.Height ;
                btnOverride.Left = ClientSize.Width - btnChangeBarCode.Width - btn_Stop.Width - 2 - btnOverride.Width;
                btnOverride.BringToFront();

                // Centred after the size is set, so the final size is what gets centred on the
                // screen.
                CenterToScreen();

                ResumeLayout(true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Store the fact that we are clicking on down
        /// on the buttons in order for certain keys not 
        /// to produce more than one action per press
        /// </summary>
        private void btn_Stop_MouseDown(object sender, MouseEventArgs e)
        {
            _Clicking = true;
        }
        /// <summary>
        /// Clear the clicking flag on mouse up
        /// </summary>
        private void btn_Stop_MouseUp(object sender, MouseEventArgs e)
        {
            _Clicking = false;
        }

        /// <summary>
        /// Store the fact that we are clicking on down
        /// on the buttons in order for certain keys not 
        /// to produce more than one action per press
        /// </summary>
        private void btnOverride_MouseDown(object sender, MouseEventArgs e)
        {
            _Clicking = true;
        }
        /// <summary>
        /// Clear the clicking flag on mouse up
        /// </summary>
        private void btnOverride_MouseUp(object sender, MouseEventArgs e)
        {
            _Clicking = false;
        }

        /// <summary>
        /// Store the fact that we are clicking on down
        /// on the buttons in order for certain keys not 
        /// to produce more than one action per press
        /// </summary>
        private void btnChangeBarCode_MouseDown(object sender, MouseEventArgs e)
        {
            _Clicking = true;
        }
        /// <summary>
        /// Clear the clicking flag on mouse up
        /// </summary>
        private void btnChangeBarCode_MouseUp(object sender, MouseEventArgs e)
        {
            _Clicking = false;
        }        
    }

}
