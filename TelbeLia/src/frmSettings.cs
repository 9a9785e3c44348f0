/*
 * Shows and edits a dispenser's settings, agitation times, canister count and scale connection,
 * and writes them back through the driver passed to the constructor. The Load handler copies
 * values from _GARDENIASettings and _GARDENIAAgitation into the controls. It then hides or removes
 * tabs and controls by board type and by _Mode, and fills the scale section through
 * PrepareScaleSettingsControls followed by LoadScaleSettings. The Save button calls Save with a
 * subset of sections chosen by _Mode; Save copies controls back, writes to file and then to the
 * board, and offers a retry limited to the sections that failed. The _ScaleLoading flag keeps the
 * scale combo and autodetect handlers from reacting while code fills those controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelbeBex;
using ZalbeTro;
using System.IO.Ports;
using VelvoVex;
using hDispenserInterfaces;

using LorleTor;
using hDefaultScalePCL;

namespace TelbeLia
{
    public partial class frmSettings : BaseFormGradient
    {
        /// <summary>
        /// Agitation object of the driver; its TimeOnMSec/TimeOffMSec mirror
        /// utAgTimeOn/utAgTimeOff, and Save writes it to file and board only when the agitation
        /// section is requested.
        /// </summary>
        private GARDENIAAgitation _GARDENIAAgitation = null;
        /// <summary>
        /// Settings object of the driver, read in Load and changed in place by Save and
        /// SaveScaleSettings before its own Save and WriteAll calls.
        /// </summary>
        private GARDENIASettings _GARDENIASettings = null;
        private GARDENIADispenser _Drv = null;
        /// <summary>
        /// Selects which tabs stay visible, which sections the Save button writes, and whether Save
        /// forces the fixed values used when working with CTM.
        /// </summary>
        private E_PCPfrmSettingsMode _Mode = E_PCPfrmSettingsMode.Normal;
        /// <summary>
        /// Scale currently selected in the settings plugin, set by PrepareScaleSettingsControls; it
        /// stays null when no scale is selected or the scale is disabled, which makes
        /// LoadScaleSettings show the "none" entry.
        /// </summary>
        private VSerialScale _DrvScaleApp = null;

        /// <summary>
        /// Starts as a new translator and is replaced by the driver's one in Load when that plugin
        /// is ready; every GetString call in this form goes through whichever instance is current.
        /// </summary>
        LorleTor.TranslaterDrv _Translater = new TranslaterDrv();

        /// <summary>
        /// Scales offered by the plugin, in the same order as cboScale items 1..n, because item 0
        /// is the "none" entry; save, test and selection handlers all index it as SelectedIndex -
        /// 1.
        /// </summary>
        private List<AvailableScalePlugin> _AvailableScales = null;
        /// <summary>
        /// True while code fills the scale controls, so cboScale_SelectedIndexChanged and
        /// checkScaleAutodetectDigits_CheckedChanged skip their work; both loading methods reset it
        /// to false before returning.
        /// </summary>
        private bool _ScaleLoading = false;
        #region Form
        /// <summary>
        /// Opens the form in E_PCPfrmSettingsMode.Normal, which shows every tab and saves every
        /// section.
        /// </summary>
        public frmSettings(GARDENIADispenser pDrv) : this(pDrv, E_PCPfrmSettingsMode.Normal)
        {
            
        }

        /// <summary>
        /// Takes the agitation and settings objects from the driver before InitializeComponent, so
        /// every event handler wired there already has non-null references to work with.
        /// </summary>
        public frmSettings(GARDENIADispenser pDrv, E_PCPfrmSettingsMode pMode)
        {
            _GARDENIAAgitation = pDrv.Agitation;
            _GARDENIASettings = pDrv.Settings;
            _Drv = pDrv;
            _Mode = pMode;
            InitializeComponent();
        }

        /// <summary>
        /// Any exception thrown while filling the form is shown in a message box, so the form still
        /// opens, possibly with controls left at their designer values.
        /// </summary>
        private void frmSettings_Load(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Switching TopMost off and on again reapplies the topmost state when the form
                    // appears.
                    this.TopMost = false;
                    this.TopMost = true;
                }
                catch { }

                // Units must be set before the Number assignments below, so each control gets its
                // unit before it receives its value.
                PrepareUnits();              

                txtAcceleretionRamp.Number = _GARDENIASettings.AccelerationRamp;
                txtCupTimeOut.Number = _GARDENIASettings.CupTimeOut;
                txtStartStopSpeedPerc.Number = _GARDENIASettings.StartStopSpeedPerc;
                txtDecelerationRamp.Number = _GARDENIASettings.DecelerationRamp;
                txtMaxSimultaneous.Number = _GARDENIASettings.MaxSimultaneous; 
                txtElevatorTimeOut.Number = _GARDENIASettings.ElevatorTimeOut;
                txtElevatorCanSensorDealy.Number = _GARDENIASettings.ElevatorCanSensorDelay;
                txtDefaultBoostTime.Number = _GARDENIASettings.DefaultBoostTime;
                utAgTimeOff.Number = _GARDENIAAgitation.TimeOffMSec;
                utAgTimeOn.Number = _GARDENIAAgitation.TimeOnMSec;
                checkCanSensor.Checked = _GARDENIASettings.CanSensorEnabled;
                checkCupSensor.Checked = _GARDENIASettings.CupSensorEnabled;
                checkElevatorEnabled.Checked = _GARDENIASettings.ElevatorEnabled;
                checkOpenCloseCapEveryDispense.Checked = _GARDENIASettings.OpenCloseCapEveryDispense;
                // The canister count is read from the canister list itself, and Save compares the
                // edited value with this same count to decide whether to resize the list.
                txtNumberOfCanisters.Number = (_GARDENIASettings.Parent.Canisters.Count);

                // Board type decides which hardware options are offered; changes made here to
                // _GARDENIASettings.ElevatorEnabled are in memory and are stored only if the form
                // is saved.
                switch (_GARDENIAAgitation.Parent.BoardVersion.BoardType)
                {
                    // This board type keeps every control as designed.
                    case E_TelrevexGardeniaBoardType.TELREVEX_EUR16V:
                        break;
                    // This board hides only the elevator checkbox and turns automatic elevator
                    // movement off, leaving the Elevator tab and its other fields in place.
                    case E_TelrevexGardeniaBoardType.MSM01:
                        _GARDENIASettings.ElevatorEnabled = false;
                        checkElevatorEnabled.Checked = false;
                        checkElevatorEnabled.Visible = false;

                        break;
                    // These two board types keep the Elevator tab but hide the max simultaneous
                    // field.
                    case E_TelrevexGardeniaBoardType.TELREVEX_PCPPumpDriver:
                    case E_TelrevexGardeniaBoardType.TELREVEX_ARC1216V:
                        txtMaxSimultaneous.Visible = false;
                        lblMaxSmultaneous.Visible = false;                        
                        break;
                    // Index 2 is the Elevator tab in the designer order General, Pumps, Elevator,
                    // Scale, so these and any unlisted board types lose the whole Elevator tab.
                    // The mode switch below removes tabs by comparing references, so it still
                    // works after this removal.
                    case E_TelrevexGardeniaBoardType.SMSW01_2:
                    case E_TelrevexGardeniaBoardType.SMSW03:
                    case E_TelrevexGardeniaBoardType.TELREVEX_USBATEX_10V:
                    default:
                        // The btnDedicatedPump visibility set just below is overridden at the end
                        // of Load by the canister-count check.
                        tabSettings.TabPages.RemoveAt(2);
                        txtMaxSimultaneous.Visible = false;
                        lblMaxSmultaneous.Visible = false;
                        btnDedicatedPump.Visible = false;
                        _GARDENIASettings.ElevatorEnabled = false;
                        checkElevatorEnabled.Checked = false;
                        

                        break;
                }

                // Enum.GetNames lists names in value order, so using the enum value as
                // SelectedIndex requires each enum to have contiguous values starting at 0; the
                // same holds for the other two enum combos below and for the casts back in Save.
                cboFormulationSortingMode.Items.Clear();
                cboFormulationSortingMode.Items.AddRange(System.Enum.GetNames(typeof(E_SortingMode)));
                // For example, a sorting mode with value 2 selects the third name in the list.
                cboFormulationSortingMode.SelectedIndex = (int)_GARDENIASettings.FormulationSortingMode;

                cboElevatorMovementMode.Items.Clear();
                cboElevatorMovementMode.Items.AddRange(System.Enum.GetNames(typeof(E_ElevatorMovementMode)));
                cboElevatorMovementMode.SelectedIndex = (int)_GARDENIASettings.ElevatorMovementMode;

                cboCombinedMode.Items.Clear();
                cboCombinedMode.Items.AddRange(System.Enum.GetNames(typeof(E_PCPCombinedDispenseType)));
                cboCombinedMode.SelectedIndex = (int)_GARDENIASettings.CombinedDispensingType;

                // The real-time gravimetric option is hidden in scale-only mode and otherwise
                // shown only when the driver reports gravimetric support.
                switch (_Mode)
                {
                    case E_PCPfrmSettingsMode.OnlyScaleConnection:
                        checkUseRealTimeGravimetric.Visible = false;
                        break;
                    default:
                        checkUseRealTimeGravimetric.Visible = _Drv.IsGravimetricSupported;
                        break;
                }
                // The checkbox shows the inverse of IgnoreGravimetric, and Save inverts it back.
                checkUseRealTimeGravimetric.Checked = !_GARDENIASettings.IgnoreGravimetric;


                // PrepareScaleSettingsControls must run first: it fills the combo item lists and
                // sets _DrvScaleApp, and LoadScaleSettings then selects items in those lists.
                PrepareScaleSettingsControls();
                LoadScaleSettings();

                // The encoder group is visible only when the driver supports an encoder and the
                // encoder flag is on; checkElevatorEncoder_CheckedChanged keeps the group in step
                // after this.
                if (_Drv.IsElevatorEncoderSupported)
                {
                    checkElevatorEncoder.Visible = true;

                    checkElevatorEncoder.Checked = _GARDENIASettings.ElevatorEncoderEnable;
                    grElevatorEncoder.Visible = checkElevatorEncoder.Checked;
                }
                else
                {
                    checkElevatorEncoder.Checked = false;
                    checkElevatorEncoder.Visible = false;
                    grElevatorEncoder.Visible = false;
                }
                // Encoder values are loaded even when the group is hidden, so a later save writes
                // back what was loaded unless the form runs in CTM mode.
                utElevatorEncoderDelayAfterCanSensor.Number = _GARDENIASettings.ElevatorMmDelayOnCanSensor;
                utElevatorEncoderMaxHeight.Number = _GARDENIASettings.ElevatorMaxHeightMm;
                utElevatorEncoderTimeOut.Number = _GARDENIASettings.ElevatorEncoderTimeOut;
                utElevatorEncoderFactor.Number = _GARDENIASettings.ElevatorEncoderFactor;   

                // The purge button is offered only in the WorkingWithCTM branch below.
                btnPurgeSettings.Visible = false;

                // Each restricted mode removes every tab except the ones it keeps. The loops run
                // from the last index down, so RemoveAt does not shift tabs that have not been
                // checked yet.
                switch (_Mode)
                {
                    // Scale-only mode shows the calibration scale stored in the settings instead
                    // of the enabled scale that LoadScaleSettings used.
                    case E_PCPfrmSettingsMode.OnlyScaleConnection:
                        tabSettings.SelectedTab = tpScale;
                        for (int i = tabSettings.TabPages.Count - 1; i >= 0; i--)
                        {
                            if (!tabSettings.TabPages[i].Equals(tpScale))
                            {
                                tabSettings.TabPages.RemoveAt(i);
                            }
                        }

                        if (_Drv.Settings.CalibrationScale != null)
                        {
                            // This runs with _ScaleLoading false, so a selection change made by
                            // setting cboScale.Text reaches cboScale_SelectedIndexChanged.
                            cboScale.Text = _Drv.Settings.CalibrationScale.ScaleCode;

                            cboDispensingType.SelectedIndex = (int)_GARDENIASettings.DispensingType;
                            cboDispensingTypeOrder.SelectedIndex = (int)_GARDENIASettings.DispensingTypeOrder;

                            // Serial values are copied only when the plugin has serial settings;
                            // otherwise the combos keep what LoadScaleSettings put there.
                            if (_GARDENIASettings.ScalePlugin != null && _GARDENIASettings.ScalePlugin.SerialScaleSettings != null)
                            {
                                SerialScaleSettings tmpSerialSettings = _GARDENIASettings.ScalePlugin.SerialScaleSettings;
                                cboScalePort.Text = tmpSerialSettings.PortName;
                                cboScaleBaudRate.Text = tmpSerialSettings.BaudRate.ToString();
                                cboScaleDataBits.Text = tmpSerialSettings.DataBits.ToString();
                                cboScaleHandshake.SelectedIndex = (int)tmpSerialSettings.Handshake;
                                cboScaleParity.SelectedIndex = (int)tmpSerialSettings.Parity;
                                cboScaleStopBits.SelectedIndex = (int)tmpSerialSettings.StopBits;
                                utScaleDigits.Number = tmpSerialSettings.ScaleDigits;
                                utScaleSteadyTolerance.Number = tmpSerialSettings.DefaultSteadyTolerance;
                                utScaleTareTolerance.Number = tmpSerialSettings.TareTolerance;
                                checkScaleAutodetectDigits.Checked = tmpSerialSettings.AutodetectScaleDigits ;
                                utScaleDigits.Enabled = !checkScaleAutodetectDigits.Checked;
                            }
                            // Re-evaluates which scale controls are enabled for the scale now
                            // shown in cboScale.
                            ManageScaleEnable();
                        }
                        break;

                    // Pump-only mode keeps just the Pumps tab, and btnSave_Click saves only the
                    // settings section in this mode.
                    case E_PCPfrmSettingsMode.OnlyPumpSettings:
                        tabSettings.SelectedTab = tpPumps;
                        for (int i = tabSettings.TabPages.Count - 1; i >= 0; i--)
                        {
                            if (!tabSettings.TabPages[i].Equals(tpPumps))
                            {
                                tabSettings.TabPages.RemoveAt(i);
                            }
                        }                        
                        break;
                    // CTM mode keeps General and Pumps and hides canister, sensor, cap and cupper
                    // controls. Save then writes fixed values for the hidden fields instead of
                    // reading them.
                    case E_PCPfrmSettingsMode.WorkingWithCTM:
                        tabSettings.SelectedTab = tpGeneral;
                        for (int i = tabSettings.TabPages.Count - 1; i >= 0; i--)
                        {
                            if (!tabSettings.TabPages[i].Equals(tpGeneral) && !tabSettings.TabPages[i].Equals(tpPumps))
                            {
                                tabSettings.TabPages.RemoveAt(i);
                            }
                        }

                        btnAdvancedCanisters.Visible = false;

                        txtNumberOfCanisters.Visible = false;
                        lblNofCanisters.Visible = false;
                        checkCanSensor.Visible = false;
                        checkCupSensor.Visible = false;
                        checkOpenCloseCapEveryDispense.Visible = false;

                        lblCupTimeOut.Visible = false;
                        txtCupTimeOut.Visible = false;

                        // Shrinks the equipment group to fit the fields that remain visible.
                        grEquipment.Height = 192;

                        // The space left after the tab header allowance of 30 is split into three
                        // gaps. At designer sizes, (435 - 30 - 192 - 107) / 3 = 106 / 3 = 35 in
                        // integer division, so the equipment group moves to y = 35.
                        int gap = (tabSettings.Height - 30 - grEquipment.Height - grAgitation.Height) / 3;

                        int y = gap;
                        grEquipment.Location = new System.Drawing.Point(grEquipment.Location.X, y);
                        y = gap * 2 + grEquipment.Height;

                        grAgitation.Visible = false;

                        var xc = (tabSettings.Width - checkCanSensor.Width) / 2;

                        // The remaining fields move up 10 pixels each, into the space freed by the
                        // hidden controls above them.
                        lblMaxSmultaneous.Location = new System.Drawing.Point(lblMaxSmultaneous.Location.X, lblMaxSmultaneous.Location.Y - 10);
                        txtMaxSimultaneous.Location = new System.Drawing.Point(txtMaxSimultaneous.Location.X, txtMaxSimultaneous.Location.Y - 10);

                        lblFormulationSortingMode.Location = new System.Drawing.Point(lblFormulationSortingMode.Location.X, lblFormulationSortingMode.Location.Y - 10);
                        cboFormulationSortingMode.Location = new System.Drawing.Point(cboFormulationSortingMode.Location.X, cboFormulationSortingMode.Location.Y - 10);

                        // The purge button is shown only in this mode; its handler hands control
                        // to the driver.
                        btnPurgeSettings.Visible = true;
                        this.Text = "A900";                                             
                        break;
                    default:
                    case E_PCPfrmSettingsMode.Normal:
                        break;
                } // END SWITCH *************************************************************************                

                // Final visibility of the dedicated pump button: it appears only when the driver
                // has more than one canister, whatever the board switch set.
                btnDedicatedPump.Visible = _Drv.Canisters.Count > 1;

                // The form is translated only when the driver's translator plugin is ready.
                // Otherwise the local translator stays in use for message strings.
                if (_Drv != null && _Drv.Translater != null && _Drv.Translater.IsPluginReady)
                {
                    _Translater = _Drv.Translater;
                    _Translater.TranslateForm(this);
                }

            }
            catch (Exception ex)
            {
                // Only the message is shown; the form stays open with whatever was filled before
                // the failure.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The translator reference is dropped only when the close was not cancelled, so a
        /// cancelled close leaves GetString usable.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                base.OnFormClosing(e);
                if (e.Cancel == false)
                {
                    _Translater = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes the form only when Save reports success or the operator declines to retry; a
        /// failure that is retried and fails again leaves the form open.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                bool bDone = false;
                // Maps each mode to the sections to save: scale-only saves the scale, pump-only
                // saves settings, CTM saves settings, scale and agitation but not canisters, and
                // Normal saves all four.
                switch (_Mode)
                {
                    case E_PCPfrmSettingsMode.OnlyScaleConnection:
                        // In this mode Save itself skips every section except SaveScaleSettings,
                        // so the flags mainly shape the retry message and the retry call.
                        bDone = Save(false, false, true, false);
                       
                        break;
                    case E_PCPfrmSettingsMode.OnlyPumpSettings:
                        bDone = Save(false, true, false, false);
                       
                        break;

                    case E_PCPfrmSettingsMode.WorkingWithCTM:
                        bDone = Save(false, true, true, true);
                        break;
                    default:
                    case E_PCPfrmSettingsMode.Normal:
                        bDone = Save();                        
                        break;
                } // END SWITCH *************************************************************************                

                if (bDone)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Opens a modal editor for per-pump boost times and disposes it after it closes; any error
        /// is shown with its full text.
        /// </summary>
        private void btnDedicatedPump_Click(object sender, EventArgs e)
        {
            try
            {
                // The editor gets at least as many entries as there are canisters, for example
                // Math.Max(8, 12) = 12 when 8 boost times are stored for 12 canisters.
                frmDedicatedPumpBoostTime  tmpForm = new frmDedicatedPumpBoostTime(_GARDENIASettings, _GARDENIASettings.PumpBoostTime, Math.Max( _GARDENIASettings.PumpBoostTimeCount, _Drv.NumberOfCanisters)  );
                tmpForm.ShowDialog();
                tmpForm.Dispose();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the canister editor modally; its second argument is true only for supervisor or
        /// CTM-operator logins.
        /// </summary>
        private void btnAdvancedCanisters_Click(object sender, EventArgs e)
        {
            try
            { 
                frmAdvCanisters tmpForm = new frmAdvCanisters(_Drv, 
                    _Drv.LoginType == E_LoginType.GARDENIASupervisor || _Drv.LoginType == E_LoginType.CTMOperator );
                tmpForm.ShowDialog();
                tmpForm.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps the encoder group's visibility tied to the checkbox after Load has set both.
        /// </summary>
        private void checkElevatorEncoder_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                grElevatorEncoder.Visible = checkElevatorEncoder.Checked;
            }
            catch { }
        }

        /// <summary>
        /// Hands the purge settings page to the driver and restores the topmost state afterwards;
        /// errors are shown with their full text.
        /// </summary>
        private void btnPurgeSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // TopMost is dropped before the driver call so windows opened during that call are
                // not kept beneath this form.
                try { this.TopMost = false; }
                catch { }

                this._Drv.OnPurgeSettingsPageRequired();

                // Setting false then true reapplies the topmost state once the driver call
                // returns.
                try
                {
                    this.TopMost = false;
                    this.TopMost = true;
                }
                catch { }
            }
            catch (System.Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        
        #endregion

        #region Non GUI functions
        /// <summary>
        /// Builds the display units for the numeric controls. Each control's Number stays in the
        /// same measure as the setting it mirrors, for example milliseconds for the agitation
        /// times, and the unit only changes how it is shown and entered. Failures are shown and
        /// leave the designer formatting.
        /// </summary>
        private void PrepareUnits()
        {
            try
            {
                // The minute unit is built with the factor 1000.0 * 60.0 = 60000, matching the
                // millisecond agitation values against the "min" symbol.
                HERO_UnitText.Unit MinuteUnit = new HERO_UnitText.Unit(0, "min", "sec", HERO_UnitText.E_UnitShowType.Single_FromMstoMin, 1000.0 * 60.0, 60, 0, "min", 0, 2, false, true);
                HERO_UnitText.Unit PercUnit = new HERO_UnitText.Unit(0, "perc", "%", HERO_UnitText.E_UnitShowType.Single, 1.0, 1, 0, "", 2, 2, false, true);
                HERO_UnitText.Unit seUnit = new HERO_UnitText.Unit(0, "sec", "sec", HERO_UnitText.E_UnitShowType.Single, 1000.0, 1, 0, "", 0, 1, false, true);
                HERO_UnitText.Unit MSecUnit = new HERO_UnitText.Unit(0, "msec", "sec/1000", HERO_UnitText.E_UnitShowType.Single, 1, 1, 0, "", 0, 1, false, true);
                HERO_UnitText.Unit CounterUnit = new HERO_UnitText.Unit(0, "", "", HERO_UnitText.E_UnitShowType.Single, 1.0, 1, 0, "", 0, 0, false, true);
                HERO_UnitText.Unit AccelerationUnit = new HERO_UnitText.Unit(0, "", "Step/sec^2", HERO_UnitText.E_UnitShowType.Single, 1.0, 1, 0, "", 0, 0, false, true);

                // The cupper, boost and elevator timeouts use the "sec" unit with factor 1000.0,
                // while the can-sensor delay uses the factor-1 "msec" unit.
                txtCupTimeOut.SetUnitFormat(seUnit);
                txtDefaultBoostTime.SetUnitFormat(seUnit);
                txtElevatorCanSensorDealy.SetUnitFormat(MSecUnit);
                txtElevatorTimeOut.SetUnitFormat(seUnit);

                txtMaxSimultaneous.SetUnitFormat(CounterUnit);
                txtNumberOfCanisters.SetUnitFormat(CounterUnit);
                txtStartStopSpeedPerc.SetUnitFormat(PercUnit);
                utAgTimeOff.SetUnitFormat(MinuteUnit);
                utAgTimeOn.SetUnitFormat(MinuteUnit);

                txtAcceleretionRamp.SetUnitFormat(AccelerationUnit);
                txtDecelerationRamp.SetUnitFormat(AccelerationUnit);

                // The encoder units use a shorter Unit constructor; MmUnit and MmUnit2 differ only
                // in their last argument.
                HERO_UnitText.Unit MmUnit = new HERO_UnitText.Unit(0, "mm", "mm", 1.0, 0, 0, false, true);
                HERO_UnitText.Unit MmUnit2 = new HERO_UnitText.Unit(0, "mm", "mm", 1.0, 0, 0, false, false);
                HERO_UnitText.Unit StepXmmUnit = new HERO_UnitText.Unit(0, "stepmm", "steps/mm", 1.0, 2, 5, false, true);

                utElevatorEncoderTimeOut.SetUnitFormat(seUnit);
                utElevatorEncoderMaxHeight.SetUnitFormat(MmUnit2);
                utElevatorEncoderDelayAfterCanSensor.SetUnitFormat(MmUnit);
                utElevatorEncoderFactor.SetUnitFormat(StepXmmUnit);
            }
            catch (System.Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Saves every section: canisters, settings, scale and agitation.
        /// </summary>
        private bool Save()
        {
            return Save(true, true, true, true);
        }

        /// <summary>
        /// Saves the requested sections and returns true when all succeed or the operator cancels
        /// after a failure. It returns false when the operator retries and the retry fails, when
        /// either driver object is null, or on an exception. Each failure sets a flag for its
        /// section, and those flags become the section arguments of the retry. The retry runs
        /// recursively, so the operator can keep retrying until everything saves or they cancel.
        /// </summary>
        private bool Save(bool pCanisters, bool pSettings, bool pScaleSettings, bool pAgitation)
        {
            bool bDone = false;
            try
            {
                // In CTM mode hidden fields are not read from the controls; fixed values are
                // written instead.
                bool cariche = (_Mode == E_PCPfrmSettingsMode.WorkingWithCTM);
                // With a null agitation or settings object nothing is saved and bDone stays false.
                if (_GARDENIAAgitation != null && _GARDENIASettings != null)
                {
                    bool bCanisters = false, bSettings = false, bAgitation = false, bScale = false;
                    bool bFullSave = true;

                    // Scale-only mode saves just the scale settings and turns off every later
                    // section through bFullSave; this also holds for a retry, because the mode
                    // does not change.
                    switch (_Mode)
                    {
                        case E_PCPfrmSettingsMode.OnlyScaleConnection:
                            // Salvataggio di solo di scale.
                            bFullSave = false;
                            bDone = SaveScaleSettings();
                            if (bDone == false)
                            {
                                bScale = true;
                                _Drv.Log.Warn("Unable to save scale settings on file");
                            }
                            break;
                        default:
                            // Sections start as successful; each failure below clears bDone.
                            bDone = true;
                            break;
                    }


                    //********************************** Canisters ****************************************
                    if (bFullSave && pCanisters)
                    {
                        // The canister list is resized and saved only when the edited count
                        // differs from the current count, so an unchanged count writes nothing.
                        if (_GARDENIASettings.Parent.Canisters.Count != (int)txtNumberOfCanisters.Number)
                        {
                            // Number is a double and is truncated by the cast, for example 12.0
                            // becomes 12.
                            _GARDENIASettings.Parent.NumberOfCanisters = (int)txtNumberOfCanisters.Number;

                            if (_GARDENIASettings.Parent.Canisters.SaveAll() == false)
                            {
                                bDone = false;
                                bCanisters = true;
                                _Drv.Log.Warn("Unable to save canisters data");
                            }
                        }
                    }
                    //**************************************************************************************
                    //********************************* Settings *******************************************
                    if (bFullSave && pSettings)
                    {
                        // Each numeric setting is truncated to int where the target is an integer;
                        // StartStopSpeedPerc keeps its fraction.
                        _GARDENIASettings.AccelerationRamp = (int)txtAcceleretionRamp.Number;
                        if (cariche)
                        {
                            // CTM mode writes a cupper timeout of 1 and, below, an elevator
                            // timeout of 1 with no can-sensor delay, instead of the hidden control
                            // values.
                            _GARDENIASettings.CupTimeOut = 1;
                        }
                        else
                        {
                            _GARDENIASettings.CupTimeOut = (int)txtCupTimeOut.Number;
                        }
                        _GARDENIASettings.StartStopSpeedPerc = txtStartStopSpeedPerc.Number;
                        _GARDENIASettings.DecelerationRamp = (int)txtDecelerationRamp.Number;
                        _GARDENIASettings.MaxSimultaneous = (int)txtMaxSimultaneous.Number;
                        if (cariche)
                        {
                            _GARDENIASettings.ElevatorTimeOut = 1;
                            _GARDENIASettings.ElevatorCanSensorDelay = 0;
                        }
                        else
                        {
                            _GARDENIASettings.ElevatorTimeOut = (int)txtElevatorTimeOut.Number;
                            _GARDENIASettings.ElevatorCanSensorDelay = (int)txtElevatorCanSensorDealy.Number;
                        }
                        _GARDENIASettings.DefaultBoostTime = (int)txtDefaultBoostTime.Number;
                        _GARDENIASettings.CanSensorEnabled = checkCanSensor.Checked;
                        if (cariche)
                        {
                            _GARDENIASettings.CupSensorEnabled = false;
                        }
                        else
                        {
                            _GARDENIASettings.CupSensorEnabled = checkCupSensor.Checked;
                        }
                        // Unlocking pumps is turned off on every save that includes settings.
                        _GARDENIASettings.UnlockingPumpsEnabled = false;
                        if (cariche)
                        {
                            _GARDENIASettings.ElevatorEnabled = false;
                            _GARDENIASettings.OpenCloseCapEveryDispense = false;
                        }
                        else
                        {
                            _GARDENIASettings.ElevatorEnabled = checkElevatorEnabled.Checked;
                            _GARDENIASettings.OpenCloseCapEveryDispense = checkOpenCloseCapEveryDispense.Checked;
                        }


                        // The agitation times are copied into _GARDENIAAgitation here, under the
                        // settings section, but go to file and board only in the agitation section
                        // below. CTM mode sets both times to 0.
                        if (cariche)
                        {
                            _GARDENIAAgitation.TimeOffMSec = 0;
                            _GARDENIAAgitation.TimeOnMSec = 0;
                        }
                        else
                        {
                            // The control numbers are the millisecond values loaded in Load,
                            // truncated to int.
                            _GARDENIAAgitation.TimeOffMSec = (int)utAgTimeOff.Number;
                            _GARDENIAAgitation.TimeOnMSec = (int)utAgTimeOn.Number;
                        }


                        // Casts the combo index back to the enum, which relies on the same
                        // contiguous values starting at 0 used when the combo was filled.
                        _GARDENIASettings.FormulationSortingMode = (E_SortingMode)cboFormulationSortingMode.SelectedIndex;

                        if (cariche)
                        {
                            _GARDENIASettings.ElevatorMovementMode = E_ElevatorMovementMode.GravimetricDistribuited;
                        }
                        else
                        {
                            _GARDENIASettings.ElevatorMovementMode = (E_ElevatorMovementMode)cboElevatorMovementMode.SelectedIndex;
                        }
                        _GARDENIASettings.CombinedDispensingType = (E_PCPCombinedDispenseType)cboCombinedMode.SelectedIndex;
                        // Stores the inverse of the checkbox, matching the inversion in Load.
                        _GARDENIASettings.IgnoreGravimetric = !checkUseRealTimeGravimetric.Checked;
                        // The multi-board limit always mirrors the max simultaneous value just
                        // saved.
                        _GARDENIASettings.MaxMultiBoardSimultaneousCircuits = _GARDENIASettings.MaxSimultaneous;

                        // CTM mode disables the encoder and zeroes its delay, height, timeout and
                        // factor.
                        if (cariche)
                        {
                            _GARDENIASettings.ElevatorEncoderEnable = false;
                            _GARDENIASettings.ElevatorMmDelayOnCanSensor = 0;
                            _GARDENIASettings.ElevatorMaxHeightMm = 0;
                            _GARDENIASettings.ElevatorEncoderTimeOut = 0;
                            _GARDENIASettings.ElevatorEncoderFactor = 0;
                        }
                        else
                        {
                            _GARDENIASettings.ElevatorEncoderEnable = checkElevatorEncoder.Checked;
                            _GARDENIASettings.ElevatorMmDelayOnCanSensor = utElevatorEncoderDelayAfterCanSensor.Number;
                            _GARDENIASettings.ElevatorMaxHeightMm = utElevatorEncoderMaxHeight.Number;
                            _GARDENIASettings.ElevatorEncoderTimeOut = (int)utElevatorEncoderTimeOut.Number;
                            _GARDENIASettings.ElevatorEncoderFactor = utElevatorEncoderFactor.Number;
                        }
                    }
                    //**************************************************************************************
                    //***************************** Scale Setting ******************************************
                    if (bFullSave && pScaleSettings)
                    {
                        // The scale section runs before the settings file is saved.
                        // SaveScaleSettings changes _GARDENIASettings, for example DispensingType and
                        // ScaleEnable, and those changes must be in the Save and WriteAll that
                        // follow.
                        if (SaveScaleSettings() == false)
                        {
                            bDone = false;
                            bScale = true;
                            _Drv.Log.Warn("Unable to save scale settings on file");
                        }
                    }
                    //**************************************************************************************
                    //*************************** Settings Save ********************************************
                    if (bFullSave && pSettings)
                    {
                        // The settings go to file first and are written to the board only if the
                        // file save succeeded. A board error is logged with its result code and
                        // marks the settings section for retry.
                        if (_GARDENIASettings.Save() == false)
                        {
                            bDone = false;
                            bSettings = true;
                            _Drv.Log.Warn("Unable to save settings on file");
                        }
                        else
                        {
                            GARDENIACmdResult r = _GARDENIASettings.WriteAll();
                            if (r.eResult != E_MessageResult.MsgDoneWithoutErrors)
                            {
                                bDone = false;
                                bSettings = true;
                                _Drv.Log.WarnFormat("Unable to save settings on board (error = {0})", r.eResult);
                            }
                        }
                    }
                    //**************************************************************************************
                    //*************************** Agitation Save *******************************************
                    if (bFullSave && pAgitation)
                    {
                        // Agitation follows the same file-then-board order as the settings, but in
                        // demo mode a board error is ignored and only a file failure counts.
                        if (_GARDENIAAgitation.Save() == false)
                        {
                            bDone = false;
                            bAgitation = true;
                            _Drv.Log.Warn("Unable to save agitation settings on file");
                        }
                        else
                        {
                            GARDENIACmdResult r = _GARDENIAAgitation.WriteAll();
                            if (r.eResult != E_MessageResult.MsgDoneWithoutErrors && _Drv.DemoMode == false)
                            {
                                bDone = false;
                                bAgitation = true;
                                _Drv.Log.WarnFormat("Unable to save agitation settings on board (error = {0})", r.eResult);
                            }
                        }
                    }
                    //**************************************************************************************

                    if (bDone == false)
                    {
                        // Builds a log line listing each requested section with True for success.
                        // For example, a failed settings save in pump-only mode logs "Save
                        // results: Settings = False;".
                        string tmpDebugString = "Save results: ";

                        if (pCanisters)
                        {
                            tmpDebugString = tmpDebugString + "Canisters = " + (!bCanisters).ToString() + ";";
                        }

                        if (pSettings)
                        {
                            tmpDebugString = tmpDebugString + "Settings = " + (!bSettings).ToString() + ";";
                        }

                        if (pScaleSettings)
                        {
                            tmpDebugString = tmpDebugString + "Scale settings = " + (!bScale).ToString() + ";";
                        }

                        if (pAgitation)
                        {
                            tmpDebugString = tmpDebugString + "Agitation settings = " + (!bAgitation).ToString() + ";";
                        }

                        _Drv.Log.Warn(tmpDebugString);


                        // Retry re-runs Save only for the sections that failed; Cancel treats the
                        // save as done, so the form closes with those sections unsaved.
                        if (MessageBox.Show(_Translater.GetString("Unable to save data"), _Translater.GetString("Warning"),  MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry)
                        {
                            bDone = Save(bCanisters, bSettings, bScale, bAgitation);
                        }
                        else
                        {
                            _Drv.Log.Info("Operator cancel save -> form will be closed");
                            bDone = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the sequence is logged and reported as failure without
                // offering a retry; sections written before it stay written.
                _Drv.Log.Error("Runtime error", ex);
                bDone = false;
            }
            return bDone;
        }

        /// <summary>
        /// Copies the enabled scale and its serial settings into the scale controls, or selects
        /// "none" when there is none. PrepareScaleSettingsControls must have run first, to fill the
        /// lists and set _DrvScaleApp. Returns false on any exception, and the remaining controls
        /// keep their values.
        /// </summary>
        private bool LoadScaleSettings()
        {
            bool ris = false;
            try
            {
                // Suppresses the scale selection handler, so loading never asks about default
                // settings or opens the port list.
                _ScaleLoading = true;

                // Dispensing type and order are restored only when a scale is enabled. Otherwise
                // ManageScaleEnable forces them below.
                if (_DrvScaleApp != null)
                {
                    cboScale.Text = _DrvScaleApp.ScaleCode;

                    // These SelectedIndex assignments rely on the enum values matching the name
                    // order filled in PrepareScaleSettingsControls.
                    cboDispensingType.SelectedIndex = (int)_GARDENIASettings.DispensingType;
                    cboDispensingTypeOrder.SelectedIndex = (int)_GARDENIASettings.DispensingTypeOrder;

                    if (_GARDENIASettings.ScalePlugin != null && _GARDENIASettings.ScalePlugin.SerialScaleSettings != null)
                    {
                        SerialScaleSettings tmpSerialSettings = _GARDENIASettings.ScalePlugin.SerialScaleSettings;
                        cboScalePort.Text = tmpSerialSettings.PortName;
                        cboScaleBaudRate.Text = tmpSerialSettings.BaudRate.ToString();
                        cboScaleDataBits.Text = tmpSerialSettings.DataBits.ToString();
                        cboScaleHandshake.SelectedIndex = (int)tmpSerialSettings.Handshake;
                        cboScaleParity.SelectedIndex = (int)tmpSerialSettings.Parity;
                        cboScaleStopBits.SelectedIndex = (int)tmpSerialSettings.StopBits;
                        utScaleDigits.Number = tmpSerialSettings.ScaleDigits;
                        utScaleSteadyTolerance.Number = tmpSerialSettings.DefaultSteadyTolerance;
                        utScaleTareTolerance.Number = tmpSerialSettings.TareTolerance;
                        checkScaleAutodetectDigits.Checked = tmpSerialSettings.AutodetectScaleDigits;
                        utScaleDigits.Enabled = !checkScaleAutodetectDigits.Checked;
                    }
                }
                else
                {
                    // Index 0 is the "none" entry that PrepareScaleSettingsControls always adds
                    // first.
                    cboScale.SelectedIndex = 0;
                }
                
                // Runs while loading too, so a "none" selection disables the scale controls and
                // resets the dispensing combos.
                ManageScaleEnable();

                ris = true;
            }
            catch
            {
                ris = false;
            }

            // Cleared outside the try, so the flag is reset even after an exception.
            _ScaleLoading = false;
            return ris;
        }

        /// <summary>
        /// Copies the scale controls into _GARDENIASettings and its scale plugin. Combo index 0 ("none")
        /// disables the scale. Any other index n selects _AvailableScales[n - 1].
        /// </summary>
        private bool SaveScaleSettings()
        {
            bool ris = false;
            try
            {
                // When working with CTM, by mode or by driver state, the dispensing type is always
                // Volumetric with VolumetricFirst, whatever the combos show.
                if (_Mode == E_PCPfrmSettingsMode.WorkingWithCTM || _Drv.IsWorkingWithCTM)
                {
                    _GARDENIASettings.DispensingType = E_PCPAvailableDispensingType.Volumetric;
                    _GARDENIASettings.DispensingTypeOrder = E_PCPDispensingTypeOrder.VolumetricFirst;
                }
                else
                {
                    _GARDENIASettings.DispensingType = (E_PCPAvailableDispensingType)cboDispensingType.SelectedIndex;
                    _GARDENIASettings.DispensingTypeOrder = (E_PCPDispensingTypeOrder)cboDispensingTypeOrder.SelectedIndex;
                }

                // Only a real scale entry updates the plugin and serial settings; "none" just
                // disables the scale.
                if (cboScale.SelectedIndex > 0)
                {
                    // For example, selecting combo item 2 picks _AvailableScales[1].
                    AvailableScalePlugin tmpSelectedScale = _AvailableScales[cboScale.SelectedIndex - 1];
                    _GARDENIASettings.ScalePlugin.SetSelectedScale(tmpSelectedScale, false);

                    // The driver's current scale is disconnected and cleared, so it is not kept in
                    // use with the old selection.
                    _Drv.ScaleDisconnect();
                    _Drv.ScaleDrv = null;

                    // A CTM scale-only save stores the choice as the calibration scale and leaves
                    // ScaleEnable unchanged; every other case enables the scale.
                    if (_Mode == E_PCPfrmSettingsMode.OnlyScaleConnection && _Drv.IsWorkingWithCTM)
                    {
                        // CTM *************************************************************************
                        _GARDENIASettings.CalibrationScale = _GARDENIASettings.ScalePlugin.GetSelectedScale();
                        // *****************************************************************************
                    }
                    else
                    {
                        _GARDENIASettings.ScaleEnable = true;
                    }

                    // These values are written straight into the plugin's serial settings object,
                    // which the later settings save persists.
                    SerialScaleSettings tmpSerialSettings = _GARDENIASettings.ScalePlugin.SerialScaleSettings;   // Serial is the only possible (for the moment) scale type.
                    tmpSerialSettings.PortName = cboScalePort.Text;

                    // An unparsable baud rate is logged and the previous value kept, so the rest
                    // of the scale settings still save.
                    try
                        {
                            tmpSerialSettings.BaudRate = int.Parse(cboScaleBaudRate.Text);
                        }
                        catch(Exception ex)
                        {
                            _Drv.Log.Error("Runtime error", ex);
                        }

                    // Data bits, handshake, parity and stop bits change only when a list item is
                    // selected; an empty selection keeps the stored value.
                    if (cboScaleDataBits.SelectedIndex >= 0)
                    {
                        try
                        {
                            tmpSerialSettings.DataBits = int.Parse(cboScaleDataBits.Text);
                        }
                        catch (Exception ex)
                        {
                            _Drv.Log.Error("Runtime error", ex);
                        }
                    }

                    // The Handshake, Parity and StopBits enums in System.IO.Ports have contiguous
                    // values starting at 0, so the combo index maps straight to the value; for
                    // example StopBits index 1 is StopBits.One.
                    if (cboScaleHandshake.SelectedIndex >= 0)
                    {
                        tmpSerialSettings.Handshake = (Handshake)cboScaleHandshake.SelectedIndex;
                    }
                    if (cboScaleParity.SelectedIndex >= 0)
                    {
                        tmpSerialSettings.Parity = (Parity)cboScaleParity.SelectedIndex;
                    }
                    if (cboScaleStopBits.SelectedIndex >= 0)
                    {
                        tmpSerialSettings.StopBits = (StopBits)cboScaleStopBits.SelectedIndex;
                    }
                    tmpSerialSettings.ScaleDigits = (int)utScaleDigits.Number;
                    tmpSerialSettings.DefaultSteadyTolerance = utScaleSteadyTolerance.Number;
                    tmpSerialSettings.TareTolerance = utScaleTareTolerance.Number;
                    tmpSerialSettings.AutodetectScaleDigits = checkScaleAutodetectDigits.Checked;
                }
                else
                {
                    // With "none" selected the scale is disabled, and the plugin's selected scale
                    // and serial settings are left as they were.
                    _GARDENIASettings.ScaleEnable = false;
                }

                ris = true;
            }
            catch (Exception ex)
            {
                _Drv.Log.Error("Runtime error", ex);
                ris = false;
            }
            return ris;
        }

        /// <summary>
        /// Fills every scale list, resolves the currently enabled scale into _DrvScaleApp and sets
        /// the gram units. It runs with _ScaleLoading set, so filling and clearing lists does not
        /// trigger the selection handlers. Returns false on any exception, leaving the lists partly
        /// filled.
        /// </summary>
        private bool PrepareScaleSettingsControls()
        {
            bool ris;
            try
            {
                _ScaleLoading = true;

                // A selected scale counts only if ScaleEnable is also on; otherwise both are
                // cleared, and ScaleEnable is set false in memory.
                _DrvScaleApp = _GARDENIASettings.ScalePlugin.GetSelectedScale();

                if (_DrvScaleApp == null || _GARDENIASettings.ScaleEnable == false)
                {
                    _GARDENIASettings.ScaleEnable = false;
                    _DrvScaleApp = null;
                }

                cboDispensingType.Items.Clear();
                cboDispensingType.Items.AddRange(System.Enum.GetNames(typeof(E_PCPAvailableDispensingType)));

                cboDispensingTypeOrder.Items.Clear();
                cboDispensingTypeOrder.Items.AddRange(System.Enum.GetNames(typeof(E_PCPDispensingTypeOrder)));

                cboScale.Items.Clear();
                // Item 0 is always the translated "none" entry, which shifts every plugin scale up
                // by one index.
                cboScale.Items.Add("-" + _Translater.GetString("none") + "-");
                // A failure to list the scales is ignored and leaves _AvailableScales as it was,
                // which the check below treats as no scales when it is null.
                try
                {
                    _AvailableScales = _GARDENIASettings.ScalePlugin.GetAvailableScales();
                }
                catch { }

                // Scale codes are added in list order, keeping combo index i + 1 aligned with
                // _AvailableScales[i].
                if (_AvailableScales != null && _AvailableScales.Count > 0)
                {
                    for (int i = 0; i < _AvailableScales.Count; ++i)
                    {
                        cboScale.Items.Add(_AvailableScales[i].Scale.ScaleCode);
                    }
                }
                else
                {
                    // With no scales to offer, the combo is fixed on "none" and disabled.
                    cboScale.SelectedIndex = 0;
                    cboScale.Enabled = false;
                }



                cboScalePort.Items.Clear();
                // Port names come from the ports present on this machine when the form loads.
                cboScalePort.Items.AddRange(SerialPort.GetPortNames());
                cboScaleBaudRate.Items.Clear();
                cboScaleBaudRate.Items.Add("1200");
                cboScaleBaudRate.Items.Add("2400");
                cboScaleBaudRate.Items.Add("9600");
                cboScaleBaudRate.Items.Add("14400");
                cboScaleBaudRate.Items.Add("19200");
                cboScaleBaudRate.Items.Add("38400");
                cboScaleBaudRate.Items.Add("57600");
                cboScaleBaudRate.Items.Add("115200");
                cboScaleParity.Items.Clear();
                // Names are listed in enum value order, so the index-to-value casts elsewhere line
                // up.
                cboScaleParity.Items.AddRange(Enum.GetNames(typeof(Parity)));
                cboScaleDataBits.Items.Clear();
                cboScaleDataBits.Items.Add("7");
                cboScaleDataBits.Items.Add("8");
                cboScaleStopBits.Items.Clear();
                cboScaleStopBits.Items.AddRange(Enum.GetNames(typeof(StopBits)));
                cboScaleHandshake.Items.Clear();
                cboScaleHandshake.Items.AddRange(Enum.GetNames(typeof(Handshake)));

                // Both tolerances use the gram unit, and the digits field uses a plain number
                // unit.
                HERO_UnitText.Unit GramUnit = new HERO_UnitText.Unit(0, "", "g", 1.0, 1, 3, false, true);
                utScaleTareTolerance.SetUnitFormat(GramUnit);
                utScaleSteadyTolerance.SetUnitFormat(GramUnit);
                HERO_UnitText.Unit ImpulseXGramUnit = new HERO_UnitText.Unit(0, "", "", 1.0, 0, 0, false, true);
                utScaleDigits.SetUnitFormat(ImpulseXGramUnit);

                ris = true;
            }
            catch
            {
                ris = false;
            }
            _ScaleLoading = false;
            return ris;
        }

        /// <summary>
        /// Enables or disables the scale controls for the current selection. With "none" selected,
        /// the dispensing type goes to index 0 and the order to index 1, both are locked, and the
        /// serial group is disabled. With a real scale, the dispensing combos are editable only in
        /// Normal mode.
        /// </summary>
        private void ManageScaleEnable()
        {
            try
            {
                if (cboScale.SelectedIndex == 0)
                {
                    cboDispensingType.SelectedIndex = 0;
                    cboDispensingTypeOrder.SelectedIndex = 1;
                    cboDispensingTypeOrder.Enabled = false;
                    cboDispensingType.Enabled = false;

                    grScaleSettings.Enabled = false;
                }
                else
                {
                    cboDispensingType.Enabled = (_Mode == E_PCPfrmSettingsMode.Normal);
                    cboDispensingTypeOrder.Enabled = (_Mode == E_PCPfrmSettingsMode.Normal);
                    grScaleSettings.Enabled = true;
                }
            }
            catch (System.Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// When the operator picks a scale, fills the serial settings with that scale's defaults,
        /// either without asking when nothing is filled yet or after a yes/no question. It then
        /// points the operator to the port list if no listed port is chosen. Errors are swallowed.
        /// </summary>
        private void cboScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Skipped while code fills the controls, so loading never prompts.
                if (_ScaleLoading == false)
                {
                    ManageScaleEnable();
                    if (cboScale.SelectedIndex > 0)
                    {
                        bool bDefaultLoad = false;
                        // When baud rate, data bits, parity and stop bits all have no selection,
                        // defaults load without a question.
                        if (cboScaleBaudRate.SelectedIndex < 0 && cboScaleDataBits.SelectedIndex < 0 &&
                            cboScaleParity.SelectedIndex < 0 && cboScaleStopBits.SelectedIndex < 0)
                        {
                            bDefaultLoad = true;
                        }
                        else
                        {
                            bDefaultLoad = MessageBox.Show(_Translater.GetString("Load") + " " + cboScale.Text + " " + _Translater.GetString("default settings"), _Translater.GetString("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                        }

                        // Uses the same index - 1 mapping into _AvailableScales; the cast assumes
                        // every offered scale is a serial scale.
                        VSerialScale tmpScaleApp = (VSerialScale)_AvailableScales[cboScale.SelectedIndex - 1].Scale;
                        // A combo without a selection is always filled from the scale's port, even
                        // when the operator answered No. For example, with baud rate set and
                        // parity empty, a No still fills parity.
                        if (bDefaultLoad || cboScaleBaudRate.SelectedIndex < 0)
                        {
                            cboScaleBaudRate.Text = tmpScaleApp.Port.BaudRate.ToString();
                        }

                        if (bDefaultLoad || cboScaleDataBits.SelectedIndex < 0)
                        {
                            cboScaleDataBits.Text = tmpScaleApp.Port.DataBits.ToString();
                        }

                        if (bDefaultLoad || cboScaleHandshake.SelectedIndex < 0)
                        {
                            cboScaleHandshake.SelectedIndex = (int)tmpScaleApp.Port.Handshake;
                        }

                        if (bDefaultLoad || cboScaleParity.SelectedIndex < 0)
                        {
                            cboScaleParity.SelectedIndex = (int)tmpScaleApp.Port.Parity;
                        }

                        if (bDefaultLoad || cboScaleStopBits.SelectedIndex < 0)
                        {
                            cboScaleStopBits.SelectedIndex = (int)tmpScaleApp.Port.StopBits;
                        }

                        // Digits, tolerances and autodetect change only on a full default load,
                        // because these controls have no empty state to detect. Setting autodetect
                        // here runs its handler, which updates whether utScaleDigits is enabled.
                        if (bDefaultLoad)
                        {
                            utScaleDigits.Number = tmpScaleApp.ScaleDigits;
                        }
                        if (bDefaultLoad)
                        {
                            utScaleSteadyTolerance.Number = tmpScaleApp.DefaultSteadyTolerance.ScaleWeight;
                        }
                        if (bDefaultLoad)
                        {
                            utScaleTareTolerance.Number = tmpScaleApp.TareTolerance.ScaleWeight;
                        }
                        if (bDefaultLoad)
                        {
                            checkScaleAutodetectDigits.Checked = tmpScaleApp.AutodetectScaleDigits;
                        }

                        // An empty or unlisted port opens the port list. The first port is
                        // preselected only when the text is empty, so a typed but unlisted name
                        // stays.
                        if (cboScalePort.Text.Trim() == "" || cboScalePort.SelectedIndex < 0)
                        {
                            try
                            {
                                this.cboScalePort.Focus();
                                if (cboScalePort.Items.Count > 0 && cboScalePort.Text.Trim() == "")
                                {
                                    cboScalePort.SelectedIndex = 0;
                                }
                                cboScalePort.DroppedDown = true;
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Digit entry is disabled while autodetect is on; during loading, the loading code sets
        /// utScaleDigits.Enabled itself.
        /// </summary>
        private void checkScaleAutodetectDigits_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (_ScaleLoading == false)
                {
                    utScaleDigits.Enabled = !checkScaleAutodetectDigits.Checked;
                }
            }
            catch { }
        }

        /// <summary>
        /// Tests the chosen scale with the values on screen: it writes them into that scale's own
        /// port and parameters, connects, tares, reports the outcome and disconnects. The driver's
        /// current scale is disconnected first. The cursor is reset at the end, after both the
        /// success and the error path.
        /// </summary>
        private void btnTestScale_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                bool ris = false;

                // Disconnects the driver's own scale before the test scale connects.
                _Drv.ScaleDisconnect();

                if (cboScale.SelectedIndex > 0)
                {
                    // Same index - 1 mapping into _AvailableScales; the test works on that scale
                    // object, not on the saved plugin settings.
                    VSerialScale tmpScaleApp = (VSerialScale)_AvailableScales[cboScale.SelectedIndex - 1].Scale;
                    // Any unparsable or invalid value stops the test before connecting and shows
                    // one warning.
                    try
                    {
                        tmpScaleApp.Port.PortName = cboScalePort.Text;
                        tmpScaleApp.Port.BaudRate = int.Parse(cboScaleBaudRate.Text);
                        tmpScaleApp.Port.DataBits = int.Parse(cboScaleDataBits.Text);
                        tmpScaleApp.Port.Handshake = (Handshake)cboScaleHandshake.SelectedIndex;
                        tmpScaleApp.Port.Parity = (Parity)cboScaleParity.SelectedIndex;
                        tmpScaleApp.Port.StopBits = (StopBits)cboScaleStopBits.SelectedIndex;
                        tmpScaleApp.ScaleDigits = (int)utScaleDigits.Number;
                        tmpScaleApp.DefaultSteadyTolerance.ScaleWeight = utScaleSteadyTolerance.Number;
                        tmpScaleApp.TareTolerance.ScaleWeight = utScaleTareTolerance.Number;
                        tmpScaleApp.AutodetectScaleDigits = checkScaleAutodetectDigits.Checked;
                        ris = true;
                    }
                    catch
                    {
                        MessageBox.Show(_Translater.GetString("Some settings are not valid"), _Translater.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    if (ris)
                    {
                        // A connection alone is not reported as success; the scale must also
                        // complete a tare.
                        ris = tmpScaleApp.Connect();
                        if (ris)
                        {
                            if(tmpScaleApp.Tare() == E_TareResult.TareDone)
                            {
                                MessageBox.Show(_Translater.GetString("Connection successful"), _Translater.GetString("Information"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                MessageBox.Show(_Translater.GetString("Unable to tare the scale"), _Translater.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Unable to connect the scale", _Translater.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    // The test scale is always disconnected afterwards, whether the connection
                    // worked or not; errors from disconnecting are ignored.
                    try
                    {
                        tmpScaleApp.Disconnect();
                        tmpScaleApp = null;
                    }
                    catch { }
                }
                else
                {
                    MessageBox.Show(_Translater.GetString("No scale selected"), _Translater.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), _Translater.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor = Cursors.Default;
        }
        #endregion
    }
}
