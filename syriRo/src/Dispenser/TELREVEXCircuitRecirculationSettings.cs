/*
 * Holds the recirculation settings of one dispenser circuit, notifies listeners of changes, saves
 * and loads them as XML, and builds the recirculation dispense items for that circuit. Percent and
 * ml threshold properties are computed on each read from stored fields, so setters raise
 * notifications for the derived names too. GetDispensingCanItem wraps GetDispensingCanItemCircuit,
 * which gates on IsEnableAndHasAllData. It then reads the parent circuit's local separation data,
 * canister and calibration to size an optional low-speed item and a high-speed item. ToXElement
 * and FromXElement must agree on element names, because FromXElement reads back the names
 * ToXElement writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using syriRo.Protocol;
using hStorageManagementPCL;
using System.Xml.Linq;
using System.Collections;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Settings object bound to one parent circuit given at construction. Its values feed
    /// GetDispensingCanItemCircuit, which returns null until IsEnableAndHasAllData holds.
    /// </summary>
    public class TELREVEXCircuitRecirculationSettings : hSynchronizableBaseItem, IXElementSerializableItem, System.ComponentModel.INotifyPropertyChanged
    {
        //FIELDS
        List<E_TELREVEXAgitationFlags> _AvailableRecirculationValveCommands;
        /// <summary>
        /// Set by the constructor without notification. The public setter raises PropertyChanged
        /// only when the reference differs.
        /// </summary>
        hDispenserInterfaces.ICircuit _Parent;
        bool _IsEnable;
        bool _AllowRecirculationIfNotInFormula;
        /// <summary>
        /// Starts as null, so IsEnableAndHasAllData is false until a valve command is chosen or
        /// loaded.
        /// </summary>
        E_TELREVEXAgitationFlags? _RecirculationValveCommand = null;
        bool _RecirculationValveClosedStatus;
        /// <summary>
        /// Upper bound for every recirculation amount built in GetDispensingCanItemCircuit, and the
        /// base of the ml thresholds.
        /// </summary>
        double _PipeCapacityMl = 100d;
        TimeSpan _FullSeparationTime = new TimeSpan(12, 0, 0);
        double _SeparationPercDispenseThreshold = 50d;
        double _SeparationPercPurgeThreshold = 20d;
        double _RecirculationPercSecurityAddition = 1d;
        /// <summary>
        /// Only signed speed that is stored for recirculation. RecirculationSpeedPerc and
        /// BindedSpeedPerc are converted from it on every read.
        /// </summary>
        int _BindedSpeedRpm = 200;
        int _LowSpeedCycleRpm = 50;
        int _LowSpeedCycleAmountMl = 20;
        /// <summary>
        /// Default of five days. It is compared with the age of the circuit's last movement to
        /// decide on a low-speed cycle.
        /// </summary>
        TimeSpan _EnableLowSpeedCycleTime = new TimeSpan(5, 0, 0, 0);
        int _AfterEveryValveMovementWaitingTimeMSec = 500;
        int _AfterRecirculationWaitingTimeDSec = 30;
        double _MinRecirculationAmountMl = 10d;
        bool _AlwaysComeBackToValveDefaultPosition = true;

        //PROPERTIES

        /// <summary>
        /// A reference to the related circuit 
        /// </summary>
        public hDispenserInterfaces.ICircuit Parent
        {
            get { return _Parent; }
            set
            {
                // Reference comparison. Assigning the same circuit again raises no event.
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Circuit pipe capacity (ml)
        /// </summary>
        public double PipeCapacityMl
        {
            get
            {
                return _PipeCapacityMl;
            }
            set
            {
                // Exact double comparison. A tiny float difference still counts as a change and
                // raises all the notifications below.
                if (_PipeCapacityMl != value)
                {
                    _PipeCapacityMl = value;
                    OnPropertyChanged();
                    // The ml thresholds are not stored but computed from this value, so their
                    // bindings must be told to re-read it.
                    OnPropertyChanged("IsEnableAndHasAllData");
                    OnPropertyChanged("SeparationPurgeThresholdMl");
                    OnPropertyChanged("SeparationPurgeThresholdMlStr");

                    OnPropertyChanged("SeparationDispenseThresholdMl");
                    OnPropertyChanged("SeparationDispenseThresholdMlStr");
                }
            }
        }

        /// <summary>
        /// Time needed to fully separate piston and liquid
        /// </summary>
        public TimeSpan FullSeparationTime
        {
            get
            {
                return _FullSeparationTime;
            }
            set
            {
                if (_FullSeparationTime != value)
                {
                    _FullSeparationTime = value;
                    OnPropertyChanged();
                    OnPropertyChanged("IsEnableAndHasAllData");
                }
            }
        }

        /// <summary>
        /// Threshold for purge, if piston and liquid are less than this threshold purge is needed for no obtain an inaccurate dispense
        /// </summary>
        public double SeparationPercDispenseThreshold
        {
            get
            {
                return _SeparationPercDispenseThreshold;
            }
            set
            {
                if (_SeparationPercDispenseThreshold != value)
                {
                    // Only the dispense ml threshold depends on this percent. The purge ml
                    // threshold is left alone.
                    _SeparationPercDispenseThreshold = value;
                    OnPropertyChanged();
                    OnPropertyChanged("IsEnableAndHasAllData");

                    OnPropertyChanged("SeparationDispenseThresholdMl");
                    OnPropertyChanged("SeparationDispenseThresholdMlStr");
                }
            }
        }

        /// <summary>
        /// Threshold for purge expressed in "separated" ml. It is calculated from the PipeCapacity and SeparationPercDispenseThreshold. 
        /// </summary>
        public double SeparationDispenseThresholdMl
        {
            get
            {
                // With the defaults, 50 / 100 * 100 ml gives 50 ml. With 137.5 ml of pipe and
                // 33.333 %, it gives 45.83 ml after rounding to two decimals.
                return Math.Round(((SeparationPercDispenseThreshold / 100d) * PipeCapacityMl), 2);
            }
        }

        /// <summary>
        /// Threshold for purge expressed in "separated" ml and as string with measure unit
        /// </summary>
        public string SeparationDispenseThresholdMlStr
        {
            // Uses the current culture's number format, so the decimal separator may change, for
            // example "45.83 ml" or "45,83 ml".
            get { return string.Format("{0} ml", SeparationDispenseThresholdMl); }
        }

        /// <summary>
        /// Threshold for purge, if piston and liquid are under this threshold purge is no need
        /// </summary>
        public double SeparationPercPurgeThreshold
        {
            get { return _SeparationPercPurgeThreshold; }
            set
            {
                if (_SeparationPercPurgeThreshold != value)
                {
                    _SeparationPercPurgeThreshold = value;
                    OnPropertyChanged();
                    OnPropertyChanged("IsEnableAndHasAllData");
                    OnPropertyChanged("SeparationPurgeThresholdMl");
                    OnPropertyChanged("SeparationPurgeThresholdMlStr");
                }
            }
        }

        /// <summary>
        /// Threshold for purge expressed in "separated" ml. It is calculated from the PipeCapacity and SeparationPercPurgeThreshold. 
        /// </summary>
        public double SeparationPurgeThresholdMl
        {
            get
            {
                // Defaults give 20 / 100 * 100 = 20 ml. A zero pipe capacity gives 0 whatever the
                // percent.
                return Math.Round(((SeparationPercPurgeThreshold / 100d) * PipeCapacityMl), 2);
            }
        }

        /// <summary>
        /// Threshold for purge expressed in "separated" ml and as string with measure unit
        /// </summary>
        public string SeparationPurgeThresholdMlStr
        {
            get { return string.Format("{0} ml", SeparationPurgeThresholdMl); }
        }


        /// <summary>
        /// Percent added to the separated ml before it is capped at PipeCapacityMl in
        /// GetDispensingCanItemCircuit. With the default of 1, 40 ml separated becomes 40.4 ml.
        /// </summary>
        public double RecirculationPercSecurityAddition
        {
            get
            {
                return _RecirculationPercSecurityAddition;
            }
            set
            {
                if (_RecirculationPercSecurityAddition != value)
                {
                    _RecirculationPercSecurityAddition = value;
                    OnPropertyChanged();
                }
            }
        }
       

        /// <summary>
        /// Recirculation binded speed value in Rpm
        /// </summary>
        public int BindedSpeedRpm
        {
            get { return _BindedSpeedRpm; }
            set
            {

                // The value is passed through TELREVEXDefault.ValidateRpmValue before the
                // comparison. The comparison and the stored value therefore use the validated rpm,
                // not the one passed in.
                value = TELREVEXDefault.ValidateRpmValue(value);
                if (_BindedSpeedRpm != value)
                {
                    _BindedSpeedRpm = value;
                    OnPropertyChanged();
                    // Both percent properties are derived from this rpm. Their notifications are
                    // raised here because their own setters only forward to this one.
                    OnPropertyChanged("RecirculationSpeedPerc");
                    OnPropertyChanged("BindedSpeedPerc");
                    OnPropertyChanged("IsEnableAndHasAllData");
                }
            }
        }

        /// <summary>
        /// Recirculation maximum speed percent
        /// </summary>
        public double RecirculationSpeedPerc
        {
            // Nothing is stored for this percent. It is converted from BindedSpeedRpm on every
            // read, and a write goes back through BindedSpeedRpm, where validation and
            // notification happen.
            get { return TELREVEXDefault.GetSpeedPercFromRpm(BindedSpeedRpm); }
            set
            {
                value = TELREVEXDefault.ValidatePercValue(value);
                BindedSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value);
            }
        }

        /// <summary>
        /// Recirculation binded speed percent
        /// </summary>
        public double BindedSpeedPerc
        {
            // Second derived layer: rpm to speed percent to reduced percent. A write walks the
            // same chain backwards down to BindedSpeedRpm.
            get { return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(RecirculationSpeedPerc); }
            set
            {
                value = TELREVEXDefault.ValidatePercValue(value);
                RecirculationSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }



        /// <summary>
        /// Recirculation low speed value in Rpm
        /// </summary>
        public int LowSpeedCycleRpm
        {
            get { return _LowSpeedCycleRpm; }
            set
            {
                // Same validation as BindedSpeedRpm. The percent setters below reach this setter,
                // so they are also bounded here.
                value = TELREVEXDefault.ValidateRpmValue(value);

                if (_LowSpeedCycleRpm != value)
                {
                    _LowSpeedCycleRpm = value;
                    OnPropertyChanged();
                    OnPropertyChanged("LowSpeedPerc");
                    OnPropertyChanged("LowBindedSpeedPerc");
                }
            }
        }

        /// <summary>
        /// Recirculation cycle low speed percentage
        /// </summary>
        public double LowSpeedPerc
        {
            get { return TELREVEXDefault.GetSpeedPercFromRpm(LowSpeedCycleRpm); }
            set
            {
                value = TELREVEXDefault.ValidatePercValue(value);
                // Converts the percent back to rpm and stores it through LowSpeedCycleRpm, which
                // raises the notifications for both percent views.
                LowSpeedCycleRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value);
            }

        }

        /// <summary>
        /// Recirculation cycle low binded speed percentage
        /// </summary>
        public double LowBindedSpeedPerc
        {
            get { return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(LowSpeedPerc); }
            set
            {
                value = TELREVEXDefault.ValidatePercValue(value);
                // Reduced percent is converted to speed percent, then to rpm, and ends in the
                // LowSpeedCycleRpm setter.
                LowSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }

        /// <summary>
        /// Recirculation cycle low speed amount (ml)
        /// </summary>
        public int LowSpeedCycleAmountMl
        {
            // Sets the volume of the low-speed item and is subtracted from the high-speed amount.
            // A value of 0 or less turns the low-speed cycle off.
            get { return _LowSpeedCycleAmountMl; }
            set
            {
                if (_LowSpeedCycleAmountMl != value)
                {
                    _LowSpeedCycleAmountMl = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Time after that the low speed recirculation cycle will be forced before to an high speed recirculation cycle
        /// </summary>
        public TimeSpan EnableLowSpeedCycleTime
        {
            // A duration of zero or less turns the low-speed cycle off, because
            // GetDispensingCanItemCircuit requires TotalHours above 0.
            get { return _EnableLowSpeedCycleTime; }
            set
            {
                if (_EnableLowSpeedCycleTime != value)
                {
                    _EnableLowSpeedCycleTime = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// If true recirculation is enable
        /// </summary>
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                // IsEnable is only the first of several conditions in IsEnableAndHasAllData, so
                // that derived flag is notified as well.
                if (_IsEnable != value)
                {
                    _IsEnable = value;
                    OnPropertyChanged();
                    OnPropertyChanged("IsEnableAndHasAllData");
                }
            }
        }

        /// <summary>
        /// If true the ml to separate are calculated from the formula to dispense. If false, the ml to separate are calculated from thelast used colorant code, on the circuit
        /// </summary>
        public bool AllowRecirculationIfNotInFormula
        {
            get { return _AllowRecirculationIfNotInFormula; }
            set
            {
                if (_AllowRecirculationIfNotInFormula != value)
                {
                    _AllowRecirculationIfNotInFormula = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Recirculation valve command
        /// </summary>
        public E_TELREVEXAgitationFlags? RecirculationValveCommand
        {
            get { return _RecirculationValveCommand; }
            set
            {
                // Nullable comparison. Changing between null and a value counts as a change, so
                // the valve output and IsEnableAndHasAllData are re-notified.
                if (_RecirculationValveCommand != value)
                {
                    _RecirculationValveCommand = value;
                    OnPropertyChanged();
                    OnPropertyChanged("RecirculationValveOutput");
                    OnPropertyChanged("IsEnableAndHasAllData");
                }
            }
        }

        /// <summary>
        /// The list of the available command to control the valve
        /// </summary>
        public List<E_TELREVEXAgitationFlags> AvailableRecirculationValveCommands
        {
            // Returns the list instance built in Initialize, not a copy. Every entry in it has a
            // case in RecirculationValveOutput, so choosing from this list always gives a non-null
            // output.
            get { return _AvailableRecirculationValveCommands; }
        }

        /// <summary>
        /// The related output in the list of the physical output controlled by the board
        /// </summary>
        public E_TELREVEXPhysicalOutputFlags? RecirculationValveOutput
        {
            get
            {
                // Stays null when no command is set or when the command has no case below. A null
                // output makes IsEnableAndHasAllData false.
                E_TELREVEXPhysicalOutputFlags? t = null;
                if (RecirculationValveCommand.HasValue)
                {
                    switch (RecirculationValveCommand.Value)
                    {
                        // Translates the chosen agitation command into the physical output flag
                        // that the board drives.
                        case E_TELREVEXAgitationFlags.CmdStartManualStdAgitationGr1:
                            t = E_TELREVEXPhysicalOutputFlags.OAgitationGr1;
                            break;
                        case E_TELREVEXAgitationFlags.CmdStartManualStdAgitationGr2:
                            t = E_TELREVEXPhysicalOutputFlags.OAgitationGr2;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualOptionalBoardAgitationGr3:
                            t = E_TELREVEXPhysicalOutputFlags.OAgitationGr3;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut1:
                            t = E_TELREVEXPhysicalOutputFlags.OExt01;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut2:
                            t = E_TELREVEXPhysicalOutputFlags.OExt02;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut3:
                            t = E_TELREVEXPhysicalOutputFlags.OExt03;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut4:
                            t = E_TELREVEXPhysicalOutputFlags.OElevatorCmd;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut5:
                            t = E_TELREVEXPhysicalOutputFlags.OCapCmd;
                            break;
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut6:
                            t = E_TELREVEXPhysicalOutputFlags.OAgitationGr3;
                            break;
                        // These commands, and any value not listed, leave the output null on
                        // purpose through the fall-through to default.
                        case E_TELREVEXAgitationFlags.AgitationMode:
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut7:
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut8:
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut9:
                        case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut10:
                        default:
                            break;
                    }
                }

                return t;
            }
        }


        /// <summary>
        /// If true return the valve to the electrical default position that is a close position, if false, return the valve to an open position
        /// </summary>
        public bool RecirculationValveClosedStatus
        {
            get { return _RecirculationValveClosedStatus; }
            set
            {
                // ElectricalDefaultPosition is computed from this flag, so it is notified with it.
                if (_RecirculationValveClosedStatus != value)
                {
                    _RecirculationValveClosedStatus = value;
                    OnPropertyChanged();
                    OnPropertyChanged("ElectricalDefaultPosition");
                }
            }
        }

        /// <summary>
        /// Set and return the valve position regarding the electrical default position
        /// </summary>
        public E_RecirculationValveElectricalDefaultPosition ElectricalDefaultPosition
        {
            get
            {
                // true maps to DispenseDefaultPosition and false to RecirculationDefaultPosition.
                // The setter below uses the same mapping in reverse.
                if (RecirculationValveClosedStatus)
                {
                    return E_RecirculationValveElectricalDefaultPosition.DispenseDefaultPosition;
                }
                else
                {
                    return E_RecirculationValveElectricalDefaultPosition.RecirculationDefaultPosition;
                }
            }
            set
            {
                // Any other enum value is ignored and leaves the closed status unchanged.
                switch (value)
                {
                    case E_RecirculationValveElectricalDefaultPosition.RecirculationDefaultPosition:
                        RecirculationValveClosedStatus = false;
                        break;
                    case E_RecirculationValveElectricalDefaultPosition.DispenseDefaultPosition:
                        RecirculationValveClosedStatus = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// True only when recirculation is on, a mapped valve output exists, and the separation
        /// time, pipe capacity and both thresholds are positive. GetDispensingCanItemCircuit builds
        /// nothing without it.
        /// </summary>
        public bool IsEnableAndHasAllData
        {
            get
            {
                bool t = false;
                try
                {
                    // Zero or negative values fail the check. For example, PipeCapacityMl = 0 or
                    // FullSeparationTime = 00:00:00 makes the result false even with IsEnable
                    // true.
                    t = (IsEnable && RecirculationValveCommand.HasValue && RecirculationValveOutput.HasValue &&
                        FullSeparationTime.TotalSeconds > 0 && PipeCapacityMl > 0 && SeparationPercDispenseThreshold > 0 &&
                        SeparationPercPurgeThreshold > 0);
                    if (t)
                    {
                        // For an TELREVEX parent circuit, the board must also support recirculation
                        // settings. Any other parent type leaves the result as computed above.
                        if ((Parent != null) && (Parent is TELREVEXCircuit))
                        {
                            t = (Parent as TELREVEXCircuit).RecirculationSettingsAvailableOnRelatedCircuitBoard;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while evaluating is logged and reported as false instead of
                    // being passed to a binding or caller.
                    _Log.Error("Runtime error", ex);
                    t = false;
                }
                return t;
            }
        }

        /// <summary>
        /// Stored, notified and serialized here. It is not used when building the dispense items in
        /// this class.
        /// </summary>
        public int AfterEveryValveMovementWaitingTimeMSec
        {
            get { return _AfterEveryValveMovementWaitingTimeMSec; }
            set
            {
                if (_AfterEveryValveMovementWaitingTimeMSec != value)
                {
                    _AfterEveryValveMovementWaitingTimeMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Copied into each built item as WaitingTimeBeforeSuckBackDsec, except for a low-speed
        /// item larger than the remaining amount.
        /// </summary>
        public int AfterRecirculationWaitingTimeDSec
        {
            get { return _AfterRecirculationWaitingTimeDSec; }
            set
            {
                if (_AfterRecirculationWaitingTimeDSec != value)
                {
                    _AfterRecirculationWaitingTimeDSec = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Lower clamp on the high-speed amount when some amount remains after the next dispense.
        /// With 3 ml separated and no next dispense, 3.03 ml is raised to 10 ml.
        /// </summary>
        public double MinRecirculationAmountMl
        {
            get
            {
                return _MinRecirculationAmountMl;
            }
            set
            {
                if (_MinRecirculationAmountMl != value)
                {
                    _MinRecirculationAmountMl = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Defaults to true, and FromXElement also falls back to true when the element is missing
        /// from older XML.
        /// </summary>
        public bool AlwaysComeBackToValveDefaultPosition
        {
            get { return _AlwaysComeBackToValveDefaultPosition; }
            set
            {
                if (_AlwaysComeBackToValveDefaultPosition != value)
                {
                    _AlwaysComeBackToValveDefaultPosition = value;
                    OnPropertyChanged();
                }
            }
        }




        //CONSTRUCTORS
        public TELREVEXCircuitRecirculationSettings(hDispenserInterfaces.ICircuit pParent)
        {
            // All construction work is in Initialize, which logs and rethrows failures.
            Initialize(pParent);
        }


        //METHODS
        void Initialize(hDispenserInterfaces.ICircuit pParent)
        {
            try
            {
                // Writes the field directly, so no PropertyChanged is raised during construction.
                _Parent = pParent;

                // Offers the six external-output commands as valve choices. Each of them has a
                // mapping in RecirculationValveOutput.
                _AvailableRecirculationValveCommands = new List<E_TELREVEXAgitationFlags>
                {
                    E_TELREVEXAgitationFlags.CmdManualAgitationExtOut1,
                    E_TELREVEXAgitationFlags.CmdManualAgitationExtOut2,
                    E_TELREVEXAgitationFlags.CmdManualAgitationExtOut3,
                    E_TELREVEXAgitationFlags.CmdManualAgitationExtOut4,
                    E_TELREVEXAgitationFlags.CmdManualAgitationExtOut5,
                    E_TELREVEXAgitationFlags.CmdManualAgitationExtOut6,
                };

            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failed initialization stops construction.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Return all the circuit to dispense and related valve position and purge amount to immediatly restore the default position, without considering the next dispense ml number
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TELREVEXPurgeDispensingCanItemCircuit> GetDispensingCanItemCircuit()
        {
            try
            {
                // Refreshes the separation and assumes no following dispense, so the whole
                // separated amount, plus the security addition and within the clamps, is
                // recirculated.
                return GetDispensingCanItemCircuit(true, 0d);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Return all the circuit to dispense and related valve position and purge amount to restore the default position
        /// </summary>
        /// <param name="pRefreshSeparation"></param>
        /// <param name="pNextDispenseAmounMl"></param>
        /// <returns></returns>
        public IEnumerable<TELREVEXPurgeDispensingCanItemCircuit> GetDispensingCanItemCircuit(bool pRefreshSeparation, double pNextDispenseAmounMl)
        {
            try
            {
                // Stays null when the settings are incomplete or the canister check fails. Callers
                // must handle both a null and an empty list.
                List<TELREVEXPurgeDispensingCanItemCircuit> t = null;
                if (IsEnableAndHasAllData)
                {
                    hDispenserInterfaces.ICircuit mCircuit = Parent;
                    hDispenserInterfaces.ICanister mCanister = mCircuit.ParentCanister;
                    // The result of the cast is used later without a null check, so the
                    // calibration must be TELREVEXCalibrationData whenever items are built.
                    TELREVEXCalibrationData mCalib = mCircuit.Calibration as TELREVEXCalibrationData;

                    // Used as is only when the circuit has no TELREVEXCircuitLocalData with
                    // recirculation data. In that case the full pipe capacity is the starting
                    // amount.
                    double mPipeCapacity = PipeCapacityMl;
                    double mCurrentSeparation = 0;
                    TimeSpan mLastMovementTimeAge = new TimeSpan(0);
                    // The recirculation local data is the source of the separated ml, the
                    // separation percent and the last movement time.
                    if ((mCircuit != null) && (mCircuit.LocalData != null) && (mCircuit.LocalData is TELREVEXCircuitLocalData) && ((mCircuit.LocalData as TELREVEXCircuitLocalData).RecirculationLocalData != null))
                    {
                        // Recomputes the stored separation before it is read. Callers passing
                        // false rely on a value refreshed earlier.
                        if (pRefreshSeparation)
                        {
                            (mCircuit.LocalData as TELREVEXCircuitLocalData).RecirculationLocalData.RefreshCurrentSeparationPerc();
                        }

                        mPipeCapacity = (mCircuit.LocalData as TELREVEXCircuitLocalData).RecirculationLocalData.CurrentSeparatedMl;
                        // Adds the security percent and caps at the pipe capacity. For example, 40
                        // ml with 1 % gives min(100, 40.4) = 40.4 ml, and 99.5 ml gives min(100,
                        // 100.495) = 100 ml.
                        mPipeCapacity = Math.Min(PipeCapacityMl, mPipeCapacity + (mPipeCapacity * RecirculationPercSecurityAddition) / 100.0);
                        mCurrentSeparation = (mCircuit.LocalData as TELREVEXCircuitLocalData).RecirculationLocalData.CurrentSeparationPerc;
                        // A LastMovementDateTime of DateTime.MinValue means no movement is
                        // recorded. The age then stays zero, and the low-speed cycle below cannot
                        // start.
                        if ((mCircuit.LocalData as TELREVEXCircuitLocalData).LastMovementDateTime > DateTime.MinValue)
                        {
                            mLastMovementTimeAge = DateTime.Now - (mCircuit.LocalData as TELREVEXCircuitLocalData).LastMovementDateTime;
                        }

                    }
                    // Amount that the next dispense will push through is deducted. For example,
                    // 40.4 - 10 = 30.4 ml, kept between MinRecirculationAmountMl and
                    // PipeCapacityMl. A next dispense of 45 ml, not less than 40.4, sets the
                    // amount to 0.
                    if (pNextDispenseAmounMl < mPipeCapacity)
                    {
                        mPipeCapacity -= pNextDispenseAmounMl;
                        mPipeCapacity = Math.Min(Math.Max(mPipeCapacity, MinRecirculationAmountMl), PipeCapacityMl);
                    }
                    else
                        mPipeCapacity = 0;

                    // ColorantSW is 1 unless the canister is associated, in which case the
                    // association's value is copied into every item.
                    double mCmykSw = 1d;
                    if ((mCanister != null) && (!mCanister.Association.IsNotAssociated))
                    {
                        mCmykSw = mCanister.Association.ColorantSW;
                    }

                    // No recirculation items are built while the canister level status is
                    // Error_NotEnough or Warning_GoingToFinish. For those level statuses the
                    // method returns null, the same as when recirculation is disabled.
                    if ((mCanister != null) && (mCanister.LevelStatus != hDispenserInterfaces.E_CanisterLevelStatus.Error_NotEnough) && (mCanister.LevelStatus != hDispenserInterfaces.E_CanisterLevelStatus.Warning_GoingToFinish))
                    {
                        t = new List<TELREVEXPurgeDispensingCanItemCircuit>();

                        // Low-speed cycle runs first, and only when the pipe is fully separated
                        // (100 % or more), the cycle is configured, and the circuit has been still
                        // for at least EnableLowSpeedCycleTime. It does not check the remaining
                        // amount, so it can be added even when that amount is 0.
                        if ((EnableLowSpeedCycleTime.TotalHours > 0) && (mCurrentSeparation >= 100d) && (LowSpeedCycleAmountMl > 0) && (LowSpeedCycleRpm != 0) && (mLastMovementTimeAge >= EnableLowSpeedCycleTime))
                        {
                            //Low speed
                            TELREVEXPurgeDispensingCanItemCircuit tE = new TELREVEXPurgeDispensingCanItemCircuit()
                            {
                                Circuit = mCircuit,
                                DispensingType = hDispenserInterfaces.E_DispensingType.Unknown, //Manual
                                Amount = new hDispenserInterfaces.hDispensingAmount() { ColorantSW = mCmykSw },
                                DispenserCalibrationInfo = mCalib.GetVolumetricItemForFormula(LowSpeedCycleAmountMl)
                            };

                            // The volumetric item returned by the calibration must be a
                            // TELREVEXVolumetricCompControlWord, because its fields are set straight
                            // after the cast.
                            TELREVEXVolumetricCompControlWord mVCtrl = (tE.DispenserCalibrationInfo as TELREVEXVolumetricCompControlWord);
                            // Marks the control word for recirculation and overwrites the
                            // direction, speed and suck-back that come from the calibration item.
                            mVCtrl.IsRecirculation = true;

                            // Sign of the rpm sets the direction and the magnitude sets the speed.
                            // For example, -50 rpm gives Reverse at 50.
                            if (LowSpeedCycleRpm > 0)
                                mVCtrl.DispenseDirection = E_TELREVEXMotorDirection.Forward;
                            else
                                mVCtrl.DispenseDirection = E_TELREVEXMotorDirection.Reverse;
                            mVCtrl.DispenseSpeedRpm = (short)(Math.Abs(LowSpeedCycleRpm));
                            mVCtrl.SuckBackSteps = 0;
                            // Low-speed amount larger than the remaining amount means no
                            // high-speed item will follow, so no wait is set after this one. For
                            // example, 20 ml against 15 ml remaining.
                            if (LowSpeedCycleAmountMl > mPipeCapacity)
                                mVCtrl.WaitingTimeBeforeSuckBackDsec = 0;
                            else
                                mVCtrl.WaitingTimeBeforeSuckBackDsec = AfterRecirculationWaitingTimeDSec;

                            tE.Amount.RequiredAmount.IsAmountByWeight = false;
                            tE.Amount.RequiredAmount.Ml = LowSpeedCycleAmountMl;
                            // High-speed item only covers what the low-speed item did not. For
                            // example, 100 - 20 leaves 80 ml, and 15 - 20 leaves -5, so no
                            // high-speed item is built.
                            mPipeCapacity -= LowSpeedCycleAmountMl;

                            tE.IsRecirculation = true;
                            t.Add(tE);
                        }


                        // Zero or negative remaining amount means no high-speed item. With no
                        // low-speed item either, the method returns an empty list, not null.
                        if (mPipeCapacity > 0)
                        {
                            //High speed
                            TELREVEXPurgeDispensingCanItemCircuit tE = new TELREVEXPurgeDispensingCanItemCircuit()
                            {
                                Circuit = mCircuit,
                                DispensingType = hDispenserInterfaces.E_DispensingType.Unknown, //Manual
                                Amount = new hDispenserInterfaces.hDispensingAmount() { ColorantSW = mCmykSw },
                                DispenserCalibrationInfo = mCalib.GetVolumetricItemForFormula(mPipeCapacity)
                            };

                            TELREVEXVolumetricCompControlWord mVCtrl = (tE.DispenserCalibrationInfo as TELREVEXVolumetricCompControlWord);
                            mVCtrl.IsRecirculation = true;

                            if (BindedSpeedRpm > 0)
                                mVCtrl.DispenseDirection = E_TELREVEXMotorDirection.Forward;
                            else
                                mVCtrl.DispenseDirection = E_TELREVEXMotorDirection.Reverse;
                            mVCtrl.DispenseSpeedRpm = (short)(Math.Abs(BindedSpeedRpm));
                            mVCtrl.SuckBackSteps = 0;
                            // This item always gets the after-recirculation wait, unlike the
                            // low-speed item.
                            mVCtrl.WaitingTimeBeforeSuckBackDsec = AfterRecirculationWaitingTimeDSec;
                            tE.Amount.RequiredAmount.IsAmountByWeight = false;
                            tE.Amount.RequiredAmount.Ml = mPipeCapacity;
                            tE.IsRecirculation = true;
                            t.Add(tE);
                        }

                    }
                }

                // Null means disabled, incomplete, no canister, or a low canister level. An empty
                // list means enabled but nothing left to recirculate.
                return t;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Return an object with all circuit to dispense and related valve position and purge amount to immediatly restore the default position, without considering the next dispense ml number
        /// </summary>
        /// <returns></returns>
        public TELREVEXPurgeDispensingCanItem GetDispensingCanItem()
        {
            try
            {
                // Same defaults as the parameterless GetDispensingCanItemCircuit: refresh the
                // separation and assume no next dispense.
                return GetDispensingCanItem(true, 0d);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Return an object with all circuit to dispense and related valve position and purge amount to restore the default position
        /// </summary>
        /// <param name="pRefreshSeparation"></param>
        /// <param name="pNextDispenseAmountMl"></param>
        public TELREVEXPurgeDispensingCanItem GetDispensingCanItem(bool pRefreshSeparation, double pNextDispenseAmountMl)
        {
            try
            {
                TELREVEXPurgeDispensingCanItem t = new TELREVEXPurgeDispensingCanItem();
                // Set on the container before any circuit item is added.
                t.Amount.RequiredAmount.InheritChildsAmount = true;

                IEnumerable<TELREVEXPurgeDispensingCanItemCircuit> tE = GetDispensingCanItemCircuit(pRefreshSeparation, pNextDispenseAmountMl);
                // Null and empty circuit lists both give a null container, so callers only need to
                // check for null.
                if ((tE != null) && (tE.Count() > 0))
                {
                    foreach (TELREVEXPurgeDispensingCanItemCircuit item in tE)
                    {
                        // Each item in the list belongs to the parent circuit, so every pass
                        // assigns the same association taken from its canister.
                        t.ComponentInfo = item.Circuit.ParentCanister.Association;
                        t.DispensingType = hDispenserInterfaces.E_DispensingType.Unknown; //Manual;
                        t.Add(item);
                    }

                    t.IsRecirculation = true;
                }
                else
                    t = null;


                return t;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #region IXElementSerializableItem Members

        public XElement ToXElement()
        {
            XElement t = null;
            try
            {
                // BindedSpeedRpm is written under the name "RecirculationSpeedRpm", and
                // FromXElement reads it back under that name. A null RecirculationValveCommand
                // produces an empty element.
                t = new XElement(ClassName,
                    new XElement("IsEnable", IsEnable),
                    new XElement("FullSeparationTime", FullSeparationTime),
                    new XElement("PipeCapacityMl", PipeCapacityMl),
                    new XElement("RecirculationValveCommand", RecirculationValveCommand),
                    new XElement("RecirculationValveClosedStatus", RecirculationValveClosedStatus),
                    new XElement("RecirculationSpeedRpm", BindedSpeedRpm),
                    new XElement("SeparationPercDispenseThreshold", SeparationPercDispenseThreshold),
                    new XElement("SeparationPercPurgeThreshold", SeparationPercPurgeThreshold),
                    new XElement("MinRecirculationAmountMl", MinRecirculationAmountMl),
                    new XElement("AfterEveryValveMovementWaitingTimeMSec", AfterEveryValveMovementWaitingTimeMSec),
                    new XElement("AfterRecirculationWaitingTimeDSec", AfterRecirculationWaitingTimeDSec),
                    new XElement("AllowRecirculationIfNotInFormula", AllowRecirculationIfNotInFormula),
                    new XElement("EnableLowSpeedCycleTime", EnableLowSpeedCycleTime),
                    new XElement("LowSpeedCycleAmountMl", LowSpeedCycleAmountMl),
                    new XElement("LowSpeedCycleRpm", LowSpeedCycleRpm),
                    new XElement("RecirculationPercSecurityAddition", RecirculationPercSecurityAddition),
                    new XElement("AlwaysComeBackToValveDefaultPosition", AlwaysComeBackToValveDefaultPosition)
                    );

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Serialization errors are logged and reported as a null result instead of an
                // exception.
                t = null;
            }

            return t;
        }

        /// <summary>
        /// Returns true for a null argument and for XML without this element, loading nothing in
        /// either case. It returns false when a required element is missing or unparsable, because
        /// the explicit XElement conversions throw on a null element.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool t = false;
            try
            {
                if (pArgs != null)
                {
                    XElement serializedItem = pArgs;
                    // Accepts either this class's element itself or a parent element that holds it
                    // as a direct child.
                    if (!pArgs.Name.LocalName.Equals(ClassName))
                    {
                        serializedItem = pArgs.Element(ClassName);
                    }

                    // When the element is absent, no settings change, and the base Status is set
                    // to OnlyLocalHasTheItem.
                    if (serializedItem != null)
                    {
                        // Values are assigned through the property setters, so each one raises
                        // notifications, and the rpm values are validated. A failure part-way
                        // leaves the values read so far in place.
                        IsEnable = (bool)serializedItem.Element("IsEnable");
                        FullSeparationTime = (TimeSpan)serializedItem.Element("FullSeparationTime");
                        PipeCapacityMl = (double)serializedItem.Element("PipeCapacityMl");
                        try
                        {
                            // An empty or missing element sets no command, which matches what
                            // ToXElement writes for null. Any other text must be an enum member
                            // name or numeric value.
                            if (!String.IsNullOrEmpty(serializedItem.Element("RecirculationValveCommand")?.Value))
                                RecirculationValveCommand = (E_TELREVEXAgitationFlags?)Enum.Parse(typeof(E_TELREVEXAgitationFlags), serializedItem.Element("RecirculationValveCommand").Value);
                            else
                                RecirculationValveCommand = null;
                        }
                        catch
                        {
                            // An unknown command name is only logged. The previous command is kept
                            // and loading continues.
                            _Log.WarnFormat("RecirculationValveCommand not recognized: {0}", serializedItem.Element("RecirculationValveCommand").Value);
                        }
                        RecirculationValveClosedStatus = (bool)serializedItem.Element("RecirculationValveClosedStatus");
                        // Goes through the validating rpm setter, so the loaded value can differ
                        // from the text in the XML.
                        BindedSpeedRpm = (int)serializedItem.Element("RecirculationSpeedRpm");
                        SeparationPercDispenseThreshold = (double)serializedItem.Element("SeparationPercDispenseThreshold");
                        SeparationPercPurgeThreshold = (double)serializedItem.Element("SeparationPercPurgeThreshold");
                        MinRecirculationAmountMl = (double)serializedItem.Element("MinRecirculationAmountMl");
                        AfterEveryValveMovementWaitingTimeMSec = (int)serializedItem.Element("AfterEveryValveMovementWaitingTimeMSec");
                        AfterRecirculationWaitingTimeDSec = (int)serializedItem.Element("AfterRecirculationWaitingTimeDSec");
                        AllowRecirculationIfNotInFormula = (bool)serializedItem.Element("AllowRecirculationIfNotInFormula");
                        EnableLowSpeedCycleTime = (TimeSpan)serializedItem.Element("EnableLowSpeedCycleTime");
                        LowSpeedCycleAmountMl = (int)serializedItem.Element("LowSpeedCycleAmountMl");
                        LowSpeedCycleRpm = (int)serializedItem.Element("LowSpeedCycleRpm");
                        RecirculationPercSecurityAddition = (double)serializedItem.Element("RecirculationPercSecurityAddition");
                        // Only this element is optional. Reading it as bool? gives null when it is
                        // absent, which leads to the default of true.
                        bool? tmp = (bool?)serializedItem.Element("AlwaysComeBackToValveDefaultPosition");
                        if (tmp.HasValue)
                            AlwaysComeBackToValveDefaultPosition = tmp.Value;
                        else
                            AlwaysComeBackToValveDefaultPosition = true;
                    }
                    else
                        Status = E_SynchronizableItemStatus.OnlyLocalHasTheItem;

                }
                // Reached for a null argument and for a missing element as well as after a full
                // load.
                t = true;

            }
            catch (Exception ex)
            {
                t = false;
                _Log.Error("Runtime error", ex);
            }
            return t;
        }

        #endregion
    }
}
