/*
 * Holds the settings of one dispenser controller board: scalar motion, timing and agitation
 * values; one IO item per E_SAETIOFlags value; three agitation groups; and analog and ethernet
 * child settings. The constructor must run Initialize first, which builds the IO table, registers
 * every child and subscribes to each IO item's changes. Changes to IO items, HasOptionalPumpsBoard
 * and BoardIndex feed into one another. An OOptAgitation IO change or a HasOptionalPumpsBoard
 * change re-evaluates whether the last agitation group is available, and BoardIndex renumbers the
 * groups. The same IO table is packed into bitmask byte arrays for board write commands,
 * serialized to and from XElement by position, and turned into the analysis log flag lists after
 * every Load and Save.
 */
using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Protocol;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Logging, Status, SaveNeeded, OnPropertyChanged and AddChild come from the hStorableBaseItem
    /// base. IDisposable is used only to detach the handler that Initialize attaches to each IO
    /// item.
    /// </summary>
    public class TELREVEXBoardSettings : hStorableBaseItem, IXElementSerializableItem, IDisposable
    {
        /// <summary>
        /// Set once by the constructor. Its own Parent is the route to dispenser local data and
        /// canisters, and its LoadingOrSavingData flag gates the IO change handler.
        /// </summary>
        private TELREVEXDispenserFeatures _Parent;
        /// <summary>
        /// Zero-based board position. It sets the circuit index ranges, the local-data child looked
        /// up, the agitation group numbering and IsPrimaryBoard.
        /// </summary>
        private int _BoardIndex;
        private bool _HasOptionalPumpsBoard;
        private short _AccelerationToStartSpeed = 20000;
        private byte _PumpManualMovementTimeoutSec = 30;
        /// <summary>
        /// The field default bypasses the MaxSimultaneous setter; every later assignment through
        /// the property is kept within 1..24.
        /// </summary>
        private int _MaxSimultaneous = 4;
        private short _LevelSensorsMinTimeFilterCSec = 50;
        /// <summary>
        /// One item per E_SAETIOFlags value, in the order Enum.GetValues returns them. FromXElement
        /// matches stored items to this array by position, so the order must not change between
        /// save and load.
        /// </summary>
        private TELREVEXInputOutputConfiguration[] _IOConfiguration;
        private TELREVEXAnalogicInputSettings _AnalogicInputSettings;
        private bool _IsAutomaticAgitationEnabled = true;
        private bool _StopAgitationDuringDispensing;
        /// <summary>
        /// Exactly three groups. RefreshAgitationOptAvailable only acts when the count is three,
        /// and both it and CheckOptionalBoardEnable treat the last group as the one driven by the
        /// OOptAgitation output.
        /// </summary>
        private TELREVEXAgitationItemConfiguration[] _AgitationGroups = new TELREVEXAgitationItemConfiguration[] {
            new TELREVEXAgitationItemConfiguration() { Index = 0 },
            new TELREVEXAgitationItemConfiguration() { Index = 1 },
            new TELREVEXAgitationItemConfiguration() { Index = 2 }
        };
        /// <summary>
        /// Stored in milliseconds; the matching ...Sec property converts on every read and write.
        /// </summary>
        private int _AgitationCustomWaitingTimeBeforeTimeOnMSec;
        private int _AgitationWaitingTimeBetweenGroupsMSec = 500;
        private TELREVEXEthernetConnectionSettings _EthernetSettings = new TELREVEXEthernetConnectionSettings();
        /// <summary>
        /// Both lists are cleared and refilled in place by RefreshAnalysisLogManagement, so callers
        /// holding the list references see the new contents.
        /// </summary>
        private List<E_TELREVEXPhysicalInputStatusFlags> _AnalysisLogRequiredInputFlags = new List<E_TELREVEXPhysicalInputStatusFlags>();
        private List<E_TELREVEXPhysicalOutputFlags> _AnalysisLogRequiredOutputFlags = new List<E_TELREVEXPhysicalOutputFlags>();

        #region Properties

        public TELREVEXDispenserFeatures Parent
        {
            get { return _Parent; }
        }

        /// <summary>
        /// Picks this board's entry from the dispenser local data children by BoardIndex. It
        /// returns null when the features object has no parent, there is no local data, there are
        /// no children, or the index is past the end. Any exception, such as one from a null
        /// Parent, is logged and also yields null.
        /// </summary>
        public TELREVEXBoardLocalData BoardLocalData
        {
            get
            {
                TELREVEXBoardLocalData myLocalData = null;
                try
                {
                    // The Count bound check keeps the indexer from throwing when fewer boards have
                    // local data than BoardIndex implies; for example, BoardIndex 2 with two
                    // children returns null.
                    if (Parent.Parent?.DispenserLocalData != null && Parent.Parent.DispenserLocalData.HasChilds && BoardIndex < Parent.Parent.DispenserLocalData.Childs.Count)
                    {
                        myLocalData = Parent.Parent.DispenserLocalData.Childs[BoardIndex];
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return myLocalData;
            }
        }

        /// <summary>
        /// True only when the board check result reports a simultaneous board type. The current
        /// board version is preferred and the previous one is used only when the current one is
        /// missing; with neither, or with no local data, the result is false.
        /// </summary>
        public bool IsSimultaneous
        {
            get
            {
                bool myRet = false;
                try
                {
                    TELREVEXBoardLocalData myLocalData = BoardLocalData;
                    if (myLocalData?.CheckResult != null)
                    {
                        if (myLocalData.CheckResult.CurrentBoardVersion != null)
                        {
                            myRet = (myLocalData.CheckResult.CurrentBoardVersion.BoardType == E_BoardType.TELREVEX_Board_Simultaneous);
                        }
                        else if (myLocalData.CheckResult.PreviousBoardVersion != null)
                        {
                            myRet = (myLocalData.CheckResult.PreviousBoardVersion.BoardType == E_BoardType.TELREVEX_Board_Simultaneous);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    myRet = false;
                }
                return myRet;
            }
        }

        public List<E_TELREVEXPhysicalInputStatusFlags> AnalysisLogRequiredInputFlags
        {
            get { return _AnalysisLogRequiredInputFlags; }
        }

        public List<E_TELREVEXPhysicalOutputFlags> AnalysisLogRequiredOutputFlags
        {
            get { return _AnalysisLogRequiredOutputFlags; }
        }

        /// <summary>
        /// Circuits are numbered in consecutive blocks of PumpsPerBoard per board, so board 2
        /// starts at 2 × PumpsPerBoard and board 0 at 0.
        /// </summary>
        public int FirstCircuitIndexOnThisBoard
        {
            get { return BoardIndex * TELREVEXBoardIndexCircuits.PumpsPerBoard; }
        }

        /// <summary>
        /// The expansion range starts 16 past this board's first circuit and spans 8 indexes
        /// through LastCircuitIndexOnThisBoardExpansion, so board 0 covers 16..23.
        /// CheckOptionalBoardEnable tests canister circuits against this range.
        /// </summary>
        public int FirstCircuitIndexOnThisBoardExpansion
        {
            get { return FirstCircuitIndexOnThisBoard + 16; }
        }

        /// <summary>
        /// Inclusive upper bound: first + PumpsPerBoard − 1.
        /// </summary>
        public int LastCircuitIndexOnThisBoard
        {
            get { return (FirstCircuitIndexOnThisBoard + TELREVEXBoardIndexCircuits.PumpsPerBoard) - 1; }
        }

        public int LastCircuitIndexOnThisBoardExpansion
        {
            get { return (FirstCircuitIndexOnThisBoardExpansion + 8) - 1; }
        }

        public int BoardIndex
        {
            get { return _BoardIndex; }
            // Only a real change renumbers the agitation groups: group position i gets Index
            // BoardIndex × 3 + i, so board 1 gets 3, 4, 5. BoardLocalData and IsSimultaneous are
            // also notified because both are computed from the index.
            set
            {
                if (_BoardIndex != value)
                {
                    _BoardIndex = value;
                    for (int myI = 0; myI < _AgitationGroups.Count(); myI++)
                    {
                        _AgitationGroups[myI].BoardIndex = _BoardIndex;
                        _AgitationGroups[myI].Index = (_BoardIndex * 3) + myI;
                    }
                    OnPropertyChanged("BoardIndex");
                    OnPropertyChanged("BoardLocalData");
                    OnPropertyChanged("IsSimultaneous");
                }
            }
        }

        public short AccelerationToStartSpeed
        {
            get { return _AccelerationToStartSpeed; }
            set
            {
                if (_AccelerationToStartSpeed != value)
                {
                    _AccelerationToStartSpeed = value;
                    OnPropertyChanged("AccelerationToStartSpeed");
                }
            }
        }

        /// <summary>
        /// The driver completes, after a dispense, a suck-back the board left undone.
        /// </summary>
        public bool HasSuckback { get; set; } = true;

        public bool HasOptionalPumpsBoard
        {
            get { return _HasOptionalPumpsBoard; }
            // A change re-runs RefreshAgitationOptAvailable, because the last agitation group is
            // only available while this flag and the OOptAgitation IO item are both on.
            set
            {
                if (_HasOptionalPumpsBoard != value)
                {
                    _HasOptionalPumpsBoard = value;
                    OnPropertyChanged("HasOptionalPumpsBoard");
                    RefreshAgitationOptAvailable();
                }
            }
        }

        public byte PumpManualMovementTimeoutSec
        {
            get { return _PumpManualMovementTimeoutSec; }
            set
            {
                if (_PumpManualMovementTimeoutSec != value)
                {
                    _PumpManualMovementTimeoutSec = value;
                    OnPropertyChanged("PumpManualMovementTimeoutSec");
                }
            }
        }

        public int MaxSimultaneous
        {
            get { return _MaxSimultaneous; }
            // The equality test runs before clamping. A value of 0 is stored as 1 and 30 as 24.
            set
            {
                if (_MaxSimultaneous != value)
                {
                    if (value < 1)
                    {
                        value = 1;
                    }
                    else if (value > 24)
                    {
                        value = 24;
                    }
                    _MaxSimultaneous = value;
                    OnPropertyChanged("MaxSimultaneous");
                    // ActualMaxSimultaneous is derived from this value, so its bindings are
                    // notified too.
                    OnPropertyChanged("ActualMaxSimultaneous");
                }
            }
        }

        /// <summary>
        /// Reports 1 unless the board identifies as simultaneous, whatever MaxSimultaneous holds.
        /// The setter compares against this effective value: on a non-simultaneous board, writing 1
        /// stores nothing, while writing 6 stores 6 in MaxSimultaneous even though the getter keeps
        /// returning 1.
        /// </summary>
        public int ActualMaxSimultaneous
        {
            get
            {
                int myRet = _MaxSimultaneous;
                if (!IsSimultaneous)
                {
                    myRet = 1;
                }
                return myRet;
            }
            set
            {
                if (ActualMaxSimultaneous != value)
                {
                    MaxSimultaneous = value;
                }
            }
        }

        public short LevelSensorsMinTimeFilterCSec
        {
            get { return _LevelSensorsMinTimeFilterCSec; }
            set
            {
                if (_LevelSensorsMinTimeFilterCSec != value)
                {
                    _LevelSensorsMinTimeFilterCSec = value;
                    OnPropertyChanged("LevelSensorsMinTimeFilterCSec");
                }
            }
        }

        public TELREVEXInputOutputConfiguration[] IOConfiguration
        {
            get { return _IOConfiguration; }
            // Only the array reference is compared, so edits to items inside the array raise
            // nothing here. SortedIOConfiguration is notified because it is computed from this
            // array.
            set
            {
                if (_IOConfiguration != value)
                {
                    _IOConfiguration = value;
                    OnPropertyChanged("IOConfiguration");
                    OnPropertyChanged("SortedIOConfiguration");
                }
            }
        }

        /// <summary>
        /// Orders the IO items for display by group rank: cap inputs first, then the cap output,
        /// can sensor, elevator inputs, elevator output, puncher inputs, optional agitation output,
        /// analog input and level sensors, with every other flag last. OrderBy is a stable sort, so
        /// items of the same rank keep their IOConfiguration order. If sorting throws, the error is
        /// logged and the unsorted array, possibly null, is returned.
        /// </summary>
        public TELREVEXInputOutputConfiguration[] SortedIOConfiguration
        {
            get
            {
                TELREVEXInputOutputConfiguration[] myRet = IOConfiguration;
                try
                {
                    myRet = myRet.OrderBy(
                        (pItem) =>
                        {
                            int myGroup = 0;
                            switch (pItem.DefaultMeaning)
                            {
                                case E_SAETIOFlags.ICapOpened:
                                case E_SAETIOFlags.ICapClosed:
                                    myGroup = 0;
                                    break;
                                case E_SAETIOFlags.OCap:
                                    myGroup = 15;
                                    break;
                                case E_SAETIOFlags.ICanSensor:
                                    myGroup = 30;
                                    break;
                                case E_SAETIOFlags.IElevatorDownSensor:
                                case E_SAETIOFlags.IElevatorUpSensor:
                                case E_SAETIOFlags.IElevatorUpCmdButton:
                                case E_SAETIOFlags.IElevatorDownCmdButton:
                                case E_SAETIOFlags.IElevatorEncoderPhaseB:
                                case E_SAETIOFlags.IElevatorEncoderPhaseA:
                                    myGroup = 45;
                                    break;
                                case E_SAETIOFlags.OElevator:
                                    myGroup = 60;
                                    break;
                                case E_SAETIOFlags.IPuncherSensor:
                                case E_SAETIOFlags.IPuncherButton:
                                    myGroup = 75;
                                    break;
                                case E_SAETIOFlags.OOptAgitation:
                                    myGroup = 90;
                                    break;
                                case E_SAETIOFlags.IAnalogin:
                                    myGroup = 105;
                                    break;
                                case E_SAETIOFlags.ILevelSensor1:
                                case E_SAETIOFlags.ILevelSensor2:
                                case E_SAETIOFlags.ILevelSensor3:
                                case E_SAETIOFlags.ILevelSensor4:
                                case E_SAETIOFlags.ILevelSensor5:
                                case E_SAETIOFlags.ILevelSensor6:
                                case E_SAETIOFlags.ILevelSensor7:
                                case E_SAETIOFlags.ILevelSensor8:
                                case E_SAETIOFlags.ILevelSensor9:
                                case E_SAETIOFlags.ILevelSensor10:
                                case E_SAETIOFlags.ILevelSensor11:
                                case E_SAETIOFlags.ILevelSensor12:
                                case E_SAETIOFlags.ILevelSensor13:
                                case E_SAETIOFlags.ILevelSensor14:
                                case E_SAETIOFlags.ILevelSensor15:
                                case E_SAETIOFlags.ILevelSensor16:
                                case E_SAETIOFlags.ILevelSensor17:
                                case E_SAETIOFlags.ILevelSensor18:
                                case E_SAETIOFlags.ILevelSensor19:
                                case E_SAETIOFlags.ILevelSensor20:
                                case E_SAETIOFlags.ILevelSensor21:
                                case E_SAETIOFlags.ILevelSensor22:
                                case E_SAETIOFlags.ILevelSensor23:
                                case E_SAETIOFlags.ILevelSensor24:
                                    myGroup = 120;
                                    break;
                                // IAvailable1 and any flag not named above fall here, ranking
                                // after the level sensors.
                                default:
                                    myGroup = 135;
                                    break;
                            }
                            return myGroup;
                        }).ToArray();
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return myRet;
            }
        }

        public TELREVEXAnalogicInputSettings AnalogicInputSettings
        {
            get { return _AnalogicInputSettings; }
            set
            {
                if (_AnalogicInputSettings != value)
                {
                    _AnalogicInputSettings = value;
                    OnPropertyChanged("AnalogicInputSettings");
                }
            }
        }

        public bool IsAutomaticAgitationEnabled
        {
            get { return _IsAutomaticAgitationEnabled; }
            // Turning automatic agitation off also forces StopAgitationDuringDispensing off.
            // Turning it back on leaves that flag false until it is set again.
            set
            {
                if (_IsAutomaticAgitationEnabled != value)
                {
                    _IsAutomaticAgitationEnabled = value;
                    OnPropertyChanged("IsAutomaticAgitationEnabled");
                    // This reads the property after the field is written, so it tests the new
                    // value.
                    if (!IsAutomaticAgitationEnabled)
                    {
                        StopAgitationDuringDispensing = false;
                    }
                }
            }
        }

        public bool StopAgitationDuringDispensing
        {
            get { return _StopAgitationDuringDispensing; }
            set
            {
                if (_StopAgitationDuringDispensing != value)
                {
                    _StopAgitationDuringDispensing = value;
                    OnPropertyChanged("StopAgitationDuringDispensing");
                }
            }
        }

        public TELREVEXAgitationItemConfiguration[] AgitationGroups
        {
            get { return _AgitationGroups; }
            set
            {
                if (_AgitationGroups != value)
                {
                    _AgitationGroups = value;
                    OnPropertyChanged("AgitationGroups");
                }
            }
        }

        /// <summary>
        /// Filtered lazily, so each enumeration re-reads every group's IsAvailable as
        /// RefreshAgitationOptAvailable last set it.
        /// </summary>
        public IEnumerable<TELREVEXAgitationItemConfiguration> AvailableAgitationGroups
        {
            get { return AgitationGroups.Where((item) => item.IsAvailable); }
        }

        public int AgitationCustomWaitingTimeBeforeTimeOnMSec
        {
            get { return _AgitationCustomWaitingTimeBeforeTimeOnMSec; }
            set
            {
                if (_AgitationCustomWaitingTimeBeforeTimeOnMSec != value)
                {
                    _AgitationCustomWaitingTimeBeforeTimeOnMSec = value;
                    OnPropertyChanged("AgitationCustomWaitingTimeBeforeTimeOnMSec");
                    OnPropertyChanged("AgitationCustomWaitingTimeBeforeTimeOnSec");
                }
            }
        }

        public double AgitationCustomWaitingTimeBeforeTimeOnSec
        {
            get { return _AgitationCustomWaitingTimeBeforeTimeOnMSec / (double)1000; }
            // Seconds are multiplied by 1000 and truncated toward zero. For example, 1.5 gives
            // 1500 ms and 0.0019 gives 1 ms.
            set { AgitationCustomWaitingTimeBeforeTimeOnMSec = (int)(value * (double)1000); }
        }

        public int AgitationWaitingTimeBetweenGroupsMSec
        {
            get { return _AgitationWaitingTimeBetweenGroupsMSec; }
            set
            {
                if (_AgitationWaitingTimeBetweenGroupsMSec != value)
                {
                    _AgitationWaitingTimeBetweenGroupsMSec = value;
                    OnPropertyChanged("AgitationWaitingTimeBetweenGroupsMSec");
                    OnPropertyChanged("AgitationWaitingTimeBetweenGroupsSec");
                }
            }
        }

        public double AgitationWaitingTimeBetweenGroupsSec
        {
            get { return _AgitationWaitingTimeBetweenGroupsMSec / (double)1000; }
            set { AgitationWaitingTimeBetweenGroupsMSec = (int)(value * (double)1000); }
        }

        public TELREVEXEthernetConnectionSettings EthernetSettings
        {
            get { return _EthernetSettings; }
            set
            {
                if (_EthernetSettings != value)
                {
                    _EthernetSettings = value;
                    OnPropertyChanged("EthernetSettings");
                }
            }
        }

        /// <summary>
        /// Board 0 is the primary board; every other index is not.
        /// </summary>
        public bool IsPrimaryBoard
        {
            get { return BoardIndex.Equals(0); }
        }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initialize runs before the caller can set BoardIndex. The agitation groups therefore
        /// start with Index 0, 1, 2, which already matches board 0, since assigning 0 later is not
        /// a change.
        /// </summary>
        public TELREVEXBoardSettings(TELREVEXDispenserFeatures pParent)
        {
            _Parent = pParent;
            Initialize();
        }

        /// <summary>
        /// Builds the IO table, registers every child and links the agitation groups to the
        /// features object, then re-evaluates optional agitation availability. Errors are logged
        /// and rethrown, so a failure aborts construction.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // The cast relies on E_SAETIOFlags having int as its underlying type; the runtime
                // lets an enum array be read as an array of its underlying integer type.
                int[] myValues = (int[])Enum.GetValues(typeof(E_SAETIOFlags));
                _IOConfiguration = new TELREVEXInputOutputConfiguration[myValues.Count()];
                for (int myI = 0; myI < _IOConfiguration.Count(); myI++)
                {
                    // Every item starts with ActiveLevel24V true. The switch then overrides the
                    // listed flags, and any flag it doesn't list keeps true and the item's own
                    // IsEnabled default.
                    _IOConfiguration[myI] = new TELREVEXInputOutputConfiguration() { DefaultMeaning = (E_SAETIOFlags)myValues[myI], ActiveLevel24V = true };
                    switch (_IOConfiguration[myI].DefaultMeaning)
                    {
                        case E_SAETIOFlags.ILevelSensor1:
                        case E_SAETIOFlags.ILevelSensor2:
                        case E_SAETIOFlags.ILevelSensor3:
                        case E_SAETIOFlags.ILevelSensor4:
                        case E_SAETIOFlags.ILevelSensor5:
                        case E_SAETIOFlags.ILevelSensor6:
                        case E_SAETIOFlags.ILevelSensor7:
                        case E_SAETIOFlags.ILevelSensor8:
                        case E_SAETIOFlags.ILevelSensor9:
                        case E_SAETIOFlags.ILevelSensor10:
                        case E_SAETIOFlags.ILevelSensor11:
                        case E_SAETIOFlags.ILevelSensor12:
                        case E_SAETIOFlags.ILevelSensor13:
                        case E_SAETIOFlags.ILevelSensor14:
                        case E_SAETIOFlags.ILevelSensor15:
                        case E_SAETIOFlags.ILevelSensor16:
                        case E_SAETIOFlags.ILevelSensor17:
                        case E_SAETIOFlags.ILevelSensor18:
                        case E_SAETIOFlags.ILevelSensor19:
                        case E_SAETIOFlags.ILevelSensor20:
                        case E_SAETIOFlags.ILevelSensor21:
                        case E_SAETIOFlags.ILevelSensor22:
                        case E_SAETIOFlags.ILevelSensor23:
                        case E_SAETIOFlags.ILevelSensor24:
                            //Deseleccionado por defecto y no se puede configurar cerrado cuando activo
                            _IOConfiguration[myI].IsEnabled = false;
                            _IOConfiguration[myI].ActiveLevel24V = false;
                            break;
                        case E_SAETIOFlags.ICapOpened:
                        case E_SAETIOFlags.ICapClosed:
                        case E_SAETIOFlags.ICanSensor:
                        case E_SAETIOFlags.IElevatorDownSensor:
                        case E_SAETIOFlags.IElevatorUpSensor:
                        case E_SAETIOFlags.IElevatorUpCmdButton:
                        case E_SAETIOFlags.IElevatorDownCmdButton:
                        case E_SAETIOFlags.IElevatorEncoderPhaseB:
                        case E_SAETIOFlags.IPuncherSensor:
                        case E_SAETIOFlags.IPuncherButton:
                        case E_SAETIOFlags.IAvailable1:
                        case E_SAETIOFlags.IElevatorEncoderPhaseA:
                        case E_SAETIOFlags.IAnalogin:
                        case E_SAETIOFlags.OCap:
                        case E_SAETIOFlags.OElevator:
                        case E_SAETIOFlags.OOptAgitation:
                            //Deseleccionado por defecto pero se permite configurar cerrado cuando activo
                            _IOConfiguration[myI].IsEnabled = false;
                            _IOConfiguration[myI].ActiveLevel24V = true;
                            break;
                    }
                    // Subscribing here makes IsEnabled changes on any item reach
                    // IOConfigurationItem_PropertyChanged; Dispose removes these subscriptions.
                    _IOConfiguration[myI].PropertyChanged += IOConfigurationItem_PropertyChanged;
                    AddChild(_IOConfiguration[myI]);
                }

                // Created with this board as its owner and assigned through the property, so a
                // change notification is raised before it is registered as a child.
                AnalogicInputSettings = new TELREVEXAnalogicInputSettings(this);
                AddChild(AnalogicInputSettings);
                AddChild(EthernetSettings);
                for (int myI = 0; myI < _AgitationGroups.Count(); myI++)
                {
                    // Each group gets the features object as its Parent, not this board.
                    // Board-specific numbering is applied separately by the BoardIndex setter.
                    _AgitationGroups[myI].Parent = _Parent;
                    AddChild(_AgitationGroups[myI]);
                }
                // This runs while HasOptionalPumpsBoard is still false. Unless Status is Loading,
                // it disables the OOptAgitation IO item and zeroes the last group's on and off
                // times.
                RefreshAgitationOptAvailable();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Sums, over all three groups, each group's on time plus the wait between groups; a group
        /// with an on time of zero or less adds nothing, wait included. With on times 2000, 0 and
        /// 3000 and a 500 ms wait: 2500 + 0 + 3500 = 6000. Groups are counted whether or not they
        /// are available. Enumerable.Sum over int is checked, so an overflow throws, is logged and
        /// is rethrown.
        /// </summary>
        public int GetAgitationTotalTimeOnMSec()
        {
            try
            {
                int myRet = 0;
                if (_AgitationGroups != null)
                {
                    myRet = _AgitationGroups.Sum(
                        (myItem) =>
                        {
                            return myItem.TimeOnMsec <= 0 ? 0 : myItem.TimeOnMsec + AgitationWaitingTimeBetweenGroupsMSec;
                        });
                }
                return myRet;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Packs the IO table into the IO control word: each disabled item sets its bit, and
        /// enabled items leave theirs at 0. The byte and bit for each item come from
        /// ByteBitFlagConversion applied to the item's E_SAETIOFlags value. An index beyond
        /// NOfBytes throws, which is logged and rethrown.
        /// </summary>
        public byte[] GetIOConfigurationByteArray()
        {
            try
            {
                byte[] myRet = new byte[TELREVEXWriteIOControlWordArgs.NOfBytes];
                for (int myI = 0; myI < myRet.Count(); myI++)
                {
                    myRet[myI] = 0;
                }
                // The query is deferred, so Count() and the foreach each re-evaluate it against
                // the current IsEnabled values.
                IEnumerable<TELREVEXInputOutputConfiguration> myNotEnabledFlags = IOConfiguration.Where((mySelected) => !mySelected.IsEnabled);
                if (myNotEnabledFlags != null && myNotEnabledFlags.Count() > 0)
                {
                    foreach (TELREVEXInputOutputConfiguration myF in myNotEnabledFlags)
                    {
                        ByteBitFlagConversion myFlag = ByteBitFlagConversion.FromFlag((int)myF.DefaultMeaning);
                        int myBitPowIndex = myFlag.GetBitIndexPow();
                        myRet[myFlag.ByteIndex] = (byte)(myRet[myFlag.ByteIndex] | myBitPowIndex);
                    }
                }
                return myRet;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Packs active levels into a bitmask: a bit is set for each input whose ActiveLevel24V is
        /// true, and outputs never contribute. Level sensors start with ActiveLevel24V false, so
        /// after Initialize their bits are clear.
        /// </summary>
        public byte[] GetInputActiveLevelsByteArray()
        {
            try
            {
                byte[] myRet = new byte[TELREVEXWriteIOActiveLevelConfigurationArgs.NOfBytes];
                for (int myI = 0; myI < myRet.Count(); myI++)
                {
                    myRet[myI] = 0;
                }
                IEnumerable<TELREVEXInputOutputConfiguration> myClosedInputs = IOConfiguration.Where((mySelected) => mySelected.IsInput && mySelected.ActiveLevel24V);
                if (myClosedInputs != null && myClosedInputs.Count() > 0)
                {
                    foreach (TELREVEXInputOutputConfiguration myI in myClosedInputs)
                    {
                        ByteBitFlagConversion myFlag = ByteBitFlagConversion.FromFlag((int)myI.DefaultMeaning);
                        int myBitPowIndex = myFlag.GetBitIndexPow();
                        myRet[myFlag.ByteIndex] = (byte)(myRet[myFlag.ByteIndex] | myBitPowIndex);
                    }
                }
                return myRet;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// On a non-simultaneous board without the optional pumps board, any canister circuit whose
        /// index falls in this board's expansion range switches the optional board on. If the
        /// OOptAgitation output is still off, it is also enabled and the last group gets default on
        /// and off times. For example, board 0 with a circuit at index 18 (range 16..23) triggers
        /// this. Afterwards, a simultaneous board always has the flag cleared. Errors are logged
        /// and not rethrown.
        /// </summary>
        public void CheckOptionalBoardEnable()
        {
            try
            {
                if (!HasOptionalPumpsBoard && !IsSimultaneous)
                {
                    // The result is null, and nothing changes, when the features object, its
                    // parent or the canister collection is null. Circuits or settings that are
                    // null are skipped.
                    bool? myOptEnableRequired = Parent?.Parent?.Canisters?.Any(
                        (item) =>
                            item.Settings?.Circuits != null &&
                                item.Settings.Circuits.Any(
                                    (circ) =>
                                        circ.Settings != null && circ.Settings.Index >= FirstCircuitIndexOnThisBoardExpansion && circ.Settings.Index <= LastCircuitIndexOnThisBoardExpansion));
                    if (myOptEnableRequired != null && myOptEnableRequired.Value)
                    {
                        // This setter runs RefreshAgitationOptAvailable while the OOptAgitation
                        // item may still be disabled. In that case the last group is marked
                        // unavailable and, outside Loading, its times are zeroed.
                        HasOptionalPumpsBoard = true;
                        TELREVEXInputOutputConfiguration myTELREVEXInputOutputConfiguration1 = IOConfiguration.FirstOrDefault((item) => item.DefaultMeaning == E_SAETIOFlags.OOptAgitation);
                        if (myTELREVEXInputOutputConfiguration1 != null && !myTELREVEXInputOutputConfiguration1.IsEnabled)
                        {
                            // Enabling the output reaches the IO change handler, which refreshes
                            // availability when Parent is not loading or saving. The default times
                            // are written only after this step so that the refresh cannot zero
                            // them.
                            myTELREVEXInputOutputConfiguration1.IsEnabled = true;
                            try
                            {
                                AgitationGroups.Last().TimeOnMsec = 60000;
                                AgitationGroups.Last().TimeOffMsec = 7200000;
                            }
                            catch
                            {
                                //InvalidOperation if Index out of range
                            }
                        }
                    }
                }
                // Runs whether or not the block above ran, so a board that reports simultaneous
                // never keeps the optional pumps board.
                if (HasOptionalPumpsBoard && IsSimultaneous)
                {
                    HasOptionalPumpsBoard = false;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Accepts either this class's own element or a parent that contains it. Scalars are
        /// assigned one by one through their setters, so a missing element or bad value throws
        /// partway through; the result is then false, but the values assigned before the error stay
        /// applied. Child results are combined with &amp;&amp;, so once any child returns false,
        /// the FromXElement calls of later children are skipped while scalar properties are still
        /// read.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myRet = false;
            try
            {
                XElement myE = pArgs;
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    // If the parent has no such child, myE is null and the next read throws,
                    // giving false.
                    myE = pArgs.Element(ClassName);
                }
                myRet = true;
                // The explicit XElement casts to bool and int throw when the element is missing.
                // The byte and short casts are unchecked, so 300 becomes 44 and 40000 becomes
                // −25536.
                HasOptionalPumpsBoard = (bool)myE.Element("HasOptionalPumpsBoard");
                PumpManualMovementTimeoutSec = (byte)((int)myE.Element("PumpManualMovementTimeoutSec"));
                // Goes through the setter, so a stored 0 becomes 1 and a stored 30 becomes 24.
                MaxSimultaneous = (int)myE.Element("MaxSimultaneous");
                LevelSensorsMinTimeFilterCSec = (short)((int)myE.Element("LevelSensorsMinTimeFilterCSec"));
                AccelerationToStartSpeed = (short)((int)myE.Element("AccelerationToStartSpeed"));
                myRet = (myRet && AnalogicInputSettings.FromXElement(myE.Element("AnalogicInputSettings")));
                // BoardIndex and IsPrimaryBoard, though written by ToXElement, are not read back
                // here. A missing IOConfiguration element makes Elements() throw, which is caught
                // as a failure.
                IEnumerable<XElement> myIOConfigurationBase = myE.Element("IOConfiguration").Elements();
                XElement myItemNode;
                if (myIOConfigurationBase != null)
                {
                    // Stored item i is applied to IOConfiguration[i]. Extra stored items are
                    // ignored, and items with no stored counterpart keep their current values.
                    for (int myI = 0; myI < IOConfiguration.Length; myI++)
                    {
                        if (myI < myIOConfigurationBase.Count())
                        {
                            myItemNode = myIOConfigurationBase.ElementAt(myI);
                            if (myItemNode != null)
                            {
                                myRet = (myRet && IOConfiguration[myI].FromXElement(myItemNode));
                                if (IOConfiguration[myI].DefaultMeaning == E_SAETIOFlags.IAnalogin)
                                {
                                    // Mirrors what the IsEnabled handler does, because that
                                    // handler is skipped while Parent.LoadingOrSavingData is set.
                                    AnalogicInputSettings.Enabled = IOConfiguration[myI].IsEnabled;
                                }
                                else if (IOConfiguration[myI].DefaultMeaning == E_SAETIOFlags.OOptAgitation)
                                {
                                    RefreshAgitationOptAvailable();
                                }
                            }
                        }
                    }
                }
                // Skipped once an earlier child has failed, because of the && above.
                myRet = (myRet && EthernetSettings.FromXElement(myE.Element("EthernetSettings")));
                AgitationCustomWaitingTimeBeforeTimeOnMSec = (int)myE.Element("AgitationCustomWaitingTimeBeforeTimeOnMSec");
                AgitationWaitingTimeBetweenGroupsMSec = (int)myE.Element("AgitationWaitingTimeBetweenGroupsMSec");
                IEnumerable<XElement> myAgitationGroupsBase = myE.Element("AgitationGroups").Elements();
                if (myAgitationGroupsBase != null)
                {
                    for (int myI = 0; myI < AgitationGroups.Length; myI++)
                    {
                        if (myI < myAgitationGroupsBase.Count())
                        {
                            myItemNode = myAgitationGroupsBase.ElementAt(myI);
                            if (myItemNode != null)
                            {
                                myRet = (myRet && AgitationGroups[myI].FromXElement(myItemNode));
                            }
                        }
                    }
                }
                // The element is optional: when it is missing or empty, the flag is set to false.
                if (!string.IsNullOrEmpty(myE.Element("StopAgitationDuringDispensing")?.Value))
                {
                    StopAgitationDuringDispensing = (bool)myE.Element("StopAgitationDuringDispensing");
                }
                else
                {
                    StopAgitationDuringDispensing = false;
                }
                // Read after StopAgitationDuringDispensing, so if this changes the value to false,
                // the setter also clears the Stop flag just loaded.
                IsAutomaticAgitationEnabled = (bool)myE.Element("IsAutomaticAgitationEnabled");
            }
            catch (Exception ex)
            {
                myRet = false;
                _Log.Error("Runtime error", ex);
            }
            return myRet;
        }

        /// <summary>
        /// Produces this board's element with each child nested inside a wrapper element named
        /// after the property. FromXElement later hands that wrapper to the child's own
        /// FromXElement. On any error the result is logged and null is returned.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement myRet = null;
            try
            {
                // SaveNeeded only controls the log lines below; the element is built either way.
                if (SaveNeeded)
                {
                    _Log.Info("Saving board " + BoardIndex + " settings: Status=" + Status + ",IsPrimaryBoard=" + IsPrimaryBoard + ",HasOptionalPumpsBoard=" + HasOptionalPumpsBoard + "," +
                            "PumpManualMovementTimeoutSec=" + PumpManualMovementTimeoutSec + ",MaxSimultaneous=" + MaxSimultaneous + ",LevelSensorsMinTimeFilterCSec=" + LevelSensorsMinTimeFilterCSec + "," +
                            "AccelerationToStartSpeed=" + AccelerationToStartSpeed + ",IsAutomaticAgitationEnabled=" + IsAutomaticAgitationEnabled + "," +
                            "AgitationCustomWaitingTimeBeforeTimeOnMSec=" + AgitationCustomWaitingTimeBeforeTimeOnMSec + ",AgitationWaitingTimeBetweenGroupsMSec=" + AgitationWaitingTimeBetweenGroupsMSec);
                    if (AnalogicInputSettings.SaveNeeded)
                    {
                        TELREVEXAnalogicInputSettings myAIS = AnalogicInputSettings;
                        _Log.Info(
                            "Saving analogic input settings: Status=" + myAIS.Status + ",AlarmMinDegreesTemperatureThreshold=" + myAIS.AlarmMinDegreesTemperatureThreshold + "," +
                            "AlarmMaxDegreesTemperatureThreshold=" + myAIS.AlarmMaxDegreesTemperatureThreshold + ",MinInterpolationAbsValue=" + myAIS.MinInterpolationAbsValue + "," +
                            "MaxInterpolationAbsValue=" + myAIS.MaxInterpolationAbsValue + ",MinInterpolationTemperatureValue=" + myAIS.MinInterpolationTemperatureValue + "," +
                            "MaxInterpolationTemperatureValue=" + myAIS.MaxInterpolationTemperatureValue + ",AnalogicInputValueManagementMode=" + myAIS.AnalogicInputValueManagementMode + "," +
                            "Symbol=" + myAIS.Symbol);
                    }
                    foreach (TELREVEXInputOutputConfiguration myIO in IOConfiguration)
                    {
                        if (myIO.SaveNeeded)
                        {
                            _Log.Info("Saving IO item (" + myIO.DefaultMeaningStr + ") settings: Status=" + myIO.Status + ",IsEnabled=" + myIO.IsEnabled + ",ActiveLevel24V=" + myIO.ActiveLevel24V);
                        }
                    }
                    if (EthernetSettings.SaveNeeded)
                    {
                        _Log.Info(
                            "Saving ethernet settings: Status=" + EthernetSettings.Status + ",IPAddress=" + EthernetSettings.IPAddress + ",TCPPort=" + EthernetSettings.TCPPort + "," +
                            "SubnetMask=" + EthernetSettings.SubnetMask + ",ReceiveTimeout=" + EthernetSettings.ReceiveTimeout + ",PacketReceptionTimeoutSec=" + EthernetSettings.PacketReceptionTimeoutSec);
                    }
                    foreach (TELREVEXAgitationItemConfiguration myCAI in AgitationGroups)
                    {
                        if (myCAI.SaveNeeded)
                        {
                            _Log.Info(
                                "Saving agitation group (" + myCAI.BoardOutputFlagStr + ") settings: Status=" + myCAI.Status + ",BoardIndex=" + myCAI.BoardIndex + ",Index=" + myCAI.Index + "," +
                                "TimeOffMsec=" + myCAI.TimeOffMsec + ",TimeOnMsec=" + myCAI.TimeOnMsec);
                        }
                    }
                }
                // IO items and agitation groups are written in array order, which is the order
                // FromXElement uses to match them back by position.
                myRet = new XElement(ClassName,
                    new XElement("BoardIndex", BoardIndex),
                    new XElement("IsPrimaryBoard", IsPrimaryBoard),
                    new XElement("HasOptionalPumpsBoard", HasOptionalPumpsBoard),
                    new XElement("PumpManualMovementTimeoutSec", PumpManualMovementTimeoutSec),
                    new XElement("MaxSimultaneous", MaxSimultaneous),
                    new XElement("LevelSensorsMinTimeFilterCSec", LevelSensorsMinTimeFilterCSec),
                    new XElement("AccelerationToStartSpeed", AccelerationToStartSpeed),
                    new XElement("AnalogicInputSettings", AnalogicInputSettings.ToXElement()),
                    new XElement("IOConfiguration", IOConfiguration.Select((myIO) => myIO.ToXElement())),
                    new XElement("EthernetSettings", EthernetSettings.ToXElement()),
                    new XElement("IsAutomaticAgitationEnabled", IsAutomaticAgitationEnabled),
                    new XElement("AgitationCustomWaitingTimeBeforeTimeOnMSec", AgitationCustomWaitingTimeBeforeTimeOnMSec),
                    new XElement("AgitationWaitingTimeBetweenGroupsMSec", AgitationWaitingTimeBetweenGroupsMSec),
                    new XElement("AgitationGroups", AgitationGroups.Select((myGroup) => myGroup.ToXElement())),
                    new XElement("StopAgitationDuringDispensing", StopAgitationDuringDispensing)
                );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = null;
            }
            return myRet;
        }

        /// <summary>
        /// Decides whether the last agitation group is usable: it is available only when
        /// HasOptionalPumpsBoard is true and the OOptAgitation IO item is enabled. Outside Loading,
        /// a board without the optional board also has that IO item forced off, and an unavailable
        /// group has its on and off times zeroed. During Loading, the IO item and the times are
        /// left as loaded and only IsAvailable is recomputed. Nothing happens unless there are
        /// exactly three groups and the IO item exists.
        /// </summary>
        private void RefreshAgitationOptAvailable()
        {
            try
            {
                bool mySetEnableToFalse = Status != E_SynchronizableItemStatus.Loading;
                if (AgitationGroups != null && AgitationGroups.Count() == 3)
                {
                    TELREVEXAgitationItemConfiguration myOpt = AgitationGroups.Last();
                    TELREVEXInputOutputConfiguration myOptHWInput = IOConfiguration?.FirstOrDefault((item) => item.DefaultMeaning == E_SAETIOFlags.OOptAgitation);
                    if (myOpt != null && myOptHWInput != null)
                    {
                        if (!HasOptionalPumpsBoard && mySetEnableToFalse)
                        {
                            // If the item raises PropertyChanged for this,
                            // IOConfigurationItem_PropertyChanged re-enters this method; the
                            // nested pass sees the item already disabled and reaches the same
                            // result.
                            myOptHWInput.IsEnabled = false;
                        }
                        myOpt.IsAvailable = (myOptHWInput.IsEnabled && HasOptionalPumpsBoard);
                        if (!myOpt.IsAvailable)
                        {
                            if (mySetEnableToFalse)
                            {
                                myOpt.TimeOnMsec = 0;
                                myOpt.TimeOffMsec = 0;
                            }
                        }
                        // Raised on every completed refresh so bindings re-run the
                        // AvailableAgitationGroups filter.
                        OnPropertyChanged("AvailableAgitationGroups");
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Rebuilds the flag lists from scratch, so repeated calls don't accumulate duplicates.
        /// Each enabled input adds its IOFlag. OCap and OElevator each add a command flag and a
        /// direction flag, and OOptAgitation adds the group 3 agitation output. Disabled items and
        /// any other outputs add nothing. Errors are logged and can leave the lists partly filled.
        /// </summary>
        private void RefreshAnalysisLogManagement()
        {
            try
            {
                _AnalysisLogRequiredInputFlags.Clear();
                _AnalysisLogRequiredOutputFlags.Clear();
                foreach (TELREVEXInputOutputConfiguration myCfg in _IOConfiguration)
                {
                    if (myCfg.IsEnabled)
                    {
                        if (myCfg.IsInput)
                        {
                            _AnalysisLogRequiredInputFlags.Add(myCfg.IOFlag);
                        }
                        else
                        {
                            switch (myCfg.DefaultMeaning)
                            {
                                case E_SAETIOFlags.OCap:
                                    _AnalysisLogRequiredOutputFlags.Add(E_TELREVEXPhysicalOutputFlags.OCapCmd);
                                    _AnalysisLogRequiredOutputFlags.Add(E_TELREVEXPhysicalOutputFlags.OCapDirection);
                                    break;
                                case E_SAETIOFlags.OElevator:
                                    _AnalysisLogRequiredOutputFlags.Add(E_TELREVEXPhysicalOutputFlags.OElevatorCmd);
                                    _AnalysisLogRequiredOutputFlags.Add(E_TELREVEXPhysicalOutputFlags.OElevatorDirection);
                                    break;
                                case E_SAETIOFlags.OOptAgitation:
                                    _AnalysisLogRequiredOutputFlags.Add(E_TELREVEXPhysicalOutputFlags.OAgitationGr3);
                                    break;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion Methods

        /// <summary>
        /// Reacts only to IsEnabled changes, and only while Parent exists and is not loading or
        /// saving. Level sensors deliberately do nothing. Cap items clear Parent.XmlHasCap, the
        /// analog input copies its state to AnalogicInputSettings, and the optional agitation
        /// output re-evaluates group availability. A null PropertyName throws, which is logged.
        /// </summary>
        private void IOConfigurationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (Parent != null && !Parent.LoadingOrSavingData && e.PropertyName.Equals("IsEnabled") && sender != null && sender is TELREVEXInputOutputConfiguration)
                {
                    TELREVEXInputOutputConfiguration myIO = sender as TELREVEXInputOutputConfiguration;
                    switch (myIO.DefaultMeaning)
                    {
                        case E_SAETIOFlags.ILevelSensor1:
                        case E_SAETIOFlags.ILevelSensor2:
                        case E_SAETIOFlags.ILevelSensor3:
                        case E_SAETIOFlags.ILevelSensor4:
                        case E_SAETIOFlags.ILevelSensor5:
                        case E_SAETIOFlags.ILevelSensor6:
                        case E_SAETIOFlags.ILevelSensor7:
                        case E_SAETIOFlags.ILevelSensor8:
                        case E_SAETIOFlags.ILevelSensor9:
                        case E_SAETIOFlags.ILevelSensor10:
                        case E_SAETIOFlags.ILevelSensor11:
                        case E_SAETIOFlags.ILevelSensor12:
                        case E_SAETIOFlags.ILevelSensor13:
                        case E_SAETIOFlags.ILevelSensor14:
                        case E_SAETIOFlags.ILevelSensor15:
                        case E_SAETIOFlags.ILevelSensor16:
                        case E_SAETIOFlags.ILevelSensor17:
                        case E_SAETIOFlags.ILevelSensor18:
                        case E_SAETIOFlags.ILevelSensor19:
                        case E_SAETIOFlags.ILevelSensor20:
                        case E_SAETIOFlags.ILevelSensor21:
                        case E_SAETIOFlags.ILevelSensor22:
                        case E_SAETIOFlags.ILevelSensor23:
                        case E_SAETIOFlags.ILevelSensor24:
                            break;
                        case E_SAETIOFlags.ICapOpened:
                        case E_SAETIOFlags.ICapClosed:
                        case E_SAETIOFlags.OCap:
                            Parent.XmlHasCap = null;
                            break;
                        case E_SAETIOFlags.IAnalogin:
                            AnalogicInputSettings.Enabled = myIO.IsEnabled;
                            break;
                        case E_SAETIOFlags.OOptAgitation:
                            RefreshAgitationOptAvailable();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// The analysis log lists are rebuilt after base.Load even when it returns false, so they
        /// reflect whatever IO state was loaded. If base.Load throws, the lists keep their old
        /// contents and false is returned.
        /// </summary>
        public override bool Load()
        {
            bool myRet = false;
            try
            {
                myRet = base.Load();
                RefreshAnalysisLogManagement();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }
            return myRet;
        }

        /// <summary>
        /// Same pattern as Load: after base.Save, the analysis log lists are rebuilt from the IO
        /// items as saved.
        /// </summary>
        public override bool Save()
        {
            bool myRet = false;
            try
            {
                myRet = base.Save();
                RefreshAnalysisLogManagement();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }
            return myRet;
        }

        /// <summary>
        /// Detaches the IO change handler from every item in the current IO array, so later
        /// IsEnabled changes no longer reach this board. Children registered with AddChild stay
        /// registered.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_IOConfiguration != null)
                {
                    foreach (TELREVEXInputOutputConfiguration myD in _IOConfiguration)
                    {
                        myD.PropertyChanged -= IOConfigurationItem_PropertyChanged;
                    }
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
