/*
 * The GARDENIA dispenser's saved settings and the objects that push them to the boards. Settings
 * and agitation are XML-serialized into the Settings folder under the parent dispenser's data
 * path. Their WriteAll methods send each value through the parent's GARDENIABoardCmdDrv, mostly
 * with board index -1, and stop at the first result that is not Ok. The settings control word
 * mixes the settings' flags with the live cup and elevator flags of the parent's
 * GARDENIAManualCommands, so the settings path and the manual-commands path write the same word.
 * The scale choice and its serial port values are kept alongside and applied to a scale driver
 * when asked.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml.Serialization;
using hDispenserInterfaces;
using SelbeBex.BaseClasses;
using VelvoVex;
using ZalbeTro;

namespace TelbeLia
{
    /// <summary>A settings file of the dispenser, kept in the Settings folder under its data path.</summary>
    [Serializable]
    public abstract class GARDENIASettingsFile : BaseSerializableClass
    {
        /// <summary>
        /// Set by the constructors that take a dispenser and left out of the XML. After
        /// deserialization Parent must be set again before XmlPath points under the data path or
        /// any write can reach the boards.
        /// </summary>
        protected GARDENIADispenser _Parent;

        [XmlIgnore]
        public GARDENIADispenser Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        /// <summary>The Settings folder under the dispenser's data path.</summary>
        [XmlIgnore]
        public override string XmlPath
        {
            // Without a parent or a data path, the base class path is used.
            get { return _Parent != null && _Parent.DataPath != null ? System.IO.Path.Combine(_Parent.DataPath, "Settings") : base.XmlPath; }
            set { base.XmlPath = value; }
        }

        public override bool Save()
        {
            // Stores the resolved folder in _XmlPath before the base save runs.
            _XmlPath = XmlPath;
            return base.Save();
        }
    }

    /// <summary>
    /// The GARDENIA machine settings: kept in Settings\GARDENIASettings.xml under the dispenser's data
    /// path and written to every board (ramps, timeouts, boost times, settings control word).
    /// </summary>
    [Serializable]
    public class GARDENIASettings : GARDENIASettingsFile
    {
        public int AccelerationRamp = 500;
        public int DecelerationRamp = 500;
        public double StartStopSpeedPerc = 10;
        public int CupTimeOut = 20000;
        public int ElevatorTimeOut = 20000;
        public int ElevatorCanSensorDelay = 0;
        public int DefaultBoostTime = 2000;
        public int MaxSimultaneous = 16;
        public int MaxMultiBoardSimultaneousCircuits = 16;
        public bool AllowMultiBoardSimultaneous = true;
        /// <summary>
        /// One boost time per circuit, index 0 being circuit 1. ArrangePumpBoostTimeList pads the
        /// list, and WriteAll sends it sixteen entries per board.
        /// </summary>
        public List<int> PumpBoostTime = new List<int>();
        public bool CanSensorEnabled = false;
        public bool CupSensorEnabled = false;
        public bool UnlockingPumpsEnabled = false;
        public bool OpenCloseCapEveryDispense = false;
        public bool ElevatorEnabled = false;
        public E_ElevatorMovementMode ElevatorMovementMode = E_ElevatorMovementMode.Disabled;
        public bool ElevatorEncoderEnable = false;
        public double ElevatorEncoderFactor = 1;
        public int ElevatorEncoderTimeOut = 0;
        public double ElevatorMaxHeightMm = 0;
        public double ElevatorMmDelayOnCanSensor = 0;
        public E_SortingMode FormulationSortingMode = E_SortingMode.ByBoardIndex;
        public E_PCPAvailableDispensingType DispensingType = E_PCPAvailableDispensingType.Volumetric;
        public E_PCPDispensingTypeOrder DispensingTypeOrder = E_PCPDispensingTypeOrder.VolumetricFirst;
        public E_PCPCombinedDispenseType CombinedDispensingType = E_PCPCombinedDispenseType.OneStep;
        public bool IgnoreGravimetric = false;
        public int KeepCombinedMinutes = 30;
        public bool ScaleEnable = false;
        public GARDENIAScalePlugin ScalePlugin = new GARDENIAScalePlugin();

        /// <summary>One-shot flags of the settings control word (not saved).</summary>
        [XmlIgnore] public bool AlarmReset;
        /// <summary>
        /// Sent in the control word as it is; unlike AlarmReset, it is not cleared after a write.
        /// </summary>
        [XmlIgnore] public bool DispenserInStop;
        [XmlIgnore] public VSerialScale CalibrationScale;

        public GARDENIASettings() { XmlFileName = "GARDENIASettings.xml"; }

        public GARDENIASettings(GARDENIADispenser pParent) : this() { Parent = pParent; }

        [XmlIgnore]
        public int PumpBoostTimeCount { get { return PumpBoostTime.Count; } }

        /// <summary>Millimetres of elevator travel for a number of encoder steps.</summary>
        public double ElevatorStepsToMm(int pSteps)
        {
            // A zero factor gives 0 mm instead of dividing by zero. For example, factor 4 turns
            // 100 steps into 25 mm.
            return ElevatorEncoderFactor == 0 ? 0 : pSteps / ElevatorEncoderFactor;
        }

        public int ElevatorMmToSteps(double pMm)
        {
            // The inverse of ElevatorStepsToMm, rounded: 25.3 mm with factor 4 gives 101.2, sent
            // as 101 steps.
            return (int)Math.Round(pMm * ElevatorEncoderFactor);
        }

        /// <summary>Gives every canister a boost time; those not set take the default.</summary>
        public void ArrangePumpBoostTimeList()
        {
            // Pads to at least 16 entries, one board's worth, even with fewer canisters; 20
            // canisters pad to 20. Any entry of 0 or less is then replaced by the default.
            int n = _Parent != null ? Math.Max(_Parent.NumberOfCanisters, 16) : 16;
            while (PumpBoostTime.Count < n) PumpBoostTime.Add(DefaultBoostTime);
            for (int i = 0; i < PumpBoostTime.Count; i++) if (PumpBoostTime[i] <= 0) PumpBoostTime[i] = DefaultBoostTime;
        }

        /// <summary>The settings control word: these settings and the parent's manual commands.</summary>
        public GARDENIAWriteSettingsControlWordArgs GetSettingsControlWordArgs()
        {
            GARDENIAWriteSettingsControlWordArgs a = new GARDENIAWriteSettingsControlWordArgs();
            a[E_GARDENIASettingsControlWord.CanSensorEnabled] = CanSensorEnabled;
            a[E_GARDENIASettingsControlWord.CupSensorEnabled] = CupSensorEnabled;
            // Always sent set, whatever the settings hold.
            a[E_GARDENIASettingsControlWord.ValidateReceivedData] = true;
            a[E_GARDENIASettingsControlWord.AlarmReset] = AlarmReset;
            a[E_GARDENIASettingsControlWord.DispenserInStop] = DispenserInStop;
            a[E_GARDENIASettingsControlWord.UnlockingPumpsEnabled] = UnlockingPumpsEnabled;
            // The encoder bit is set only when the elevator itself is enabled too.
            a[E_GARDENIASettingsControlWord.ElevatorEncoderEnabled] = ElevatorEnabled && ElevatorEncoderEnable;
            // Without a parent or manual commands, the four manual bits are not set in the args.
            GARDENIAManualCommands m = _Parent != null ? _Parent.ManualCommands : null;
            if (m != null)
            {
                a[E_GARDENIASettingsControlWord.CupOpenCmd] = m.CupOpenCmd;
                a[E_GARDENIASettingsControlWord.ElevatorUpCmd] = m.ElevatorUpCmd;
                a[E_GARDENIASettingsControlWord.ElevatorDownCmd] = m.ElevatorDownCmd;
                a[E_GARDENIASettingsControlWord.ElevatorGoToCmd] = m.ElevatorGoToCmd;
            }
            return a;
        }

        /// <summary>Writes the control word to every board; AlarmReset is sent once.</summary>
        public GARDENIACmdResult WriteSettingsControlWord()
        {
            // A parent is required; the args are rebuilt from the current fields on each call.
            GARDENIACmdResult r = _Parent.BoardCmdDrv.WriteSettingsControlWord(GetSettingsControlWordArgs());
            // AlarmReset is cleared after the attempt whether or not the write succeeded, so a
            // reset is never carried by a later write.
            AlarmReset = false;
            return r;
        }

        public GARDENIACmdResult WriteMaxSimultaneous()
        {
            GARDENIAWriteMaxSimultaneousArgs a = new GARDENIAWriteMaxSimultaneousArgs();
            // The same -1 board index used by the all-board writes in WriteAll.
            a.BoardIndex = -1;
            a.MaxSimultaneous = MaxSimultaneous;
            return _Parent.BoardCmdDrv.WriteMaxSimultaneous(a);
        }

        /// <summary>Writes every setting to every board, stopping at the first that fails.</summary>
        public GARDENIACmdResult WriteAll()
        {
            GARDENIABoardCmdDrv drv = _Parent.BoardCmdDrv;
            // Padding first means every circuit has a positive boost time before any is sent.
            ArrangePumpBoostTimeList();
            // r starts as Ok so that on a USB link, which skips the two ramp writes, the later
            // steps still run.
            GARDENIACmdResult r = new GARDENIACmdResult(E_MessageResult.Ok);
            // The ramps are GARDENIA (ModBus) registers only: their args have no USB address.
            bool modBus = drv.SPDrv.Count > 0 && drv.SPDrv[0].CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus;
            if (modBus)
            {
                GARDENIAWriteAccelerationRampStartStopSpeedArgs acc = new GARDENIAWriteAccelerationRampStartStopSpeedArgs();
                acc.BoardIndex = -1;
                acc.AccelerationRamp = AccelerationRamp;
                acc.StartStopSpeedPerc = StartStopSpeedPerc;
                r = drv.WriteGARDENIAAccelerationRampStartStopSpeed(acc);
            }
            if (modBus && r.eResult == E_MessageResult.Ok)
            {
                GARDENIAWriteDecelerationRampDefaultBoostTimeArgs dec = new GARDENIAWriteDecelerationRampDefaultBoostTimeArgs();
                dec.BoardIndex = -1;
                dec.DecelerationRamp = DecelerationRamp;
                dec.DefaultBoostTime = DefaultBoostTime;
                r = drv.WriteGARDENIADecelerationRampDefaultBoostTime(dec);
            }
            if (r.eResult == E_MessageResult.Ok)
            {
                GARDENIAWriteTimeOutArgs t = new GARDENIAWriteTimeOutArgs();
                t.BoardIndex = -1;
                t.CupTimeOut = CupTimeOut;
                t.ElevatorTimeOut = ElevatorTimeOut;
                r = drv.WriteTimeOut(t);
            }
            if (r.eResult == E_MessageResult.Ok)
            {
                GARDENIAWriteElevatorCanSensorDelayArgs d = new GARDENIAWriteElevatorCanSensorDelayArgs();
                d.BoardIndex = -1;
                d.ElevatorCanSensorDelay = ElevatorCanSensorDelay;
                r = drv.WriteElevatorCanSensorDelay(d);
            }
            // One write per board, because each board takes its own sixteen boost times. For
            // example, board 1 gets list entries 16 to 31.
            for (int b = 0; b < drv.SPDrv.Count && r.eResult == E_MessageResult.Ok; b++)
            {
                GARDENIAWritePumpsBoostTimeArgs p = new GARDENIAWritePumpsBoostTimeArgs();
                p.BoardIndex = b;
                // Entries past the end of the list are not filled in the args.
                for (int i = 0; i < p.PumpBoostTime.Length && b * 16 + i < PumpBoostTime.Count; i++) p.PumpBoostTime[i] = PumpBoostTime[b * 16 + i];
                r = drv.WritePumpsBoostTime(p);
            }
            // The control word goes last, after all the values are written.
            if (r.eResult == E_MessageResult.Ok) r = WriteMaxSimultaneous();
            if (r.eResult == E_MessageResult.Ok) r = WriteSettingsControlWord();
            return r;
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            GARDENIASettings c = pClone as GARDENIASettings;
            if (c == null) return;
            // Copies every public field not marked XmlIgnore. The list and the scale plugin are
            // copied as references, so both objects then share them. AlarmReset, DispenserInStop
            // and CalibrationScale keep their current values.
            foreach (System.Reflection.FieldInfo f in typeof(GARDENIASettings).GetFields())
                if (!f.IsDefined(typeof(XmlIgnoreAttribute), false)) f.SetValue(this, f.GetValue(c));
        }
    }

    /// <summary>The scale chosen among the scale plug-ins, and its serial settings.</summary>
    [Serializable]
    public class GARDENIAScalePlugin : SerialScalePluginSelector
    {
        /// <summary>
        /// An empty code means no scale is chosen.
        /// </summary>
        public string SelectedScaleCode = "";
        public SerialScaleSettings SerialScaleSettings = new SerialScaleSettings();

        public void SetSelectedScale(AvailableScalePlugin pScale, bool pApplySettings)
        {
            // A null plugin clears the choice. Port settings are applied only when pApplySettings
            // is set and the plugin's scale is a VSerialScale.
            SelectedScaleCode = pScale == null ? "" : pScale.Scale.ScaleCode;
            if (pApplySettings && pScale != null) SerialScaleSettings.ApplyTo(pScale.Scale as VSerialScale);
        }

        /// <summary>A new driver of the selected scale with the serial settings; null when none is chosen.</summary>
        public VSerialScale GetSelectedScale()
        {
            if (SelectedScaleCode == "") return null;
            // Takes the first available plugin with a matching code that is a VSerialScale and
            // applies the port settings to it; a match of another kind is skipped.
            foreach (AvailableScalePlugin a in GetAvailableScales())
                if (a.Scale.ScaleCode == SelectedScaleCode && a.Scale is VSerialScale)
                {
                    VSerialScale s = (VSerialScale)a.Scale;
                    SerialScaleSettings.ApplyTo(s);
                    return s;
                }
            return null;
        }
    }

    /// <summary>The serial port and reading settings of the scale.</summary>
    [Serializable]
    public class SerialScaleSettings
    {
        public string PortName = "COM1";
        public int BaudRate = 9600;
        public int DataBits = 8;
        public Handshake Handshake = Handshake.None;
        public Parity Parity = Parity.None;
        public StopBits StopBits = StopBits.One;
        public int ScaleDigits = 2;
        public bool AutodetectScaleDigits = true;
        public double DefaultSteadyTolerance = 0.01;
        public double TareTolerance = 0.01;

        public void ApplyTo(VSerialScale pScale)
        {
            // Nothing is applied without a scale or a port. Only the six port values are set, and
            // the digit and tolerance fields are not used here.
            if (pScale == null || pScale.Port == null) return;
            pScale.Port.PortName = PortName;
            pScale.Port.BaudRate = BaudRate;
            pScale.Port.DataBits = DataBits;
            pScale.Port.Handshake = Handshake;
            pScale.Port.Parity = Parity;
            pScale.Port.StopBits = StopBits;
        }
    }

    /// <summary>The manual commands of the settings control word (cup, elevator) and the manual pump.</summary>
    public class GARDENIAManualCommands
    {
        private GARDENIADispenser _Parent;

        /// <summary>
        /// GARDENIASettings.GetSettingsControlWordArgs reads these flags, so every
        /// settings-control-word write carries them.
        /// </summary>
        public bool CupOpenCmd, ElevatorUpCmd, ElevatorDownCmd, ElevatorGoToCmd;
        /// <summary>When set, each change is written at once by the callers.</summary>
        public bool AutoSendCmd = true;
        /// <summary>
        /// A circuit counted from 1, split into board and pump by GARDENIABoardIndexCircuits.
        /// </summary>
        public int ManualPumpCircuit = 1;
        public int ManualPumpSpeed = 1000;
        public E_GARDENIAMotorDirection ManualPumpDirection = E_GARDENIAMotorDirection.Forward;

        public GARDENIAManualCommands(GARDENIADispenser pParent) { _Parent = pParent; }

        public GARDENIADispenser Parent { get { return _Parent; } }

        public void SetAllDisabled()
        {
            // Only clears the flags; a control-word write is still needed to reach the board.
            CupOpenCmd = ElevatorUpCmd = ElevatorDownCmd = ElevatorGoToCmd = false;
        }

        public GARDENIACmdResult WriteSettingsControlWord()
        {
            // Goes through the settings, so the word also carries the settings' flags and any
            // pending AlarmReset.
            return _Parent.Settings.WriteSettingsControlWord();
        }

        public GARDENIACmdResult WriteManualPumpControlWord(bool pPumpMovement)
        {
            // For example, circuit 18 is board 1, pump 2 on that board; the args count pumps from
            // 0, so they get 1.
            GARDENIABoardIndexCircuits b = new GARDENIABoardIndexCircuits(ManualPumpCircuit);
            GARDENIAWriteManualPumpSpeedArgs sp = new GARDENIAWriteManualPumpSpeedArgs();
            sp.BoardIndex = b.BoardIndex;
            sp.Speed = ManualPumpSpeed;
            // The speed is written before the control word. A failed speed write returns at once,
            // without starting or stopping the pump.
            GARDENIACmdResult r = _Parent.BoardCmdDrv.WriteManualPumpSpeed(sp);
            if (r.eResult != E_MessageResult.Ok) return r;
            GARDENIAWriteManualPumpControlWordArgs a = new GARDENIAWriteManualPumpControlWordArgs();
            a.BoardIndex = b.BoardIndex;
            a.PumpNumberOnBoard = b.PumpNumberOnBoard - 1;
            a.PumpMovement = pPumpMovement;
            a.Direction = ManualPumpDirection;
            return _Parent.BoardCmdDrv.WriteManualPumpControlWord(a);
        }

        public GARDENIACmdResult WriteElevatorGoToPositionValue(double pMm)
        {
            // The target is sent in encoder steps, converted with the settings' factor.
            return _Parent.BoardCmdDrv.WriteElevatorGoToPositionValue(_Parent.Settings.ElevatorMmToSteps(pMm));
        }

        public GARDENIACmdResult WriteAll()
        {
            GARDENIACmdResult r = WriteSettingsControlWord();
            // The manual pump is written as stopped only on a ModBus link; on USB only the control
            // word is written.
            if (r.eResult == E_MessageResult.Ok && _Parent.BoardCmdDrv.SPDrv.Count > 0
                && _Parent.BoardCmdDrv.SPDrv[0].CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus)
                r = WriteManualPumpControlWord(false);
            return r;
        }
    }

    /// <summary>The agitation: times on and off and the control word for each dispenser mode; saved in Settings\GARDENIAAgitation.xml.</summary>
    [Serializable]
    public class GARDENIAAgitation : GARDENIASettingsFile
    {
        /// <summary>
        /// Not saved, and starts at Standby, so automatic agitation is allowed until another mode
        /// is set.
        /// </summary>
        private E_DispenserMode _Mode = E_DispenserMode.Standby;

        public int TimeOnMSec = 5000;
        public int TimeOffMSec = 600000;
        public bool AutomaticEnabled = true;

        public GARDENIAAgitation() { XmlFileName = "GARDENIAAgitation.xml"; }
        public GARDENIAAgitation(GARDENIADispenser pParent) : this() { Parent = pParent; }

        /// <summary>Automatic agitation runs in standby only; dispensing stops it.</summary>
        public void SetControlWordFor(E_DispenserMode pMode) { _Mode = pMode; }

        public GARDENIACmdResult WriteAgitationControlWord()
        {
            GARDENIAWriteAgitationControlWordArgs a = new GARDENIAWriteAgitationControlWordArgs();
            // Automatic agitation is sent as on only when it is enabled, the on-time is positive
            // and the mode is standby. For example, TimeOnMSec 0 turns it off in any mode.
            a.AutomaticEnabled = AutomaticEnabled && TimeOnMSec > 0 && _Mode == E_DispenserMode.Standby;
            // Both flags carry the same value.
            a.IsInAutomaticMode = a.AutomaticEnabled;
            a.UnlockPumpUtilityEnabled = _Parent.Settings.UnlockingPumpsEnabled;
            return _Parent.BoardCmdDrv.WriteAgitationControlWord(a);
        }

        public GARDENIACmdResult WriteAll()
        {
            GARDENIAWriteAgitationTimeArgs t = new GARDENIAWriteAgitationTimeArgs();
            t.BoardIndex = -1;
            t.TimeOnMSec = TimeOnMSec;
            t.TimeOffMSec = TimeOffMSec;
            // The times go out with board index -1, and the control word follows only if they were
            // written.
            GARDENIACmdResult r = _Parent.BoardCmdDrv.WriteAgitationTime(t);
            if (r.eResult == E_MessageResult.Ok) r = WriteAgitationControlWord();
            return r;
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            GARDENIAAgitation c = pClone as GARDENIAAgitation;
            if (c == null) return;
            // Only the three saved values are copied; the current mode stays as it is.
            TimeOnMSec = c.TimeOnMSec;
            TimeOffMSec = c.TimeOffMSec;
            AutomaticEnabled = c.AutomaticEnabled;
        }
    }
}
