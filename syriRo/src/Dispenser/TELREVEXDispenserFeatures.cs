/*
 * Holds the feature set of a multi-board dispenser, keeps it on disk and turns it into the
 * parent's board configuration. The class keeps one TELREVEXBoardSettings per board, resized
 * through NOfBoards, plus child items for the elevator, cap, puncher, refresh intervals,
 * thresholds and can place/remove settings, each registered with AddChild in Initialize.
 * FromXElement reads the main XML, then loads each board file and runs ValidateData to align board
 * IO flags with the installed features; ToXElement builds the XML first and saves the board files
 * after it. UpdateDispenserConfiguration copies these values into the parent's configuration areas
 * board by board, so the parent, its circuits and its configuration must exist before it runs.
 * ManageOptionalBoards, SetDispenserMaximumSpeeds and the canister association methods change
 * circuit, calibration and canister data that the parent owns.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Storable settings item that also serves as the dispenser's IDispenserFeatures; disposing it
    /// disposes the board settings still held in its collection.
    /// </summary>
    public class TELREVEXDispenserFeatures : hStorableBaseItem, IDispenserFeatures, IDisposable
    {
        /// <summary>
        /// Owning dispenser, set once in Initialize. It supplies the configuration areas, circuits,
        /// canisters, commands, scale driver and file path that most methods below read, and
        /// several of them dereference it without a null check.
        /// </summary>
        private SAETPCPRev1Dispenser _Parent;
        /// <summary>
        /// One entry per board, kept in BoardIndex order from 0 because removal in NOfBoards takes
        /// entries off the end; NOfBoards is simply this collection's Count, and each entry is also
        /// registered as a storage child.
        /// </summary>
        private ObservableCollection<TELREVEXBoardSettings> _BoardSettings = new ObservableCollection<TELREVEXBoardSettings>();
        /// <summary>
        /// Created here and added as a child in Initialize; FromXElement reloads this same instance
        /// instead of replacing it.
        /// </summary>
        private TELREVEXAutomaticRefreshIntervals _AutomaticRefreshIntervals = new TELREVEXAutomaticRefreshIntervals();
        /// <summary>
        /// Created in Initialize and added as a child there; the UpdateDispenserConfiguration and
        /// save paths read it without a null check.
        /// </summary>
        private TELREVEXPuncherSettings _PuncherSettings;
        /// <summary>
        /// Guard so the body of Dispose(bool) runs once, however many times Dispose is called.
        /// </summary>
        private bool disposedValue;

        #region Multi boards ***********************************************************************
        /// <summary>
        /// Starts at the enum's default value until FromXElement reads it; an unreadable or missing
        /// element there falls back to DefaultFromCircuit.
        /// </summary>
        private E_CanisterAgitationGroupsAssociationMode _CanistersAgitationGroupAssociationMode;
        private bool _IsAnalogInputAlarmBlocker = false;
        private bool _IsLevelAlarmBlocker = false;
        /// <summary>
        /// Read by both the MaxSimultaneous getter and setter, which fall back to the board count
        /// when it is true and to 1 when it is false.
        /// </summary>
        private bool _AllowMultiBoardSimultaneousDispense = true;
        private TELREVEXMultiCircuitDispenseThresholds _MultiCircuitsThresholds = new TELREVEXMultiCircuitDispenseThresholds();
        /// <summary>
        /// Set from the file by FromXElement and cleared by
        /// ManageNumberOfCanistersChangedInComunicationTool once the default canister-circuit
        /// association has run.
        /// </summary>
        private bool _CanistersNumberChangedInComunicationTool;
        /// <summary>
        /// Canister count before the change; read from the file only when the flag above is true,
        /// and reset to 0 after the association runs.
        /// </summary>
        private int _PreviousNumberOfCanisters;
        #endregion

        #region Data not managed in config tool ****************************************************
        /// <summary>
        /// Default true; FromXElement also uses true when the element is missing.
        /// </summary>
        private bool _AnalysisLogEnabled = true;
        private bool _CheckGravimetricTailOrderOfMagnitudeRequired;
        private E_TelrevexCombinedOnRefillMode _CombinedOnRefillMode;
        /// <summary>
        /// Default 30, which FromXElement also uses when the element is missing.
        /// </summary>
        private int _MaxCombinedBufferSize = 30;
        /// <summary>
        /// Default 60, which FromXElement also uses when the element is missing.
        /// </summary>
        private int _MaxCombinedItemAliveMinutes = 60;
        /// <summary>
        /// Default WithRamps, the same value FromXElement falls back to for a missing or unparsable
        /// element.
        /// </summary>
        private E_TelrevexCombinedMode _CombinedMode = E_TelrevexCombinedMode.WithRamps;
        /// <summary>
        /// Default 5.3, the same value FromXElement uses when the element is missing.
        /// </summary>
        private double _AbsorptionConversionFactor = 5.3;
        /// <summary>
        /// Kept between 0 and 100 by its setter. It is logged on save but neither written to nor
        /// read from the XML in this class, and ChangeStatusToModifiedRequiredForThisProperty
        /// excludes it from marking the item modified.
        /// </summary>
        private double _MaxCalibrationSpeedPerc = 100;
        /// <summary>
        /// Same range, storage and status rules as the calibration maximum above.
        /// </summary>
        private double _MaxDefaultSpeedPerc = 100;
        #endregion

        #region Agitation **************************************************************************
        /// <summary>
        /// Picks the formula used by GetWaitingTimeBeforeTimeOnMSecForMultiBoardSynch to stagger
        /// agitation start across boards.
        /// </summary>
        private E_TELREVEXMultiBoardAgitationSynchBehaviour _AgitationMultiBoardSynchBehaviour =
            E_TELREVEXMultiBoardAgitationSynchBehaviour.AgitationAndExtOutSynch;
        /// <summary>
        /// Offset in milliseconds added once for every earlier board in the two synch modes; for
        /// example board 2 gets it twice.
        /// </summary>
        private int _AgitationMultiBoardSynchOffsetMSec = 2500;
        /// <summary>
        /// One flat list for all boards; each item carries its BoardIndex and its hardware Index. A
        /// circuit's AssociatedExtOutIndex is a position in this list, which is why
        /// UpdateDispenserConfiguration looks items up by position and then writes their Index.
        /// </summary>
        private ObservableCollection<TELREVEXExtOutItemConfiguration> _ExtOuts = new ObservableCollection<TELREVEXExtOutItemConfiguration>();
        /// <summary>
        /// Default 10 for a new object, but a file without the element loads 0.
        /// </summary>
        private int _FromCanistersPageAgitationDurationSec = 10;

        /// <summary>
        /// Computed from the association mode; the mode's setter raises a change for this property
        /// so bound views refresh.
        /// </summary>
        public bool IsCanistersAgitationGroupInCustomMode => _CanistersAgitationGroupAssociationMode
            == E_CanisterAgitationGroupsAssociationMode.Custom;
        #endregion

        #region hStorableBaseItem/SynchronizableBaseItem and INotifyPropertyChanged implementation/overrides
        /// <summary>
        /// Overridden so that the board setting files always sit in the same directory as the
        /// features file.
        /// </summary>
        public override string FilePath
        {
            get => base.FilePath;
            set
            {
                base.FilePath = value;
                // Board files follow the features file's directory.
                if (_BoardSettings != null)
                    foreach (TELREVEXBoardSettings myBoardSettings in _BoardSettings)
                        myBoardSettings.FilePath = value;
            }
        }

        /// <summary>
        /// Set to true at the start of FromXElement and ToXElement and back to false in their
        /// finally blocks, so it reads false again even after a failed load or save.
        /// </summary>
        internal bool LoadingOrSavingData { get; set; } = false;

        /// <summary>
        /// Raises a change only when a different reference is assigned; it does not re-run
        /// Initialize or move the file path.
        /// </summary>
        public SAETPCPRev1Dispenser Parent
        {
            get => _Parent;
            set
            {
                if (_Parent != value)
                {
                    _Parent = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Properties *************************************************************************
        /// <summary>
        /// Resizing works in place. Going from 1 to 3 boards adds entries 1 and 2 named Board1 and
        /// Board2 with the file extension; going from 3 to 1 removes index 2 and then index 1. A
        /// negative value removes every board, because every index is at least as large as it.
        /// </summary>
        public int NOfBoards
        {
            get => _BoardSettings.Count;
            set
            {
                //Boards count string must be changed before board settings items
                if (_BoardSettings.Count != value)
                {
                    int myTargetValue = value;
                    //New boards creation/update
                    for (int myIndex = _BoardSettings.Count; myIndex < myTargetValue; myIndex++)
                    {
                        // A new board gets this object as owner, the current FilePath and a file
                        // name built from its index, so board files are found again by index on
                        // the next load.
                        _BoardSettings.Add(new TELREVEXBoardSettings(this)
                        {
                            BoardIndex = myIndex,
                            FilePath = FilePath,
                            FileName = $"Board{myIndex}{_FileExtension}"
                        });
                        // The board just added is registered as a storage child so it takes part
                        // in this item's child handling.
                        AddChild(_BoardSettings.Last());
                    }
                    //Old boards removal
                    for (int myIndex = _BoardSettings.Count - 1; myIndex >= myTargetValue; myIndex--)
                    {
                        // Removed boards are taken out of Childs but not disposed.
                        if (Childs?.Contains(_BoardSettings[myIndex]) ?? false)
                            Childs.Remove(_BoardSettings[myIndex]);
                        // Removing from the end keeps each remaining entry's position equal to its
                        // BoardIndex, which the Childs[BoardIndex] lookups in
                        // UpdateDispenserConfiguration depend on.
                        _BoardSettings.RemoveAt(myIndex);
                    }

                    // The extra notifications are needed because HasMoreThanOneBoard,
                    // MaxSimultaneous and MaxSimultaneousDispenserCircuitsVisible are all computed
                    // from the board count.
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasMoreThanOneBoard));
                    OnPropertyChanged(nameof(NOfCircuits));
                    OnPropertyChanged(nameof(MaxSimultaneous));
                    OnPropertyChanged(nameof(MaxSimultaneousDispenserCircuitsVisible));
                }
            }
        }

        /// <summary>
        /// Only the instance made in Initialize is registered as a child; the setter just swaps the
        /// reference and raises a change.
        /// </summary>
        public TELREVEXPuncherSettings PuncherSettings
        {
            get => _PuncherSettings;
            set
            {
                if (_PuncherSettings != value)
                {
                    _PuncherSettings = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Assigning a new collection replaces the list that NOfBoards counts; its items are not
        /// added as children and do not get this item's FilePath.
        /// </summary>
        public ObservableCollection<TELREVEXBoardSettings> BoardSettings
        {
            get => _BoardSettings;
            set
            {
                if (_BoardSettings != value)
                {
                    _BoardSettings = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasMoreThanOneBoard));
                    OnPropertyChanged(nameof(MaxSimultaneousDispenserCircuitsVisible));
                }
            }
        }

        /// <summary>
        /// Same swap-only rule as PuncherSettings: a new instance is not registered as a child.
        /// </summary>
        public TELREVEXAutomaticRefreshIntervals AutomaticRefreshIntervals
        {
            get => _AutomaticRefreshIntervals;
            set
            {
                if (_AutomaticRefreshIntervals != value)
                {
                    _AutomaticRefreshIntervals = value;
                    OnPropertyChanged();
                }
            }
        }

        #region Multi boards *******************************************************************
        /// <summary>
        /// Also raises MaxSimultaneous because its getter depends on this flag; the value already
        /// stored in _MaxSimultaneous is not re-clamped.
        /// </summary>
        public bool AllowMultiBoardSimultaneousDispense
        {
            get => _AllowMultiBoardSimultaneousDispense;
            set
            {
                if (_AllowMultiBoardSimultaneousDispense != value)
                {
                    _AllowMultiBoardSimultaneousDispense = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(MaxSimultaneous));
                }
            }
        }

        /// <summary>
        /// Swap-only setter; the instance made at construction is the one added as a child in
        /// Initialize.
        /// </summary>
        public TELREVEXMultiCircuitDispenseThresholds MultiCircuitsThresholds
        {
            get => _MultiCircuitsThresholds;
            set
            {
                if (_MultiCircuitsThresholds != value)
                {
                    _MultiCircuitsThresholds = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Also raises IsCanistersAgitationGroupInCustomMode, which is derived from this mode.
        /// </summary>
        public E_CanisterAgitationGroupsAssociationMode CanistersAgitationGroupAssociationMode
        {
            get => _CanistersAgitationGroupAssociationMode;
            set
            {
                if (_CanistersAgitationGroupAssociationMode != value)
                {
                    _CanistersAgitationGroupAssociationMode = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsCanistersAgitationGroupInCustomMode));
                }
            }
        }
        #endregion

        #region Data not managed in config tool
        /// <summary>
        /// Plain flag with change notification; it is stored in the XML and defaults to true on
        /// load.
        /// </summary>
        public bool AnalysisLogEnabled
        {
            get => _AnalysisLogEnabled;
            set
            {
                if (value != _AnalysisLogEnabled)
                {
                    _AnalysisLogEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Because FromXElement assigns this through the setter, loading a file whose value differs
        /// from the current one also writes the flag to every board's control word.
        /// </summary>
        public bool IsAnalogInputAlarmBlocker
        {
            get => _IsAnalogInputAlarmBlocker;
            set
            {
                if (value != _IsAnalogInputAlarmBlocker)
                {
                    _IsAnalogInputAlarmBlocker = value;
                    OnPropertyChanged();
                    try
                    {
                        // Each new flag value is written to every board's control word right away.
                        // A null parent is logged and not rethrown, so the property stays changed
                        // even if the device write fails.
                        foreach (TELREVEXWriteCommandsControlWordArgs myControlWordArgs in _Parent.CastedDispenserCommands.CommandsCW.CastedChilds)
                        {
                            myControlWordArgs.SetFlag(E_TELREVEXCmdFlags.IsAnalogicInputAlarmBlocker, _IsAnalogInputAlarmBlocker);
                            myControlWordArgs.WriteOnDevice();
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as IsAnalogInputAlarmBlocker: the new value is set as the
        /// IsLevelAlarmBlocker flag on each board's control word and written; a failure is logged
        /// and the property keeps its new value.
        /// </summary>
        public bool IsLevelAlarmBlocker
        {
            get => _IsLevelAlarmBlocker;
            set
            {
                if (value != _IsLevelAlarmBlocker)
                {
                    _IsLevelAlarmBlocker = value;
                    OnPropertyChanged();
                    try
                    {
                        foreach (TELREVEXWriteCommandsControlWordArgs myControlWordArgs in _Parent.CastedDispenserCommands.CommandsCW.CastedChilds)
                        {
                            myControlWordArgs.SetFlag(E_TELREVEXCmdFlags.IsLevelAlarmBlocker, _IsLevelAlarmBlocker);
                            myControlWordArgs.WriteOnDevice();
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
            }
        }

        /// <summary>
        /// No range check; any double is stored and saved.
        /// </summary>
        public double AbsorptionConversionFactor
        {
            get => _AbsorptionConversionFactor;
            set
            {
                if (value != _AbsorptionConversionFactor)
                {
                    _AbsorptionConversionFactor = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Example: setting 150 stores 100; a later set of 120 is clamped to 100 again, compares
        /// equal and raises no change.
        /// </summary>
        public double MaxCalibrationSpeedPerc
        {
            get => _MaxCalibrationSpeedPerc;
            set
            {
                // Clamped to 0-100 before comparison, so out-of-range input is stored as the
                // nearest bound.
                if (value < 0)
                    value = 0;
                else if (value > 100)
                    value = 100;
                if (value != _MaxCalibrationSpeedPerc)
                {
                    _MaxCalibrationSpeedPerc = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Clamped to 0-100 in the same way as MaxCalibrationSpeedPerc; -5 is stored as 0.
        /// </summary>
        public double MaxDefaultSpeedPerc
        {
            get => _MaxDefaultSpeedPerc;
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > 100)
                    value = 100;
                if (value != _MaxDefaultSpeedPerc)
                {
                    _MaxDefaultSpeedPerc = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Persisted in the XML, so a pending association survives a restart until
        /// ManageNumberOfCanistersChangedInComunicationTool handles it.
        /// </summary>
        public bool CanistersNumberChangedInComunicationTool
        {
            get => _CanistersNumberChangedInComunicationTool;
            set
            {
                if (value != _CanistersNumberChangedInComunicationTool)
                {
                    _CanistersNumberChangedInComunicationTool = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Passed as both the canister and circuit count to
        /// CreateNewCanistersCircuitDefaultAssociation.
        /// </summary>
        public int PreviousNumberOfCanisters
        {
            get => _PreviousNumberOfCanisters;
            set
            {
                if (value != _PreviousNumberOfCanisters)
                {
                    _PreviousNumberOfCanisters = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Not written to or read from the XML, so its value comes from Initialize, true for an
        /// XFDispenser parent, or from a later assignment.
        /// </summary>
        public bool CheckGravimetricTailOrderOfMagnitudeRequired
        {
            get => _CheckGravimetricTailOrderOfMagnitudeRequired;
            set
            {
                if (value != _CheckGravimetricTailOrderOfMagnitudeRequired)
                {
                    _CheckGravimetricTailOrderOfMagnitudeRequired = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Also raises IsCustomWaitingTimeBehaviousSelected so views that show the per-board
        /// waiting time refresh.
        /// </summary>
        public E_TELREVEXMultiBoardAgitationSynchBehaviour AgitationMultiBoardSynchBehaviour
        {
            get => _AgitationMultiBoardSynchBehaviour;
            set
            {
                if (_AgitationMultiBoardSynchBehaviour != value)
                {
                    _AgitationMultiBoardSynchBehaviour = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsCustomWaitingTimeBehaviousSelected));
                }
            }
        }

        /// <summary>
        /// True only in CustomWaitingTime mode, the one mode where each board's own
        /// AgitationCustomWaitingTimeBeforeTimeOnMSec is used as its waiting time.
        /// </summary>
        public bool IsCustomWaitingTimeBehaviousSelected => _AgitationMultiBoardSynchBehaviour == E_TELREVEXMultiBoardAgitationSynchBehaviour.CustomWaitingTime;

        /// <summary>
        /// Stored without a range check; a negative offset is accepted and lowers each board's
        /// summed waiting time.
        /// </summary>
        public int AgitationMultiBoardSynchOffsetMSec
        {
            get => _AgitationMultiBoardSynchOffsetMSec;
            set
            {
                if (_AgitationMultiBoardSynchOffsetMSec != value)
                {
                    _AgitationMultiBoardSynchOffsetMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// FromXElement assigns a fresh collection through this setter before filling it.
        /// </summary>
        public ObservableCollection<TELREVEXExtOutItemConfiguration> ExtOuts
        {
            get => _ExtOuts;
            set
            {
                if (_ExtOuts != value)
                {
                    _ExtOuts = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new list each call, in board order and then each board's own group order; the
        /// list is new but the items are the boards' own objects, so editing an item changes the
        /// board.
        /// </summary>
        public IEnumerable<TELREVEXAgitationItemConfiguration> AgitationGroups
        {
            get
            {
                try
                {
                    List<TELREVEXAgitationItemConfiguration> myRecsult = new List<TELREVEXAgitationItemConfiguration>();
                    foreach (TELREVEXBoardSettings myBoardSettings in _BoardSettings)
                        myRecsult.AddRange(myBoardSettings.AgitationGroups);
                    return myRecsult;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Distinct group numbers in first-seen order. Example: board 0 has groups 1 and 2 and
        /// board 1 has groups 2 and 3, giving 1, 2, 3.
        /// </summary>
        public IEnumerable<int> AgitationGroupsToNumbers
        {
            get
            {
                List<int> myResult = new List<int>();
                foreach (TELREVEXAgitationItemConfiguration myAgitation in AgitationGroups)
                {
                    if (!myResult.Contains(myAgitation.AgitationGroupNumber))
                        myResult.Add(myAgitation.AgitationGroupNumber);
                }
                return myResult;
            }
        }

        /// <summary>
        /// No range check; files without the element load 0 instead of the field default.
        /// </summary>
        public int FromCanistersPageAgitationDurationSec
        {
            get => _FromCanistersPageAgitationDurationSec;
            set
            {
                if (value != _FromCanistersPageAgitationDurationSec)
                {
                    _FromCanistersPageAgitationDurationSec = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Combined
        /// <summary>
        /// No range check; FromXElement uses 30 when the element is missing.
        /// </summary>
        public int MaxCombinedBufferSize
        {
            get => _MaxCombinedBufferSize;
            set
            {
                if (value != _MaxCombinedBufferSize)
                {
                    _MaxCombinedBufferSize = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// No range check; FromXElement uses 60 when the element is missing.
        /// </summary>
        public int MaxCombinedItemAliveMinutes
        {
            get => _MaxCombinedItemAliveMinutes;
            set
            {
                if (value != _MaxCombinedItemAliveMinutes)
                {
                    _MaxCombinedItemAliveMinutes = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The field starts at the enum's default value; FromXElement falls back to KeepAlways when
        /// the element is missing or unparsable.
        /// </summary>
        public E_TelrevexCombinedOnRefillMode CombinedOnRefillMode
        {
            get => _CombinedOnRefillMode;
            set
            {
                if (value != _CombinedOnRefillMode)
                {
                    _CombinedOnRefillMode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// FromXElement falls back to WithRamps when the element is missing or unparsable.
        /// </summary>
        public E_TelrevexCombinedMode CombinedMode
        {
            get => _CombinedMode;
            set
            {
                if (value != _CombinedMode)
                {
                    _CombinedMode = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Funnel *****************************************************************************
        /// <summary>
        /// Default true. ValidateData enables the can sensor input on every board from this value,
        /// not just on the primary board.
        /// </summary>
        private bool _HasCanSensor = true;
        public bool HasCanSensor
        {
            get => _HasCanSensor;
            set
            {
                if (_HasCanSensor != value)
                {
                    _HasCanSensor = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A null value means the file did not say whether there is a cap; HasCap reads it as
        /// false.
        /// </summary>
        private bool? _XmlHasCap = true;
        /// <summary>
        /// Writes through the nullable field, so setting HasCap, even to false, makes XmlHasCap
        /// non-null; from then on ValidateData forces the cap IO flags instead of inferring the cap
        /// from them.
        /// </summary>
        public bool HasCap
        {
            get => _XmlHasCap ?? false;
            set
            {
                if (_XmlHasCap != value)
                {
                    _XmlHasCap = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(XmlHasCap));
                }
            }
        }

        /// <summary>
        /// Saved as it is: a null value writes an empty HasCap element, which FromXElement reads
        /// back as null, so the unknown state survives a save and load.
        /// </summary>
        public bool? XmlHasCap
        {
            get => _XmlHasCap;
            set
            {
                if (_XmlHasCap != value)
                {
                    _XmlHasCap = value;
                    OnPropertyChanged(nameof(HasCap));
                    OnPropertyChanged();
                }
            }
        }

        private ICapSettings _CapSettings;
        /// <summary>
        /// Swap-only setter; Initialize creates and registers a TELREVEXCapSettings, and
        /// UpdateDispenserConfiguration, ToXElement and FromXElement rely on the value being that
        /// type.
        /// </summary>
        public ICapSettings CapSettings
        {
            get => _CapSettings;
            set
            {
                if (_CapSettings != value)
                {
                    _CapSettings = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns null when no cap settings are set or when they are of another type; callers in
        /// this class dereference it directly.
        /// </summary>
        public TELREVEXCapSettings CastedCapSettings
        {
            get
            {
                TELREVEXCapSettings myResult = null;
                try
                {
                    if (_CapSettings != null)
                        myResult = _CapSettings as TELREVEXCapSettings;
                }
                catch
                {
                }
                return myResult;
            }
        }
        #endregion

        #region Elevator ***************************************************************************
        private bool _HasElevator;
        /// <summary>
        /// Gates the elevator inputs and outputs in ValidateData and, together with HasPuncher, the
        /// puncher inputs.
        /// </summary>
        public bool HasElevator
        {
            get => _HasElevator;
            set
            {
                if (_HasElevator != value)
                {
                    _HasElevator = value;
                    OnPropertyChanged();
                }
            }
        }

        private IElevatorFeatures _ElevatorFeatures;
        /// <summary>
        /// Swap-only setter; Initialize creates a TELREVEXElevatorFeatures, and the configuration
        /// and save code cast it back to that type.
        /// </summary>
        public IElevatorFeatures ElevatorFeatures
        {
            get => _ElevatorFeatures;
            set
            {
                if (_ElevatorFeatures != value)
                {
                    _ElevatorFeatures = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Null when ElevatorFeatures is null or of another type.
        /// </summary>
        public TELREVEXElevatorFeatures CastedElevatorFeatures
        {
            get => _ElevatorFeatures as TELREVEXElevatorFeatures;
        }

        private bool _HasPuncher;
        /// <summary>
        /// ValidateData enables the puncher inputs only when this, HasElevator and the board's
        /// IsPrimaryBoard are all true.
        /// </summary>
        public bool HasPuncher
        {
            get => _HasPuncher;
            set
            {
                if (_HasPuncher != value)
                {
                    _HasPuncher = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Dual *******************************************************************************
        private bool _IsSimultaneous;
        /// <summary>
        /// When false, the MaxSimultaneous getter ignores the stored value, which is why this
        /// setter also raises MaxSimultaneous and its visibility property.
        /// </summary>
        public bool IsSimultaneous
        {
            get => _IsSimultaneous;
            set
            {
                if (_IsSimultaneous != value)
                {
                    _IsSimultaneous = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(MaxSimultaneous));
                    OnPropertyChanged(nameof(MaxSimultaneousDispenserCircuitsVisible));
                }
            }
        }

        /// <summary>
        /// Two or more boards; an empty or null collection gives false.
        /// </summary>
        public bool HasMoreThanOneBoard => BoardSettings != null && BoardSettings.Count > 1;
        /// <summary>
        /// True only when simultaneous mode is on and there is more than one board.
        /// </summary>
        public bool MaxSimultaneousDispenserCircuitsVisible => IsSimultaneous && HasMoreThanOneBoard;

        /// <summary>
        /// Default 4; the stored value is returned only while IsSimultaneous is true.
        /// </summary>
        private int _MaxSimultaneous = 4;
        /// <summary>
        /// Getter example: IsSimultaneous false, AllowMultiBoardSimultaneousDispense true and 3
        /// boards give 3 whatever is stored. The setter clamps against the board count at the time
        /// of the call; changing NOfBoards later does not re-clamp the stored value.
        /// </summary>
        public int MaxSimultaneous
        {
            get
            {
                try
                {
                    int myResult = _MaxSimultaneous;
                    // When not simultaneous, the stored value is ignored; the getter returns the
                    // board count or 1.
                    if (!IsSimultaneous)
                    {
                        if (AllowMultiBoardSimultaneousDispense)
                            myResult = NOfBoards;
                        else
                            myResult = 1;
                    }
                    return myResult;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
            set
            {
                // The comparison uses the raw argument against the stored value, so assigning the
                // value already stored skips the clamping entirely.
                if (_MaxSimultaneous != value)
                {
                    // A value of 1 or less means no simultaneous limit. It is replaced by the
                    // board count, or by 1 if multi-board dispensing is off.
                    if (value <= 1)
                    {
                        if (AllowMultiBoardSimultaneousDispense)
                            value = NOfBoards;
                        else
                            value = 1;
                    }
                    // The limit is capped at 24 circuits per board, so two boards allow at most
                    // 48.
                    if (value > 24 * NOfBoards)
                        value = 24 * NOfBoards;
                    _MaxSimultaneous = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Scale ******************************************************************************
        private bool _HasScale;
        /// <summary>
        /// Switching the scale on changes nothing else; switching it off resets the dependent
        /// options through their setters so their own change events fire.
        /// </summary>
        public bool HasScale
        {
            get => _HasScale;
            set
            {
                if (_HasScale != value)
                {
                    _HasScale = value;
                    // Without a scale, the options that depend on it are reset to percentage
                    // dispensing, standard order and no scale for volumetric.
                    if (!_HasScale)
                    {
                        UseScaleForVolumetricDispensing = false;
                        DefaultDispensingType = E_DispensingType.Percentage;
                        DispensingOrder = E_DispensingOrder.Standard;
                    }
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ScaleDescription));
                }
            }
        }

        /// <summary>
        /// Returns the parent's scale code when a scale is present and the parent has a scale
        /// driver; in any other case, including a null parent, it returns the NotConfigured
        /// resource text.
        /// </summary>
        public string ScaleDescription
        {
            get
            {
                if (HasScale)
                {
                    if (_Parent?.DispenseScaleDrv != null)
                        return _Parent.DispenseScaleDrv.ScaleCode;
                }
                return Resources.NotConfigured;
            }
        }

        private bool _UseScaleForVolumetricDispensing;
        /// <summary>
        /// FromXElement reads this before HasScale, so a file with HasScale false ends up with this
        /// reset to false whatever it stored.
        /// </summary>
        public bool UseScaleForVolumetricDispensing
        {
            get => _UseScaleForVolumetricDispensing;
            set
            {
                if (value != _UseScaleForVolumetricDispensing)
                {
                    _UseScaleForVolumetricDispensing = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Default -1 for a new object; FromXElement stores the file value as it is, with no check
        /// against ScaleFeatures.
        /// </summary>
        private int _CurrentScale = -1;
        public int CurrentScale
        {
            get => _CurrentScale;
            set
            {
                if (_CurrentScale != value)
                {
                    _CurrentScale = value;
                    OnPropertyChanged();
                }
            }
        }

        private ObservableCollection<IScaleFeatures> _ScaleFeatures;
        /// <summary>
        /// Not created in Initialize and not saved in this class's XML, so it stays null until
        /// something assigns it.
        /// </summary>
        public ObservableCollection<IScaleFeatures> ScaleFeatures
        {
            get => _ScaleFeatures;
            set
            {
                if (_ScaleFeatures != value)
                {
                    _ScaleFeatures = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        private E_DispensingType _DefaultDispensingType = E_DispensingType.Percentage;
        /// <summary>
        /// HasDispensingType decides which of these types are offered; turning HasScale off resets
        /// this to Percentage.
        /// </summary>
        public E_DispensingType DefaultDispensingType
        {
            get => _DefaultDispensingType;
            set
            {
                if (_DefaultDispensingType != value)
                {
                    _DefaultDispensingType = value;
                    OnPropertyChanged();
                }
            }
        }

        private E_DispensingOrder _DispensingOrder;
        /// <summary>
        /// The field starts at the enum's default value; FromXElement and HasScale=false both set
        /// Standard.
        /// </summary>
        public E_DispensingOrder DispensingOrder
        {
            get => _DispensingOrder;
            set
            {
                if (value != _DispensingOrder)
                {
                    _DispensingOrder = value;
                    OnPropertyChanged();
                }
            }
        }

        private E_FormulaSortMode _FormulaSortMode = E_FormulaSortMode.None;
        /// <summary>
        /// FromXElement falls back to None for a missing or unparsable element.
        /// </summary>
        public E_FormulaSortMode FormulaSortMode
        {
            get => _FormulaSortMode;
            set
            {
                if (value != _FormulaSortMode)
                {
                    _FormulaSortMode = value;
                    OnPropertyChanged();
                }
            }
        }
        private double _MinDispensableAmountMl;
        /// <summary>
        /// No range check; stored and saved as given.
        /// </summary>
        public double MinDispensableAmountMl
        {
            get => _MinDispensableAmountMl;
            set
            {
                if (_MinDispensableAmountMl != value)
                {
                    _MinDispensableAmountMl = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _MaxFlowRateLtSec = double.MaxValue;
        /// <summary>
        /// Starts at double.MaxValue until FromXElement reads the file value.
        /// </summary>
        public double MaxFlowRateLtSec
        {
            get => _MaxFlowRateLtSec;
            set
            {
                if (_MaxFlowRateLtSec != value)
                {
                    _MaxFlowRateLtSec = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _MaxDispensableCanCapacityLt = double.MaxValue;
        /// <summary>
        /// Starts at double.MaxValue until FromXElement reads the file value.
        /// </summary>
        public double MaxDispensableCanCapacityLt
        {
            get => _MaxDispensableCanCapacityLt;
            set
            {
                if (_MaxDispensableCanCapacityLt != value)
                {
                    _MaxDispensableCanCapacityLt = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Fixed text, the same for every instance.
        /// </summary>
        public string Name => "PCP boards rev1 driver";

        private int _NOfCircuits = 16;
        /// <summary>
        /// Default 16. ManageOptionalBoards shares this total across the boards in order when it
        /// decides which circuits are available.
        /// </summary>
        public int NOfCircuits
        {
            get => _NOfCircuits;
            set
            {
                if (_NOfCircuits != value)
                {
                    _NOfCircuits = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 24 per board, the same limit the MaxSimultaneous setter uses; two boards give 48.
        /// </summary>
        public int MaxNOfReservedCircuitsBasedOnNOfBoards => NOfBoards * 24;

        private int _NOfCanisters = 16;
        /// <summary>
        /// Default 16; stored and saved with no check against the parent's actual canister list.
        /// </summary>
        public int NOfCanisters
        {
            get => _NOfCanisters;
            set
            {
                if (_NOfCanisters != value)
                {
                    _NOfCanisters = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Percentage is always offered; volumetric and gravimetric need a scale; None and any
        /// other value give false. An exception is logged and also gives false.
        /// </summary>
        public bool HasDispensingType(E_DispensingType pDispensingType)
        {
            bool myResult = false;
            try
            {
                switch (pDispensingType)
                {
                    case E_DispensingType.Percentage:
                        myResult = true;
                        break;
                    case E_DispensingType.Volumetric:
                        myResult = HasScale;
                        break;
                    case E_DispensingType.Gravimetric:
                        myResult = HasScale;
                        break;
                    case E_DispensingType.None:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                myResult = false;
                _Log.Error("Runtime error", ex);
            }
            return myResult;
        }

        private bool _IsBarcodeManaged;
        /// <summary>
        /// FromXElement uses false when the element is missing.
        /// </summary>
        public bool IsBarcodeManaged
        {
            get => _IsBarcodeManaged;
            set
            {
                if (value != _IsBarcodeManaged)
                {
                    _IsBarcodeManaged = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _IsIgnoreBarcodeEnabled = true;
        /// <summary>
        /// Default true for a new object, but FromXElement uses false when the element is missing.
        /// </summary>
        public bool IsIgnoreBarcodeEnabled
        {
            get => _IsIgnoreBarcodeEnabled;
            set
            {
                if (value != _IsIgnoreBarcodeEnabled)
                {
                    _IsIgnoreBarcodeEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _IsIgnorePuncherEnabled = true;
        /// <summary>
        /// Default true for a new object, but FromXElement uses false when the element is missing.
        /// </summary>
        public bool IsIgnorePuncherEnabled
        {
            get => _IsIgnorePuncherEnabled;
            set
            {
                if (value != _IsIgnorePuncherEnabled)
                {
                    _IsIgnorePuncherEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        private IPlaceCanSettings _PlaceCanSettings;
        /// <summary>
        /// Initialize creates a TELREVEXPlaceCanSettings; FromXElement and ToXElement cast to that
        /// type with an explicit cast, which throws for any other implementation.
        /// </summary>
        public IPlaceCanSettings PlaceCanSettings
        {
            get => _PlaceCanSettings;
            set
            {
                if (value != _PlaceCanSettings)
                {
                    _PlaceCanSettings = value;
                    OnPropertyChanged();
                }
            }
        }

        private IRemoveCanSettings _RemoveCanSettings;
        /// <summary>
        /// Same type rule as PlaceCanSettings, with TELREVEXRemoveCanSettings.
        /// </summary>
        public IRemoveCanSettings RemoveCanSettings
        {
            get => _RemoveCanSettings;
            set
            {
                if (value != _RemoveCanSettings)
                {
                    _RemoveCanSettings = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Methods ****************************************************************************
        /// <summary>
        /// Returns how long a board waits before its agitation time-on begins, so that boards do
        /// not agitate together. Board 0 always gets 0 in the two synch modes.
        /// </summary>
        public int GetWaitingTimeBeforeTimeOnMSecForMultiBoardSynch(int pBoardIndex)
        {
            try
            {
                int myResult = 0;
                // With a null board list every mode gives 0.
                if (_BoardSettings != null)
                {
                    switch (AgitationMultiBoardSynchBehaviour)
                    {
                        // No board is delayed in this mode.
                        case E_TELREVEXMultiBoardAgitationSynchBehaviour.AllBoardsTogether:
                            myResult = 0;
                            break;
                        case E_TELREVEXMultiBoardAgitationSynchBehaviour.AgitationSynch:
                            {
                                // Example for the AgitationSynch mode: offset 2500 ms, board 0
                                // agitating for 8000 ms in total and board 1 for 6000 ms. Board 2
                                // then waits (2500+8000)+(2500+6000) = 19000 ms. An index out of
                                // range gives 0.
                                if (pBoardIndex > 0 && pBoardIndex < _BoardSettings.Count)
                                {
                                    for (int myPreviousIndex = 0; myPreviousIndex < pBoardIndex; myPreviousIndex++)
                                        myResult += (AgitationMultiBoardSynchOffsetMSec + _BoardSettings[myPreviousIndex].GetAgitationTotalTimeOnMSec());
                                }
                            }
                            break;
                        case E_TELREVEXMultiBoardAgitationSynchBehaviour.AgitationAndExtOutSynch:
                            {
                                // Same sum as the AgitationSynch mode, plus each previous board's
                                // ExtOut on-time total. With the numbers above and 1200 ms of
                                // ExtOut time on board 0, board 1 waits 2500+8000+1200 = 11700 ms.
                                if (pBoardIndex > 0 && pBoardIndex < _BoardSettings.Count)
                                {
                                    for (int myPreviousIndex = 0; myPreviousIndex < pBoardIndex; myPreviousIndex++)
                                        myResult += (AgitationMultiBoardSynchOffsetMSec
                                            + _BoardSettings[myPreviousIndex].GetAgitationTotalTimeOnMSec()
                                            + GetExtOutsTotalTimeOnMSec(myPreviousIndex));
                                }
                            }
                            break;
                        case E_TELREVEXMultiBoardAgitationSynchBehaviour.CustomWaitingTime:
                            // An index with no board falls back to 0 instead of throwing, because
                            // the exception is swallowed here.
                            try
                            {
                                myResult = _BoardSettings[pBoardIndex].AgitationCustomWaitingTimeBeforeTimeOnMSec;
                            }
                            catch
                            {
                            }
                            break;
                    }
                }
                return myResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // throw ex resets the stack trace to this line, unlike the bare throw used
                // elsewhere.
                throw ex;
            }
        }

        /// <summary>
        /// Returns a deferred query over ExtOuts, so it is evaluated each time it is enumerated and
        /// sees later changes to the list. It is null only when ExtOuts is null, and an empty
        /// sequence for a board with no ExtOuts.
        /// </summary>
        public IEnumerable<TELREVEXExtOutItemConfiguration> GetBoardExtOuts(int pBoardIndex)
        {
            try
            {
                IEnumerable<TELREVEXExtOutItemConfiguration> myResult = null;
                if (ExtOuts != null)
                    myResult = ExtOuts.Where(myItem => myItem.BoardIndex.Equals(pBoardIndex));
                return myResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Each ExtOut on the board with a positive TimeOnMsec adds its time plus the board's
        /// AgitationWaitingTimeBetweenGroupsMSec; zero or negative times add nothing. Example:
        /// times 500 and 0 with a 200 ms gap give 700. The board index must be valid whenever one
        /// of its ExtOuts has a positive time, or the indexer throws and the exception is logged
        /// and rethrown.
        /// </summary>
        public int GetExtOutsTotalTimeOnMSec(int pBoardIndex)
        {
            try
            {
                int myResult = 0;
                IEnumerable<TELREVEXExtOutItemConfiguration> myExtOuts = GetBoardExtOuts(pBoardIndex);
                if (myExtOuts != null)
                    myResult = myExtOuts.Sum(myItem => myItem.TimeOnMsec <= 0 ? 0 : myItem.TimeOnMsec + _BoardSettings[pBoardIndex].AgitationWaitingTimeBetweenGroupsMSec);
                return myResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies these settings into the parent's configuration areas, one child per board. In
        /// non-demo mode, any area whose status moved away from Synchronized is flagged for
        /// writing. The boards are written only when pWriteChangesOnBoard is true.
        /// </summary>
        public TELREVEXDispenserConfiguration UpdateDispenserConfiguration(bool pWriteChangesOnBoard)
        {
            try
            {
                // The parent's configuration object is changed in place and the same object is
                // returned, so callers holding it see the update.
                TELREVEXDispenserConfiguration myDispenserConfig = _Parent.Configuration;
                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myDispenserConfigAreas = myDispenserConfig.GetSerializableEnumerable();
                // Every area is sized to NOfBoards and marked Synchronized first. The assignments
                // below can then move a status off Synchronized, and the check further down uses
                // that to spot which areas changed.
                foreach (TELREVEXBaseRefreshableWriteableSerializableArea myConfigArea in myDispenserConfigAreas)
                {
                    // Sizing every area to the board count first is what lets the
                    // Childs[BoardIndex] lookups below find one entry per board; the areas that
                    // hold global values are read through Childs[0] only.
                    myConfigArea.PrepareChilds(NOfBoards);
                    myConfigArea.Status = E_SynchronizableItemStatus.Synchronized;
                }
                //Update
                //- Cap
                (myDispenserConfig.CapTimeOut.Childs[0] as TELREVEXWriteCapTimeOutArgs).TimeOutDsec = CastedCapSettings.MovementTimeoutDSec;
                //- Elevator
                (myDispenserConfig.ElevatorTimeOut.Childs[0] as TELREVEXWriteElevatorTimeOutArgs).TimeOutDsec = (ElevatorFeatures as TELREVEXElevatorFeatures).MovementTimeoutDSec;
                (myDispenserConfig.ElevatorTimeOutFromEncoderSteps.Childs[0] as TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs).Msec = (ElevatorFeatures as TELREVEXElevatorFeatures).EncoderTimeoutMSec;
                (myDispenserConfig.ElevatorCsecDelayAfterCanSensor.Childs[0] as TELREVEXWriteElevatorCsecDelayAfterCanSensorArgs).DelayCsec = (ElevatorFeatures as TELREVEXElevatorFeatures).DelayAfterCanSensorSettings.DelayCSec;
                (myDispenserConfig.ElevatorStepsDelayAfterCanSensor.Childs[0] as TELREVEXWriteElevatorStepsDelayAfterCanSensorDetectedArgs).Steps = (ElevatorFeatures as TELREVEXElevatorFeatures).DelayAfterCanSensorSettings.DelaySteps;
                (myDispenserConfig.MaxElevatorHeight.Childs[0] as TELREVEXWriteMaxElevatorHeightArgs).Steps = (short)Math.Round(ElevatorFeatures.MaxHeightMm * ElevatorFeatures.EncoderResolutionMm, 0);
                //- Puncher
                (myDispenserConfig.ElevatorCsecDelayAfterPucherSensor.Childs[0] as TELREVEXWriteElevatorCsecDelayAfterPuncherSensorDetectedArgs).DelayCsec
                    = PuncherSettings.DelayAfterPunchedSensorSettings.DelayCSec;
                (myDispenserConfig.ElevatorStepsDelayAfterPucherSensor.Childs[0] as TELREVEXWriteElevatorStepsDelayAfterPuncherSensorDetectedArgs).Steps
                    = PuncherSettings.DelayAfterPunchedSensorSettings.DelaySteps;
                //- Per board settings
                foreach (TELREVEXBoardSettings myBoardSettings in _BoardSettings)
                {
                    (myDispenserConfig.StartStopSpeedAcceleration.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteStartStopSpeedAccelerationArgs).Value
                        = myBoardSettings.AccelerationToStartSpeed;
                    // The converter's Bit falls as the temperature rises, so the minimum
                    // temperature gives the maximum raw threshold and vice versa.
                    (myDispenserConfig.AnalogicInputThreshold.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteAnaloginInputThresholdsArgs).MaximumAnaloginInputThreshold
                        = (short)myBoardSettings.AnalogicInputSettings.AlarmMinConvertedValueThreshold;
                    (myDispenserConfig.AnalogicInputThreshold.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteAnaloginInputThresholdsArgs).MinimunAnaloginInputThreshold
                        = (short)myBoardSettings.AnalogicInputSettings.AlarmMaxConvertedValueThreshold;
                    (myDispenserConfig.MaxSimultaneous.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteMaxSimultaneousCircuitsNumberArgs).Value
                        = myBoardSettings.ActualMaxSimultaneous;
                    (myDispenserConfig.HBManagementTimeout.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteManualCommandsTimeOutHBManagementArgs).TimeOutS
                        = myBoardSettings.PumpManualMovementTimeoutSec;
                    (myDispenserConfig.MinTimeLevelStatus.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteMinimumTimeLevelStatusArgs).FilterCsec
                        = myBoardSettings.LevelSensorsMinTimeFilterCSec;
                    (myDispenserConfig.AutomaticAgitation.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteAutomaticAgitationConfigurationArgs).WaitingTimeBeforeTimeOnMSec
                        = GetWaitingTimeBeforeTimeOnMSecForMultiBoardSynch(myBoardSettings.BoardIndex);
                    (myDispenserConfig.AutomaticAgitation.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteAutomaticAgitationConfigurationArgs).WaitingTimeBetweenGroupsMsec
                        = myBoardSettings.AgitationWaitingTimeBetweenGroupsMSec;
                    // Groups is indexed as far as the board's agitation group count, so the
                    // configuration's Groups array must be at least that long.
                    for (int myAgitationIndex = 0; myAgitationIndex < myBoardSettings.AgitationGroups.Count(); myAgitationIndex++)
                    {
                        (myDispenserConfig.AutomaticAgitation.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteAutomaticAgitationConfigurationArgs).Groups[myAgitationIndex].TimeOffMsec
                            = myBoardSettings.AgitationGroups[myAgitationIndex].TimeOffMsec;
                        (myDispenserConfig.AutomaticAgitation.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteAutomaticAgitationConfigurationArgs).Groups[myAgitationIndex].TimeOnMsec
                            = myBoardSettings.AgitationGroups[myAgitationIndex].TimeOnMsec;
                    }
                    (myDispenserConfig.IOConfiguration.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteIOControlWordArgs).IOControlWord = myBoardSettings.GetIOConfigurationByteArray();
                    (myDispenserConfig.IOActiveLevels.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteIOActiveLevelConfigurationArgs).IOActiveLevel = myBoardSettings.GetInputActiveLevelsByteArray();
                    (myDispenserConfig.EthernetSettings.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteEthernetConnectionSettingsArgs).TCPPort = myBoardSettings.EthernetSettings.TCPPort;
                    (myDispenserConfig.EthernetSettings.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteEthernetConnectionSettingsArgs).IP = myBoardSettings.EthernetSettings.IPAddress;
                    (myDispenserConfig.EthernetSettings.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteEthernetConnectionSettingsArgs).NetMaskIP = myBoardSettings.EthernetSettings.SubnetMask;
                    (myDispenserConfig.EthernetSettings.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteEthernetConnectionSettingsArgs).PacketReceptionTimeoutSec = myBoardSettings.EthernetSettings.PacketReceptionTimeoutSec;
                    //ExtOut:
                    //Need pre-processing to assing times to correct items
                    IEnumerable<TELREVEXExtOutItemConfiguration> myBoardExtOutsSettings = GetBoardExtOuts(myBoardSettings.BoardIndex);
                    // These are the configuration's own ExtOut items for this board; they are
                    // updated in place, not replaced.
                    TELREVEXExtOutItemConfiguration[] myExtOutsConfiguration = (myDispenserConfig.ExtOutConfiguration.Childs[myBoardSettings.BoardIndex]
                        as TELREVEXWriteExtOutConfigurationArgs).ConfigurationsArray;
                    // Every hardware ExtOut slot gets its times from the stored item with the same
                    // Index on this board. Slots with no stored item get the values of a new
                    // TELREVEXExtOutItemConfiguration.
                    for (int myIndex = 0; myIndex < myExtOutsConfiguration.Length; myIndex++)
                    {
                        // Only the four timing values are copied below; the slot's own Index and
                        // BoardIndex stay as the configuration defines them.
                        TELREVEXExtOutItemConfiguration myItemConfiguration = myExtOutsConfiguration[myIndex];
                        TELREVEXExtOutItemConfiguration myOrigin = null;
                        if (myBoardExtOutsSettings != null)
                            myOrigin = myBoardExtOutsSettings.FirstOrDefault(mySelected => mySelected.Index.Equals(myItemConfiguration.Index));
                        if (myOrigin == null)
                            myOrigin = new TELREVEXExtOutItemConfiguration();
                        // Example: a stored ExtOut with Index 2 and TimeOnMsec 500 sets slot Index
                        // 2 to 500, while a slot Index 3 with no stored item gets the times of a
                        // new default item.
                        myItemConfiguration.TimeOffMsec = myOrigin.TimeOffMsec;
                        myItemConfiguration.TimeOnMsec = myOrigin.TimeOnMsec;
                        myItemConfiguration.BlinkTimeOffDsec = myOrigin.BlinkTimeOffDsec;
                        myItemConfiguration.BlinkTimeOnDsec = myOrigin.BlinkTimeOnDsec;
                    }
                    //Pumps -> extout association
                    //Per circuits list contains associated extout
                    //Dispenser expects for each pump settings the extout index
                    int[] myPumpsExtOutsAssociation = new int[24];
                    // One entry per pump slot on the board, 24 in all; Count() on the array equals
                    // its length.
                    for (int i = 0; i < myPumpsExtOutsAssociation.Count(); i++)
                    {
                        // Each slot starts at 0, which stays when no circuit matches, the
                        // circuit's ExtOut position is out of range, or that ExtOut belongs to
                        // another board.
                        myPumpsExtOutsAssociation[i] = 0;
                        // A circuit must match both this board's index and the global index for
                        // slot i; FirstOrDefault takes the first match in the parent's list if
                        // several share it.
                        var myCircuit = _Parent.Circuits.FirstOrDefault(mySelected => mySelected.Settings.BoardIndex.Equals(myBoardSettings.BoardIndex) && mySelected.Settings.Index.Equals(TELREVEXBoardIndexCircuits.PumpsPerBoard * myBoardSettings.BoardIndex + i));
                        if (myCircuit != null)
                        {
                            // The circuit's specific settings must be
                            // TELREVEXDispenserSpecificCircuitSettings; any other type fails here
                            // and the outer handler logs and rethrows.
                            var myCircuitExtOutIndex = (myCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).AssociatedExtOutIndex;
                            // AssociatedExtOutIndex is a position in the global ExtOuts list, not
                            // the ExtOut's own Index. The value written to the board is the
                            // ExtOut's Index.
                            if (myCircuitExtOutIndex >= 0 && myCircuitExtOutIndex < ExtOuts.Count)
                            {
                                // Example: with ExtOuts [board 0 Index 1, board 1 Index 1, board 1
                                // Index 2], a circuit on board 1 with AssociatedExtOutIndex 2
                                // writes 2; the same position seen from a circuit on board 0
                                // leaves the slot at 0.
                                if (ExtOuts[myCircuitExtOutIndex].BoardIndex.Equals(myBoardSettings.BoardIndex))
                                    myPumpsExtOutsAssociation[i] = ExtOuts[myCircuitExtOutIndex].Index;
                            }
                        }
                    }
                    (myDispenserConfig.ExtOutPumpAssociation.Childs[myBoardSettings.BoardIndex] as TELREVEXWriteExtOutPumpAssociationArgs).PumpsAssociation = myPumpsExtOutsAssociation;

                    // Fetched once per board; its IsAvailableOnThisBoard decides whether circuit
                    // values replace the default in every slot.
                    TELREVEXWritePumpsMotorPowerInBoostModeArgs myPumpsMotorPowerInBoostModeValuesArgs = (myDispenserConfig.PumpsMotorPowerInBoostMode.Childs[myBoardSettings.BoardIndex]
                        as TELREVEXWritePumpsMotorPowerInBoostModeArgs);
                    byte[] myPumpsMotorPowerInBoostModeValuesArray = new byte[24];
                    for (int i = 0; i < myPumpsMotorPowerInBoostModeValuesArray.Count(); i++)
                    {
                        // This default is kept for every pump slot when the area is not available
                        // on this board or no circuit matches.
                        myPumpsMotorPowerInBoostModeValuesArray[i] = 0x4d;
                        if (myPumpsMotorPowerInBoostModeValuesArgs.IsAvailableOnThisBoard)
                        {
                            // As in the ExtOut association, the circuit lookup here uses the
                            // global index 24*BoardIndex + i. For example, pump slot 3 on board 1
                            // matches circuit Index 27.
                            var myCircuit = _Parent.Circuits.FirstOrDefault(item => item.Settings.BoardIndex.Equals(myBoardSettings.BoardIndex) && item.Settings.Index.Equals(TELREVEXBoardIndexCircuits.PumpsPerBoard * myBoardSettings.BoardIndex + i));
                            // The circuit's boost-mode percentage is cast to a byte for the slot.
                            if (myCircuit != null)
                                myPumpsMotorPowerInBoostModeValuesArray[i]
                                    = (byte)(myCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PumpSettings.PumpMotorPowerInBoostModePerc;
                        }
                    }
                    // The whole array replaces the args' values in one assignment rather than slot
                    // by slot.
                    myPumpsMotorPowerInBoostModeValuesArgs.Values = myPumpsMotorPowerInBoostModeValuesArray;

                    // Same per-slot scheme as the boost-mode block, with its own availability flag
                    // and default.
                    TELREVEXWritePumpsMotorPowerInDispenseModeArgs myPumpsMotorPowerInDispenseModeValuesArgs = (myDispenserConfig.PumpsMotorPowerInDispenseMode.Childs[myBoardSettings.BoardIndex]
                        as TELREVEXWritePumpsMotorPowerInDispenseModeArgs);
                    byte[] myPumpsMotorPowerInDispenseModeValuesArray = new byte[24];
                    for (int i = 0; i < myPumpsMotorPowerInDispenseModeValuesArray.Count(); i++)
                    {
                        // This default dispense power applies when the area is not available on
                        // this board or no circuit matches.
                        myPumpsMotorPowerInDispenseModeValuesArray[i] = 48;
                        if (myPumpsMotorPowerInDispenseModeValuesArgs.IsAvailableOnThisBoard)
                        {
                            var myCircuit = _Parent.Circuits.FirstOrDefault(item => item.Settings.BoardIndex.Equals(myBoardSettings.BoardIndex) && item.Settings.Index.Equals(TELREVEXBoardIndexCircuits.PumpsPerBoard * myBoardSettings.BoardIndex + i));
                            if (myCircuit != null)
                                myPumpsMotorPowerInDispenseModeValuesArray[i]
                                    = (byte)(myCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PumpSettings.PumpMotorPowerInDispenseModePerc;
                        }
                    }
                    // Assigned once per board after all 24 slots are filled.
                    myPumpsMotorPowerInDispenseModeValuesArgs.Values = myPumpsMotorPowerInDispenseModeValuesArray;
                }

                //Updates pump configuration per circuit
                TELREVEXPumpItemConfiguration[] myCircuitsPumpSettings = myDispenserConfig.PumpConfiguration.ConfigurationArray;
                // Pump configurations are matched to circuits by list position. Only the shorter
                // of the two lists is copied, so extra entries on either side are left as they
                // are.
                for (int i = 0; i < Math.Min(myCircuitsPumpSettings.Count(), _Parent.Circuits.Count); i++)
                {
                    // Values move through an XML round trip, so the configuration item receives a
                    // copy of the circuit's pump settings instead of sharing the circuit's object.
                    myCircuitsPumpSettings[i].FromXElement((
                        _Parent.Circuits[i].Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PumpSettings.ToXElement());
                }

                // Stays true in demo mode, so nothing is written to the boards there.
                bool myConfigOnBoardMatchesCurrentConfig = true;
                // In demo mode nothing is compared and nothing is written to the boards.
                if (!_Parent.ConnectionSettings.IsDemoMode)
                {
                    //Force saving if status is not synch
                    foreach (TELREVEXBaseRefreshableWriteableSerializableArea myConfigArea in myDispenserConfigAreas)
                    {
                        // Any area whose status was changed by the assignments above counts as a
                        // mismatch between the boards and the current settings.
                        if (myConfigArea.Status != E_SynchronizableItemStatus.Synchronized)
                        {
                            // The status goes back to Synchronized, while SynchWithBoardRequired
                            // keeps the pending write.
                            myConfigArea.Status = E_SynchronizableItemStatus.Synchronized;
                            myConfigArea.SynchWithBoardRequired = true;
                            // The warning names the area's type so the log shows which part of the
                            // configuration differed.
                            _Log.WarnFormat("Configuration on board doesn't match: {0}", myConfigArea.GetType().Name);
                            myConfigOnBoardMatchesCurrentConfig = false;
                        }
                    }
                    // The single & evaluates both operands; with bools the result is the same as
                    // &&.
                    if (!myConfigOnBoardMatchesCurrentConfig & pWriteChangesOnBoard)
                        myDispenserConfig.SynchWithBoard(true);
                }

                // The configuration is returned whether or not a write to the boards took place.
                return myDispenserConfig;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Unlike ValidateData, which returns false, a failure here is logged and rethrown
                // to the caller.
                throw;
            }
        }

        /// <summary>
        /// Makes each board's IO configuration match the installed features (can sensor, cap,
        /// elevator, encoder, puncher). Returns true only if every board was processed without an
        /// exception.
        /// </summary>
        public bool ValidateData()
        {
            // Stays false when there are no boards or when any step throws.
            bool myResult = false;
            try
            {
                // With no boards the result is false and nothing is changed.
                if (_BoardSettings != null && _BoardSettings.Count > 0)
                {
                    // First() throws when a board's IOConfiguration has no entry for one of these
                    // meanings; the handler then returns false, and boards processed before that
                    // keep their changes.
                    foreach (TELREVEXBoardSettings myBoardSettings in _BoardSettings)
                    {
                        //IOConfiguration configuration must reflect funnel/elevator features
                        //-Funnel cap ---------------------------------------------------------------------------                            
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICanSensor)).First().IsEnabled = HasCanSensor;
                        // Cap IO flags are forced from HasCap only when the XML value was known.
                        // With a null value the board flags are left as they are, so the block
                        // below can read them.
                        if (XmlHasCap.HasValue)
                        {
                            myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICapOpened)).First().IsEnabled = HasCap;
                            // The cap closed sensor and the cap motor output are enabled only on
                            // the primary board. The cap open sensor is enabled on every board.
                            myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICapClosed)).First().IsEnabled = HasCap && myBoardSettings.IsPrimaryBoard;
                            myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.OCap)).First().IsEnabled = HasCap && myBoardSettings.IsPrimaryBoard;
                        }
                        //-Elevator -----------------------------------------------------------------------
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.OElevator)).First().IsEnabled = HasElevator && myBoardSettings.IsPrimaryBoard;
                        // The elevator motor output, its buttons and its sensors are enabled only
                        // on the primary board, and only when HasElevator is true.
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IElevatorDownCmdButton)).First().IsEnabled = HasElevator && myBoardSettings.IsPrimaryBoard;
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IElevatorDownSensor)).First().IsEnabled = HasElevator && myBoardSettings.IsPrimaryBoard;
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IElevatorUpSensor)).First().IsEnabled = HasElevator && myBoardSettings.IsPrimaryBoard;
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IElevatorUpCmdButton)).First().IsEnabled = HasElevator && myBoardSettings.IsPrimaryBoard;
                        // The encoder phase inputs also need ElevatorFeatures.HasEncoder.
                        // ElevatorFeatures is dereferenced even when HasElevator is false, so a
                        // null ElevatorFeatures throws here.
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IElevatorEncoderPhaseA)).First().IsEnabled = HasElevator && ElevatorFeatures.HasEncoder && myBoardSettings.IsPrimaryBoard;
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IElevatorEncoderPhaseB)).First().IsEnabled = HasElevator && ElevatorFeatures.HasEncoder && myBoardSettings.IsPrimaryBoard;
                        //-Puncher ------------------------------------------------------------------------
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IPuncherButton)).First().IsEnabled = HasPuncher && HasElevator && myBoardSettings.IsPrimaryBoard;
                        // The puncher button and sensor need the puncher, the elevator and the
                        // primary board, in the same way as the button line above.
                        myBoardSettings.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.IPuncherSensor)).First().IsEnabled = HasPuncher && HasElevator && myBoardSettings.IsPrimaryBoard;
                    }

                    //If Cap setting is not managed in tool try to understand if it is required looking at ioconfiguration
                    if (!XmlHasCap.HasValue)
                    {
                        //Open sensor must be enabled on each board
                        if (_BoardSettings.All(item => item.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICapOpened)).First().IsEnabled))
                        {
                            //Closed sensor must be enabled on primary board only
                            if (_BoardSettings.All(item =>
                            {
                                // Example: a primary board with the closed sensor enabled and a
                                // secondary board with it disabled both pass; a secondary board
                                // with it enabled makes All fail.
                                bool myClosedSensorEnabled = item.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICapClosed)).First().IsEnabled;
                                return item.IsPrimaryBoard && myClosedSensorEnabled || !item.IsPrimaryBoard && !myClosedSensorEnabled;
                            }))
                            {
                                //Motor command must be enabled on primary board only
                                if (_BoardSettings.All(item =>
                                {
                                    // The cap motor output follows the same primary-only layout
                                    // rule as the closed sensor.
                                    bool myMotorEnabled = item.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.OCap)).First().IsEnabled;
                                    return item.IsPrimaryBoard && myMotorEnabled || !item.IsPrimaryBoard && !myMotorEnabled;
                                }))
                                {
                                    // Set through the XmlHasCap setter, so HasCap change events
                                    // fire and the next save writes true to the file.
                                    XmlHasCap = true;
                                }
                            }
                        }
                        // Second inference pass, reached only when the first did not set a value:
                        // with the open sensor, the closed sensor and the motor output disabled on
                        // every board, the cap is taken as absent. Any mixed layout leaves
                        // XmlHasCap null, and HasCap then reads false.
                        if (!XmlHasCap.HasValue && _BoardSettings.All(item => !item.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICapOpened)).First().IsEnabled))
                        {
                            if (_BoardSettings.All(item => !item.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.ICapClosed)).First().IsEnabled))
                            {
                                if (_BoardSettings.All(item => !item.IOConfiguration.Where(myIO => myIO.DefaultMeaning.Equals(E_SAETIOFlags.OCap)).First().IsEnabled))
                                    XmlHasCap = false;
                            }
                        }
                    }
                    // Reached only after every board was processed and any cap inference ran.
                    myResult = true;
                }
            }
            catch (Exception ex)
            {
                myResult = false;
                _Log.Error("Runtime error", ex);
            }
            return myResult;
        }

        /// <summary>
        /// Sets maximum speed parameters
        /// </summary>
        /// <param name="pMaxDefaultSpeedPerc">Max default speed percentage</param>
        /// <param name="pMaxCalibrationSpeedPerc">Max calibration speed percentage</param>
        public void SetDispenserMaximumSpeeds(
            double pMaxDefaultSpeedPerc,
            double pMaxCalibrationSpeedPerc)
        {
            // Errors are caught at the end and only logged, so circuits handled before a failure
            // stay adjusted and saved while later ones are left as they were.
            try
            {
                //Apply new settings
                MaxCalibrationSpeedPerc = pMaxCalibrationSpeedPerc;
                // The calibration limit is applied before the default limit; both setters clamp to
                // 0-100 on their own.
                MaxDefaultSpeedPerc = pMaxDefaultSpeedPerc;
                // The global maximum comes from the clamped MaxCalibrationSpeedPerc, not from the
                // raw argument.
                TELREVEXDefault.MaxAvailableSpeedPerc = MaxCalibrationSpeedPerc;
                //Convert saved data to new limits
                if (_Parent?.Circuits != null)
                {
                    // Entries that are not TELREVEXCircuit are skipped.
                    foreach (hDispenserInterfaces.ICircuit myCircuitInterface in _Parent.Circuits)
                    {
                        TELREVEXCircuit myCircuit = myCircuitInterface as TELREVEXCircuit;
                        if (myCircuit != null)
                        {
                            // A circuit with no calibration data skips straight to its circuit
                            // settings.
                            TELREVEXCalibrationData myCalibrationData = myCircuit.CastedCalibration;
                            if (myCalibrationData != null)
                            {
                                // Calibrations that still need configuring get the default speed
                                // as the top ramp speed, taken from the raw argument without
                                // clamping. These calibrations are not saved.
                                if (myCalibrationData.Status == E_SynchronizableItemStatus.ConfigurationRequired)
                                {
                                    //Ramps:
                                    if (myCalibrationData.VolumetricThresholds != null && myCalibrationData.VolumetricThresholds.Count > 0)
                                        myCalibrationData.VolumetricThresholds.Last().SpeedPerc = pMaxDefaultSpeedPerc;
                                    // Both the last volumetric threshold and the gravimetric
                                    // maximum speed take the raw default argument here.
                                    if (myCalibrationData.GravimetricCalibration?.MaxSpeed != null)
                                        myCalibrationData.GravimetricCalibration.MaxSpeed.SpeedPerc = pMaxDefaultSpeedPerc;
                                }
                                else
                                {
                                    //- Speeds are limited to 100%
                                    //Volumetric:
                                    if (myCalibrationData.VolumetricThresholds?.Childs != null)
                                    {
                                        // Each threshold above 100 becomes exactly 100; values of
                                        // 100 or less are left unchanged.
                                        foreach (TELREVEXVolumetricCalibrationThreshold myThreshold in myCalibrationData.VolumetricThresholds.Childs)
                                        {
                                            if (myThreshold.BindedSpeedPerc > 100)
                                                myThreshold.BindedSpeedPerc = 100;
                                        }
                                    }
                                    // Drop calibration and suck-back speeds follow the same cap at
                                    // 100.
                                    if (myCalibrationData.DropCalibration != null)
                                    {
                                        if (myCalibrationData.DropCalibration.BindedSpeedPerc > 100)
                                            myCalibrationData.DropCalibration.BindedSpeedPerc = 100;
                                    }
                                    if (myCalibrationData.SuckBack != null)
                                    {
                                        if (myCalibrationData.SuckBack.BindedSpeedPerc > 100)
                                            myCalibrationData.SuckBack.BindedSpeedPerc = 100;
                                    }
                                    //Gravimetric:
                                    if (myCalibrationData.GravimetricCalibration != null)
                                    {
                                        // Each gravimetric speed entry is checked for null before
                                        // its cap, so missing entries are skipped.
                                        if (myCalibrationData.GravimetricCalibration.Drops != null
                                            && myCalibrationData.GravimetricCalibration.Drops.BindedSpeedPerc > 100)
                                        {
                                            myCalibrationData.GravimetricCalibration.Drops.BindedSpeedPerc = 100;
                                        }
                                        if (myCalibrationData.GravimetricCalibration.MaxSpeed != null
                                            && myCalibrationData.GravimetricCalibration.MaxSpeed.BindedSpeedPerc > 100)
                                        {
                                            myCalibrationData.GravimetricCalibration.MaxSpeed.BindedSpeedPerc = 100;
                                        }
                                        if (myCalibrationData.GravimetricCalibration.MinSpeed != null
                                            && myCalibrationData.GravimetricCalibration.MinSpeed.BindedSpeedPerc > 100)
                                        {
                                            myCalibrationData.GravimetricCalibration.MinSpeed.BindedSpeedPerc = 100;
                                        }
                                        if (myCalibrationData.GravimetricCalibration.ForbiddenSpeedRanges?.Childs != null)
                                        {
                                            foreach (DoubleValueRange myRange in myCalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.Childs)
                                            {
                                                //(1) First step: both values are reset to 0
                                                double myOldFrom = myRange.FromBindedValue;
                                                // Both bounds are zeroed first, so each bound
                                                // written back is set against a range of 0 to 0
                                                // rather than against the other old bound.
                                                double myOldTo = myRange.ToBindedValue;
                                                myRange.FromBindedValue = 0;
                                                myRange.ToBindedValue = 0;
                                                //(2) Second step: limited values are stored
                                                if (myOldTo > 100)
                                                    myOldTo = 100;
                                                // To is written before From. An old pair of 150 and
                                                // 200 therefore becomes 100 to 100.
                                                myRange.ToBindedValue = myOldTo;

                                                if (myOldFrom > 100)
                                                    myOldFrom = 100;
                                                myRange.FromBindedValue = myOldFrom;
                                            }
                                        }
                                    }
                                    // Only calibrations outside the ConfigurationRequired state
                                    // are saved, after all their speeds are capped.
                                    myCalibrationData.Save();
                                }
                            }
                            // Circuit settings are adjusted whether or not the circuit had
                            // calibration data.
                            if (myCircuit.Settings != null)
                            {
                                TELREVEXCircuitSettings mySettings = myCircuit.Settings as TELREVEXCircuitSettings;
                                if (mySettings?.DispenserSpecificSettings != null)
                                {
                                    TELREVEXDispenserSpecificCircuitSettings myDispenserSpecificCircuitSettings = mySettings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                                    if (myDispenserSpecificCircuitSettings != null)
                                    {
                                        //Settings that need adjustment are:
                                        //- TELREVEXPurgeSettingsItem.MinimumScheduledDispense
                                        //- TELREVEXPumpItemConfiguration.BindedSpeedPerc
                                        if (myDispenserSpecificCircuitSettings.PurgeSettings != null)
                                        {
                                            if (myDispenserSpecificCircuitSettings.PurgeSettings.MinimumScheduledDispense != null)
                                            {
                                                if (myDispenserSpecificCircuitSettings.PurgeSettings.MinimumScheduledDispense.BindedSpeedPerc > 100)
                                                    myDispenserSpecificCircuitSettings.PurgeSettings.MinimumScheduledDispense.BindedSpeedPerc = 100;
                                            }
                                            // Every step of every purge item has its forward and
                                            // backward speeds capped separately.
                                            if (myDispenserSpecificCircuitSettings.PurgeSettings.HasChilds)
                                            {
                                                foreach (TELREVEXPurgeSettingsItem myPurgeSetting in myDispenserSpecificCircuitSettings.PurgeSettings.Childs)
                                                {
                                                    if (myPurgeSetting.HasChilds)
                                                    {
                                                        foreach (TELREVEXPurgeStep myStep in myPurgeSetting.Childs)
                                                        {
                                                            if (myStep.ForwardBindedSpeedPerc > 100)
                                                                myStep.ForwardBindedSpeedPerc = 100;
                                                            if (myStep.BackwardBindedSpeedPerc > 100)
                                                                myStep.BackwardBindedSpeedPerc = 100;

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // The pump speed and both recirculation speeds use the
                                        // same cap at 100.
                                        if (myDispenserSpecificCircuitSettings.PumpSettings != null)
                                        {
                                            if (myDispenserSpecificCircuitSettings.PumpSettings.BindedSpeedPerc > 100)
                                                myDispenserSpecificCircuitSettings.PumpSettings.BindedSpeedPerc = 100;
                                        }
                                        if (myDispenserSpecificCircuitSettings.RecirculationSettings != null)
                                        {
                                            if (myDispenserSpecificCircuitSettings.RecirculationSettings.BindedSpeedPerc > 100)
                                                myDispenserSpecificCircuitSettings.RecirculationSettings.BindedSpeedPerc = 100;
                                            if (myDispenserSpecificCircuitSettings.RecirculationSettings.LowBindedSpeedPerc > 100)
                                                myDispenserSpecificCircuitSettings.RecirculationSettings.LowBindedSpeedPerc = 100;
                                        }
                                    }
                                }
                                // Circuit settings are saved even when no value changed.
                                myCircuit.Settings.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Runs an availability check on detected boards
        /// </summary>
        public void ManageOptionalBoards()
        {
            // Runs both parts: the optional-board check and the circuit availability pass.
            ManageOptionalBoards(true, true);
        }

        /// <summary>
        /// Runs an availability check on detected boards
        /// </summary>
        /// <param name="pManageOptBoardsEnable">
        /// In case this value is true optional boards availability status will be managed resetting ActualMaxSimultaneous to null value if needed.
        /// If second value is false, maximum number of simultaneous circuits will be recalculated on available boards
        /// </param>
        /// <param name="pManageCircuitsAvailability"> If true IsAvailable will be enabled to circuits interface item</param>
        public void ManageOptionalBoards(bool pManageOptBoardsEnable, bool pManageCircuitsAvailability)
        {
            try
            {
                //BoardSettings:
                if (pManageOptBoardsEnable)
                {
                    // Each board runs its own optional-board check before circuits are counted, so
                    // the IsSimultaneous and HasOptionalPumpsBoard values read below come after
                    // that check.
                    foreach (TELREVEXBoardSettings myBoard in BoardSettings)
                        myBoard.CheckOptionalBoardEnable();
                }
                //Circuits:
                if (pManageCircuitsAvailability)
                {
                    // Running total of circuits already given to earlier boards; each board takes
                    // its share from what NOfCircuits leaves.
                    int myItemsCounter = 0;
                    foreach (TELREVEXBoardSettings myBoard in BoardSettings)
                    {
                        // Circuits are chosen by global Index inside the board's range, including
                        // its expansion. The query stays deferred until the foreach below.
                        var myCircuits = Parent.Circuits?.Where(item => item.Settings != null
                        && item.Settings.Index >= myBoard.FirstCircuitIndexOnThisBoard
                        && item.Settings.Index <= myBoard.LastCircuitIndexOnThisBoardExpansion);
                        // Number of circuits this board may take, counted from its first circuit
                        // index.
                        int myBoardItemsCounter = 0;
                        // Null only when the parent has no circuit list; that board is skipped and
                        // adds nothing to the running total.
                        if (myCircuits != null)
                        {
                            // A board takes up to 24 circuits only when it is not simultaneous and
                            // has the optional pumps board; otherwise it takes 16. Example:
                            // NOfCircuits 30 across two boards of 16 gives 16 to the first and 14
                            // to the second.
                            if (myBoard.IsSimultaneous)
                                myBoardItemsCounter = Math.Min(16, NOfCircuits - myItemsCounter);
                            else if (myBoard.HasOptionalPumpsBoard)
                                myBoardItemsCounter = Math.Min(24, NOfCircuits - myItemsCounter);
                            else
                                myBoardItemsCounter = Math.Min(16, NOfCircuits - myItemsCounter);
                            // Example: NOfCircuits 20 with a first board of 16 leaves 4 for the
                            // second board; once the total is used up, later boards get 0.
                            myItemsCounter += myBoardItemsCounter;
                            // Example: a board whose first index is 16 with a share of 14 makes
                            // indices 16 to 29 available and the rest of its range unavailable; a
                            // share of 0 makes every circuit in the range unavailable.
                            foreach (ICircuit myCircuit in myCircuits)
                                myCircuit.Settings.IsAvailable = myCircuit.Settings.Index <= myBoard.FirstCircuitIndexOnThisBoard + myBoardItemsCounter - 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so circuits processed before a failure keep
                // their new availability.
                _Log.Error("Runtime error", ex);
            }
        }

        public void ManageNumberOfCanistersChangedInComunicationTool()
        {
            try
            {
                // Does nothing unless FromXElement or a caller set the flag.
                if (CanistersNumberChangedInComunicationTool)
                {
                    // The previous canister count is passed for both parameters, so the circuits
                    // limit equals the canister count.
                    CreateNewCanistersCircuitDefaultAssociation(PreviousNumberOfCanisters, PreviousNumberOfCanisters);
                    // The flag and count are cleared only after the association call returns; that
                    // call handles its own exceptions.
                    CanistersNumberChangedInComunicationTool = false;
                    PreviousNumberOfCanisters = 0;
                    // The flag is cleared and the file saved so that the association runs only
                    // once per change.
                    Save();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Creates an association between canister and circuits created by comunication tool number of canisters update on simultaneous board
        /// </summary>
        /// <param name="pPreviousNrOfCanisters"></param>
        /// <param name="pPreviousNrOfCircuits"></param>
        public void CreateNewCanistersCircuitDefaultAssociation(int pPreviousNrOfCanisters, int pPreviousNrOfCircuits)
        {
            // Runs only when canisters were added and the circuits list is not shorter than
            // before. Otherwise nothing happens.
            try
            {
                // Parent must be set with its canister and circuit lists; a null there throws and
                // is logged by the handler below.
                if (pPreviousNrOfCanisters < Parent.Canisters.Count && pPreviousNrOfCircuits <= Parent.Circuits.Count)
                {
                    // The value -1 means no offset has been found yet. Until one is found, an
                    // available circuit is paired with the canister at its own position.
                    int pCanisterCounter = -1;
                    // Circuits are walked in list order, and position i is also used as the
                    // canister position until an offset is found.
                    for (int i = 0; i < Parent.Circuits.Count; i++)
                    {
                        // Entries that are not TELREVEXCircuit, or have no settings, are skipped.
                        TELREVEXCircuit myCircuit = Parent.Circuits[i] as TELREVEXCircuit;
                        if (myCircuit?.Settings != null)
                        {
                            //Circuit is initially not associated
                            if (myCircuit.Settings.ParentCanisterNumber == 0)
                            {
                                //Circuit is enabled
                                if (myCircuit.Settings.IsAvailable)
                                {
                                    //Find canister counter
                                    TELREVEXCanister myCanister = null;
                                    // Once an unavailable circuit at position i with an empty
                                    // canister sets the offset, later available circuits take
                                    // canisters from that position onward, one after another.
                                    if (pCanisterCounter == -1)
                                    {
                                        // A circuit at a position with no canister gets no
                                        // pairing.
                                        if (i < Parent.Canisters.Count)
                                            myCanister = Parent.Canisters[i] as TELREVEXCanister;
                                    }
                                    else
                                    {
                                        // Example: circuit 0 unavailable with empty canister 0
                                        // sets the offset to 0; available circuit 1 then takes
                                        // canister 0 and circuit 2 takes canister 1, as the
                                        // counter moves on after each pick.
                                        if (pCanisterCounter < Parent.Canisters.Count)
                                        {
                                            myCanister = Parent.Canisters[pCanisterCounter] as TELREVEXCanister;
                                            // The counter moves on even when the picked canister
                                            // already has circuits and no pairing is made.
                                            pCanisterCounter++;
                                        }
                                    }
                                    //Update couple only if canister doesn't have circuits:
                                    if (myCanister?.Settings?.Circuits != null && myCanister.Settings.Circuits.Count == 0)
                                    {
                                        // The circuit side holds the link through the canister's
                                        // Number; both settings are saved straight away, one pair
                                        // at a time.
                                        myCircuit.Settings.ParentCanisterNumber = myCanister.Number;
                                        myCircuit.Settings.Save();
                                        myCanister.Settings.Save();
                                        // Each new pairing is logged with the canister number and
                                        // the circuit's pump number.
                                        _Log.Info($"Association between canister {myCanister.Number} and circuit {myCircuit.Settings.PumpNumber} automatically created");
                                    }
                                }
                                else
                                {
                                    //Circuit is not enabled:
                                    //Store canister offset that must be the first empty canister
                                    if (pCanisterCounter == -1 && i < Parent.Canisters.Count)
                                    {
                                        TELREVEXCanister myCanister = Parent.Canisters[i] as TELREVEXCanister;
                                        if (myCanister?.Settings?.Circuits != null && myCanister.Settings.Circuits.Count == 0)
                                            pCanisterCounter = i;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; pairings saved before the failure remain.
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Lifecycle **************************************************************************
        /// <summary>
        /// The parent must not be null, because Initialize reads the file path from it and rethrows
        /// the resulting exception.
        /// </summary>
        public TELREVEXDispenserFeatures(SAETPCPRev1Dispenser pParent)
        {
            Initialize(pParent);
        }

        private void Initialize(SAETPCPRev1Dispenser pParent)
        {
            try
            {
                // The logger is named after the runtime type, so a derived class logs under its
                // own name.
                _Log = LogManager.GetLogger(this.GetType().Name);
                _Parent = pParent;
                // The file name is set before the path so the item has both before the board is
                // created.
                FileName = $"DispenserFeatures{_FileExtension}";
                // The path is set while there are no boards yet; the board created by the
                // NOfBoards assignment that follows copies this path when it is made.
                FilePath = _Parent.GetPathForSection(E_StorableItemSection.CircuitsConfiguration);
                _ElevatorFeatures = new TELREVEXElevatorFeatures(this);
                _CapSettings = new TELREVEXCapSettings(this);
                _PuncherSettings = new TELREVEXPuncherSettings();
                _PlaceCanSettings = new TELREVEXPlaceCanSettings(this);
                _RemoveCanSettings = new TELREVEXRemoveCanSettings(this);
                //Initialize boards
                NOfBoards = 1;
                // The first board was already registered by the NOfBoards setter; the remaining
                // children are added here in a fixed order.
                AddChild(_AutomaticRefreshIntervals);
                AddChild(_ElevatorFeatures as TELREVEXElevatorFeatures);
                AddChild(_CapSettings as TELREVEXCapSettings);
                AddChild(_PuncherSettings);
                AddChild(_MultiCircuitsThresholds);
                AddChild(_PlaceCanSettings as TELREVEXPlaceCanSettings);
                AddChild(_RemoveCanSettings as TELREVEXRemoveCanSettings);

                // Dispensers of type XFDispenser always start with the gravimetric tail
                // order-of-magnitude check turned on; for every other parent it stays false unless
                // it is set afterwards.
                if (pParent is XFDispenser)
                    CheckGravimetricTailOrderOfMagnitudeRequired = true;

                // Logged only after every child has been created and registered.
                _Log.Debug("New instance");

            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                // The logged exception is rethrown, so the constructor fails and no instance is
                // returned.
                throw ex;
            }
        }

        /// <summary>
        /// Only boards still in the collection are disposed; the other children are not disposed
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_BoardSettings != null)
                    {
                        foreach (var item in _BoardSettings)
                        {
                            item.Dispose();
                        }
                    }
                }
                // Set even when disposing is false, so a second call does nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Public entry point; it always passes true so the boards are disposed.
            Dispose(true);
        }

        /// <summary>
        /// Accepts either the class element itself or a parent that contains it. Values that are
        /// missing or malformed fall back to defaults where they are caught. A missing required
        /// element makes the method return false. The method ends with board loading and
        /// ValidateData.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myResult = false;
            LoadingOrSavingData = true;
            try
            {
                XElement myArgs = pArgs;
                // When neither the element itself nor a child of that name is found, myArgs is
                // null, the next read throws and the method returns false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    myArgs = pArgs.Element(ClassName);
                // Starts true and can only become false as the steps below report failure.
                myResult = true;

                // Setting NOfBoards here resizes the collection, so board files exist before the
                // ExtOuts filter below and before Load runs.
                NOfBoards = (int)myArgs.Element("NOfBoards");
                // An explicit cast of a missing element throws, and the outer handler returns
                // false; values assigned before that point stay assigned.
                NOfCanisters = (int)myArgs.Element("NOfCanisters");
                // The total read here is what ManageOptionalBoards later shares across the boards.
                NOfCircuits = (int)myArgs.Element("NOfCircuits");
                //---macchina presenza spillamento
                HasCanSensor = (bool)myArgs.Element("HasCanSensor");
                //---cap management
                bool? myXmlReadValue = null;
                try
                {
                    // An empty or missing HasCap element, or an unparsable one, leaves the value
                    // null. ValidateData then infers the cap state from the IO flags.
                    if (!string.IsNullOrEmpty(myArgs.Element("HasCap")?.Value))
                        myXmlReadValue = (bool)myArgs.Element("HasCap");
                }
                catch
                {
                }
                // Assigned through the setter so that HasCap change events fire as well.
                XmlHasCap = myXmlReadValue;
                // The &= evaluates the cap load even after an earlier failure. The && used below
                // skips later loads once the result is already false.
                myResult &= (CapSettings as TELREVEXCapSettings).FromXElement(myArgs.Element("CapSettings"));
                //---------------------------
                HasElevator = (bool)myArgs.Element("HasElevator");
                // HasElevator is read even after a failure, but the elevator load is skipped once
                // the result is already false.
                myResult = myResult && (ElevatorFeatures as TELREVEXElevatorFeatures).FromXElement(myArgs.Element("ElevatorFeatures"));
                // Read even when an earlier load failed; only the PuncherSettings load below is
                // skipped in that case.
                HasPuncher = (bool)myArgs.Element("HasPuncher");
                myResult = myResult && PuncherSettings.FromXElement(myArgs.Element("PuncherSettings"));
                //---dosaggio volumetrico
                try
                {
                    // An unknown name throws from Enum.Parse and is only logged, so the earlier
                    // value stays.
                    DefaultDispensingType = (E_DispensingType)Enum.Parse(typeof(E_DispensingType),
                    myArgs.Element("DefaultDispensingType").Value);
                }
                catch
                {
                    // If the element is missing, this line throws inside the catch; the outer
                    // handler then returns false.
                    _Log.WarnFormat("DefaultDispensingType not recognized: {0}", myArgs.Element("DefaultDispensingType").Value);
                }
                //--- --------------------------
                if (myArgs.Element("UseScaleForVolumetricDispensing") != null)
                    UseScaleForVolumetricDispensing = (bool)myArgs.Element("UseScaleForVolumetricDispensing");
                else
                    UseScaleForVolumetricDispensing = false;

                // This is read after UseScaleForVolumetricDispensing; a false HasScale resets that
                // value, the dispensing type and the order.
                HasScale = (bool)myArgs.Element("HasScale");
                // Read before the simultaneous settings; stored without checking it against the
                // available scales.
                CurrentScale = (int)myArgs.Element("CurrentScale");
                //Stand-Alone/dual/simultaneous
                IsSimultaneous = (bool)myArgs.Element("IsSimultaneous");
                // MaxSimultaneous is clamped by its setter, so NOfBoards and
                // AllowMultiBoardSimultaneousDispense affect the value stored.
                // AllowMultiBoardSimultaneousDispense is only read further down, so here it still
                // holds its earlier value.
                MaxSimultaneous = (int)myArgs.Element("MaxSimultaneous");
                // The three capacity values below have no fallback, so any of them missing makes
                // the load fail.
                MinDispensableAmountMl = (double)myArgs.Element("MinDispensableAmountMl");
                MaxDispensableCanCapacityLt = (double)myArgs.Element("MaxDispensableCanCapacityLt");
                MaxFlowRateLtSec = (double)myArgs.Element("MaxFlowRateLtSec");
                //--- --------------------------
                try
                {
                    // An unknown value is only logged, keeping the previous behaviour.
                    AgitationMultiBoardSynchBehaviour =
                        (E_TELREVEXMultiBoardAgitationSynchBehaviour)Enum.Parse(typeof(E_TELREVEXMultiBoardAgitationSynchBehaviour),
                        myArgs.Element("AgitationMultiBoardSynchBehaviour").Value);
                }
                catch
                {
                    _Log.WarnFormat("AgitationMultiBoardSynchBehaviour not recognized: {0}", myArgs.Element("AgitationMultiBoardSynchBehaviour").Value);
                }
                // Required element with no fallback; a missing one ends the load with false.
                AgitationMultiBoardSynchOffsetMSec = (int)myArgs.Element("AgitationMultiBoardSynchOffsetMSec");
                //---Available only for backward compatibility with old databases without these settings
                try
                {
                    // Any failure to read this element, not just its absence, sets 0.
                    FromCanistersPageAgitationDurationSec = (int)myArgs.Element("FromCanistersPageAgitationDurationSec");
                }
                catch
                {
                    // Older files without this element get 0, not the field default of 10.
                    FromCanistersPageAgitationDurationSec = 0;
                }
                //---Extouts
                IEnumerable<XElement> myExtOuts = myArgs.Element("ExtOuts").Elements();
                // The previous list is dropped, not merged with the file's items.
                ExtOuts = new ObservableCollection<TELREVEXExtOutItemConfiguration>();
                foreach (XElement myExtOut in myExtOuts)
                {
                    TELREVEXExtOutItemConfiguration myItem = new TELREVEXExtOutItemConfiguration();
                    myResult = myResult && myItem.FromXElement(myExtOut);
                    // ExtOuts that belong to boards beyond the current board count are dropped.
                    if (myItem.BoardIndex < NOfBoards)
                        ExtOuts.Add(myItem);
                }
                // The refresh intervals load into the existing child instance.
                myResult = myResult && AutomaticRefreshIntervals.FromXElement(myArgs.Element("AutomaticRefreshIntervals"));
                AllowMultiBoardSimultaneousDispense = (bool)myArgs.Element("AllowMultiBoardSimultaneousDispense");
                myResult = myResult && MultiCircuitsThresholds.FromXElement(myArgs.Element("MultiCircuitsThresholds"));
                try
                {
                    // A missing or unknown value falls back to DefaultFromCircuit instead of
                    // failing the load.
                    CanistersAgitationGroupAssociationMode = (E_CanisterAgitationGroupsAssociationMode)Enum.Parse(typeof(E_CanisterAgitationGroupsAssociationMode),
                                    myArgs.Element("CanistersAgitationGroupAssociationMode").Value);
                }
                catch
                {
                    CanistersAgitationGroupAssociationMode = E_CanisterAgitationGroupsAssociationMode.DefaultFromCircuit;
                }
                AgitationMultiBoardSynchOffsetMSec = (int)myArgs.Element("AgitationMultiBoardSynchOffsetMSec");
                // Optional flags from here on fall back to a fixed value when their element is
                // missing.
                IsBarcodeManaged = myArgs.Element("IsBarcodeManaged") != null ? (bool)myArgs.Element("IsBarcodeManaged") : false;
                IsIgnoreBarcodeEnabled = myArgs.Element("IsIgnoreBarcodeEnabled") != null ? (bool)myArgs.Element("IsIgnoreBarcodeEnabled") : false;
                IsIgnorePuncherEnabled = myArgs.Element("IsIgnorePuncherEnabled") != null ? (bool)myArgs.Element("IsIgnorePuncherEnabled") : false;
                AnalysisLogEnabled = myArgs.Element("AnalysisLogEnabled") != null ? (bool)myArgs.Element("AnalysisLogEnabled") : true;
                // Going through the setters, a value that differs from the current one is also
                // written to every board's control word during the load.
                IsAnalogInputAlarmBlocker = myArgs.Element("IsAnalogInputAlarmBlocker") != null ? (bool)myArgs.Element("IsAnalogInputAlarmBlocker") : false;
                IsLevelAlarmBlocker = myArgs.Element("IsLevelAlarmBlocker") != null ? (bool)myArgs.Element("IsLevelAlarmBlocker") : false;
                // A missing factor gives the same 5.3 used as the field default.
                AbsorptionConversionFactor = myArgs.Element("AbsorptionConversionFactor") != null ? (double)myArgs.Element("AbsorptionConversionFactor") : 5.3;
                try
                {
                    // A malformed value here is logged and the load continues, leaving the result
                    // unchanged.
                    CanistersNumberChangedInComunicationTool = myArgs.Element("CanistersNumberChangedInComunicationTool") != null ? (bool)myArgs.Element("CanistersNumberChangedInComunicationTool") : false;
                    if (CanistersNumberChangedInComunicationTool)
                        PreviousNumberOfCanisters = myArgs.Element("PreviousNumberOfCanisters") != null ? (int)myArgs.Element("PreviousNumberOfCanisters") : 0;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                try
                {
                    // Any missing or unknown value gives Standard; a false HasScale has already
                    // forced Standard earlier in the load.
                    DispensingOrder = (E_DispensingOrder)Enum.Parse(typeof(E_DispensingOrder), myArgs.Element("DispensingOrder").Value);
                }
                catch
                {
                    DispensingOrder = E_DispensingOrder.Standard;
                }
                //Combined:
                MaxCombinedBufferSize = myArgs.Element("MaxCombinedBufferSize") != null ? (int)myArgs.Element("MaxCombinedBufferSize") : 30;
                // A missing element gives 60, as for a new object.
                MaxCombinedItemAliveMinutes = myArgs.Element("MaxCombinedItemAliveMinutes") != null ? (int)myArgs.Element("MaxCombinedItemAliveMinutes") : 60;
                try
                {
                    CombinedOnRefillMode = (E_TelrevexCombinedOnRefillMode)Enum.Parse(typeof(E_TelrevexCombinedOnRefillMode),
                                    myArgs.Element("CombinedOnRefillMode").Value);
                }
                catch
                {
                    // A missing or unknown value gives KeepAlways.
                    CombinedOnRefillMode = E_TelrevexCombinedOnRefillMode.KeepAlways;
                }
                try
                {
                    CombinedMode = (E_TelrevexCombinedMode)Enum.Parse(typeof(E_TelrevexCombinedMode),
                                    myArgs.Element("CombinedMode").Value);
                }
                catch
                {
                    CombinedMode = E_TelrevexCombinedMode.WithRamps;
                }
                try
                {
                    // A missing or unknown value gives None.
                    FormulaSortMode = (E_FormulaSortMode)Enum.Parse(typeof(E_FormulaSortMode), myArgs.Element("FormulaSortMode").Value);
                }
                catch
                {
                    FormulaSortMode = E_FormulaSortMode.None;
                }
                //Can?
                XElement myPlaceCanSettingsElement = myArgs.Element(nameof(PlaceCanSettings));
                // When the element is missing, the place-can settings keep their current values
                // and the result is not affected.
                if (myPlaceCanSettingsElement != null)
                    myResult = myResult && ((TELREVEXPlaceCanSettings)PlaceCanSettings).FromXElement(myPlaceCanSettingsElement);

                XElement myRemoveCanSettingsElement = myArgs.Element(nameof(RemoveCanSettings));
                // Same optional handling for the remove-can settings.
                if (myRemoveCanSettingsElement != null)
                    myResult = myResult && ((TELREVEXRemoveCanSettings)RemoveCanSettings).FromXElement(myRemoveCanSettingsElement);
                // Boards load only when everything before succeeded, and All stops at the first
                // board that fails.
                myResult = myResult && _BoardSettings.All(item => item.Load());
                // Runs last because it edits the IO flags that the board loads just filled in, and
                // it may infer XmlHasCap from them.
                myResult = myResult && ValidateData();
            }
            catch (Exception ex)
            {
                myResult = false;
                _Log.Error("Runtime error", ex);
            }
            finally
            {
                // Cleared whether the load succeeded, returned false or threw.
                LoadingOrSavingData = false;
            }
            return myResult;
        }

        /// <summary>
        /// Builds the XML and then saves each board file separately. Board files are not part of
        /// the returned element. An exception returns null.
        /// </summary>
        public override XElement ToXElement()
        {
            // Stays null if anything below throws.
            XElement myResult = null;
            LoadingOrSavingData = true;
            try
            {
                // One log line captures every scalar setting before the XML is built.
                _Log.Info($"Saving dispenser features: Status={Status}," +
                    $"NOfBoards={NOfBoards},NOfCanisters={NOfCanisters},NOfCircuits={NOfCircuits}," +
                    $"HasCanSensor={HasCanSensor},HasCap={XmlHasCap},HasElevator={HasElevator},HasPuncher={HasPuncher}," +
                    $"HasScale={HasScale},UseScaleForVolumetricDispensing={UseScaleForVolumetricDispensing}," +
                    $"IsSimultaneous={IsSimultaneous},MaxSimultaneous={MaxSimultaneous}," +
                    $"DefaultDispensingType={DefaultDispensingType},FormulaSortMode={FormulaSortMode},DispensingOrder={DispensingOrder}," +
                    $"AgitationMultiBoardSynchBehaviour={AgitationMultiBoardSynchBehaviour}," +
                    $"CanistersAgitationGroupAssociationMode={CanistersAgitationGroupAssociationMode},IsBarcodeManaged={IsBarcodeManaged}," +
                    $"IsIgnoreBarcodeEnabled={IsIgnoreBarcodeEnabled},IsIgnorePuncherEnabled={IsIgnorePuncherEnabled},AnalysisLogEnabled={AnalysisLogEnabled}," +
                    $"IsAnalogInputAlarmBlocker={IsAnalogInputAlarmBlocker},IsLevelAlarmBlocker={IsLevelAlarmBlocker},AbsorptionConversionFactor={AbsorptionConversionFactor}," +
                    $"MaxCalibrationSpeedPerc={MaxCalibrationSpeedPerc},MaxDefaultSpeedPerc={MaxDefaultSpeedPerc},MaxCombinedBufferSize={MaxCombinedBufferSize}," +
                    $"MaxCombinedItemAliveMinutes={MaxCombinedItemAliveMinutes},CombinedOnRefillMode={CombinedOnRefillMode},CombinedMode={CombinedMode}");
                // The child logs below only record which child items report SaveNeeded; they do
                // not save anything themselves.
                if (CastedCapSettings.SaveNeeded)
                {
                    _Log.Info($"Saving cap settings: Status={CastedCapSettings.Status},MovementTimeoutDSec={CastedCapSettings.MovementTimeoutDSec}," +
                        $"CapCommandBehaviour={CastedCapSettings.CapCommandBehaviour}," +
                        $"CapBehaviourDuringProduction={CastedCapSettings.CapBehaviourDuringProduction},OpenCapBehaviourBeforeDispense={CastedCapSettings.OpenCapBehaviourBeforeDispense}," +
                        $"CloseCapBehaviourAfterDispense={CastedCapSettings.CloseCapBehaviourAfterDispense}"
                        );
                }
                if (CastedElevatorFeatures.SaveNeeded)
                {
                    _Log.Info($"Saving elevator features: Status={CastedElevatorFeatures.Status},IsAutomatic={CastedElevatorFeatures.IsAutomatic},MovementTimeoutDSec={CastedElevatorFeatures.MovementTimeoutDSec}," +
                        $"HasEncoder={CastedElevatorFeatures.HasEncoder},EncoderResolutionMm={CastedElevatorFeatures.EncoderResolutionMm},EncoderTimeoutMSec={CastedElevatorFeatures.EncoderTimeoutMSec}," +
                        $"MaxHeightMm={CastedElevatorFeatures.MaxHeightMm},BeforePlaceCanElevatorMoveUpBehaviour={CastedElevatorFeatures.BeforePlaceCanElevatorMoveUpBehaviour}," +
                        $"AfterRemoveCanElevatorMoveDownBehaviour={CastedElevatorFeatures.AfterRemoveCanElevatorMoveDownBehaviour}," +
                        $"AfterLastRemoveCanElevatorMoveDownBehaviour={CastedElevatorFeatures.AfterLastRemoveCanElevatorMoveDownBehaviour}");
                    if (CastedElevatorFeatures.DelayAfterCanSensorSettings.SaveNeeded)
                    {
                        _Log.Info($"Saving elevator delay after sensor settings: Status={CastedElevatorFeatures.DelayAfterCanSensorSettings.Status}," +
                            $"DelayCSec={CastedElevatorFeatures.DelayAfterCanSensorSettings.DelayCSec}," +
                            $"DelaySteps={CastedElevatorFeatures.DelayAfterCanSensorSettings.DelaySteps}");
                    }
                }
                if (PuncherSettings.DelayAfterPunchedSensorSettings.SaveNeeded)
                {
                    _Log.Info($"Saving puncher settings: Status={PuncherSettings.Status}," +
                        $"DelayCSec={PuncherSettings.DelayAfterPunchedSensorSettings.DelayCSec}," +
                        $"DelaySteps={PuncherSettings.DelayAfterPunchedSensorSettings.DelaySteps}");
                }
                if (AutomaticRefreshIntervals.SaveNeeded)
                {
                    _Log.Info($"Saving AutomaticRefreshIntervals settings:Status={AutomaticRefreshIntervals.Status},CheckForRefreshNeededIntervalMSec={AutomaticRefreshIntervals.CheckForRefreshNeededIntervalMSec}," +
                        $"GeneralStatusDuringOperationIntervalMSec={AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec}," +
                        $"GeneralStatusDuringStandByIntervalMSec={AutomaticRefreshIntervals.GeneralStatusDuringStandByIntervalMSec}," +
                        $"MiscellaneusStatusDuringStandByMSec={AutomaticRefreshIntervals.MiscellaneusStatusDuringStandByMSec}," +
                        $"PumpStatusDuringOperationIntervalMSec={AutomaticRefreshIntervals.PumpStatusDuringOperationIntervalMSec}");
                }
                if (MultiCircuitsThresholds.SaveNeeded)
                {
                    _Log.Info($"Saving multi circuits thresholds settings: Status={MultiCircuitsThresholds.Status},GravimetricMinMlPerCircuit={MultiCircuitsThresholds.GravimetricMinMlPerCircuit}," +
                        $"VolumetricMinMlPerCircuit={MultiCircuitsThresholds.VolumetricMinMlPerCircuit}");
                }
                if (((TELREVEXPlaceCanSettings)PlaceCanSettings).SaveNeeded)
                {
                    _Log.Info($"Saving place can settings: Status={((TELREVEXPlaceCanSettings)PlaceCanSettings).Status},TimeOutSec={PlaceCanSettings.TimeOutSec}");
                    if (PlaceCanSettings.CanSensorSynchSettings.SaveNeeded)
                    {
                        _Log.Info($"Saving place can synch settings: Status={PlaceCanSettings.CanSensorSynchSettings.Status},Enabled={PlaceCanSettings.CanSensorSynchSettings.Enabled}," +
                            $"FilterSec={PlaceCanSettings.CanSensorSynchSettings.FilterSec}");
                    }
                }
                if (((TELREVEXRemoveCanSettings)RemoveCanSettings).SaveNeeded)
                {
                    _Log.Info($"Saving remove can settings: Status={((TELREVEXRemoveCanSettings)RemoveCanSettings).Status},TimeOutSec={RemoveCanSettings.TimeOutSec}");
                    if (RemoveCanSettings.CanSensorSynchSettings.SaveNeeded)
                    {
                        _Log.Info($"Saving remove can synch settings: Status={RemoveCanSettings.CanSensorSynchSettings.Status},Enabled={RemoveCanSettings.CanSensorSynchSettings.Enabled}," +
                            $"FilterSec={RemoveCanSettings.CanSensorSynchSettings.FilterSec}");
                    }
                }
                // Only ExtOuts that report SaveNeeded are logged.
                foreach (TELREVEXExtOutItemConfiguration myExtOut in _ExtOuts)
                {
                    if (myExtOut.SaveNeeded)
                    {
                        _Log.Info($"Saving ExtOut ({myExtOut.Index}) settings: Status={myExtOut.Status},BoardIndex={myExtOut.BoardIndex},TimeOnMsec={myExtOut.TimeOnMsec},TimeOffMsec={myExtOut.TimeOffMsec}," +
                            $"BlinkTimeOnDsec={myExtOut.BlinkTimeOnDsec},BlinkTimeOffDsec={myExtOut.BlinkTimeOffDsec}");
                    }
                }

                // Element names match the ones FromXElement reads; renaming one here stops
                // existing files from loading that value.
                myResult = new XElement(ClassName,
                    new XElement("NOfBoards", NOfBoards),
                    new XElement("NOfCanisters", NOfCanisters),
                    new XElement("NOfCircuits", NOfCircuits),
                    new XElement("HasCanSensor", HasCanSensor),
                    new XElement("HasCap", XmlHasCap),
                    new XElement("CapSettings", (CapSettings as TELREVEXCapSettings).ToXElement()),
                    new XElement("HasElevator", HasElevator),
                    new XElement("ElevatorFeatures", (ElevatorFeatures as TELREVEXElevatorFeatures).ToXElement()),
                    new XElement("HasPuncher", HasPuncher),
                    new XElement("PuncherSettings", PuncherSettings.ToXElement()),
                    new XElement("HasScale", HasScale),
                    new XElement("UseScaleForVolumetricDispensing", UseScaleForVolumetricDispensing),
                    new XElement("CurrentScale", CurrentScale),
                    new XElement("IsSimultaneous", IsSimultaneous),
                    new XElement("MaxSimultaneous", MaxSimultaneous),
                    new XElement("DefaultDispensingType", DefaultDispensingType),
                    new XElement("FormulaSortMode", FormulaSortMode),
                    new XElement("MinDispensableAmountMl", MinDispensableAmountMl),
                    new XElement("MaxDispensableCanCapacityLt", MaxDispensableCanCapacityLt),
                    new XElement("MaxFlowRateLtSec", MaxFlowRateLtSec),
                    new XElement("AgitationMultiBoardSynchBehaviour", AgitationMultiBoardSynchBehaviour),
                    new XElement("FromCanistersPageAgitationDurationSec", FromCanistersPageAgitationDurationSec),
                    new XElement("AgitationMultiBoardSynchOffsetMSec", AgitationMultiBoardSynchOffsetMSec),
                    new XElement("ExtOuts", ExtOuts.Select(myExtOut => myExtOut.ToXElement())),
                    new XElement("AutomaticRefreshIntervals", AutomaticRefreshIntervals.ToXElement()),
                    new XElement("AllowMultiBoardSimultaneousDispense", AllowMultiBoardSimultaneousDispense),
                    new XElement("MultiCircuitsThresholds", MultiCircuitsThresholds.ToXElement()),
                    new XElement("CanistersAgitationGroupAssociationMode", CanistersAgitationGroupAssociationMode),
                    new XElement("IsBarcodeManaged", IsBarcodeManaged),
                    new XElement("IsIgnoreBarcodeEnabled", IsIgnoreBarcodeEnabled),
                    new XElement("IsIgnorePuncherEnabled", IsIgnorePuncherEnabled),
                    new XElement("AnalysisLogEnabled", AnalysisLogEnabled),
                    new XElement("IsAnalogInputAlarmBlocker", IsAnalogInputAlarmBlocker),
                    new XElement("IsLevelAlarmBlocker", IsLevelAlarmBlocker),
                    new XElement("AbsorptionConversionFactor", AbsorptionConversionFactor),
                    new XElement("CanistersNumberChangedInComunicationTool", CanistersNumberChangedInComunicationTool),
                    new XElement("PreviousNumberOfCanisters", PreviousNumberOfCanisters),
                    new XElement("DispensingOrder", DispensingOrder),
                    new XElement("MaxCombinedBufferSize", MaxCombinedBufferSize),
                    new XElement("MaxCombinedItemAliveMinutes", MaxCombinedItemAliveMinutes),
                    new XElement("CombinedOnRefillMode", CombinedOnRefillMode),
                    new XElement("CombinedMode", CombinedMode),
                    new XElement(nameof(PlaceCanSettings), ((TELREVEXPlaceCanSettings)PlaceCanSettings).ToXElement()),
                    new XElement(nameof(RemoveCanSettings), ((TELREVEXRemoveCanSettings)RemoveCanSettings).ToXElement()));
                // ValidateData runs after the XML is built, so IO changes and an inferred HasCap
                // appear in board files but not in this element until the next save.
                ValidateData();
                // Each board saves its own file; a failure stops the loop, and boards saved
                // earlier keep their new files.
                foreach (TELREVEXBoardSettings myBoardSettings in _BoardSettings)
                    myBoardSettings.Save();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // The caller receives null, while board files saved before the failure stay
                // written.
                myResult = null;
            }
            finally
            {
                LoadingOrSavingData = false;
            }
            return myResult;
        }

        public override bool ChangeStatusToModifiedRequiredForThisProperty(string pPropertyName)
        {
            // Speed limits do not mark the item as modified.
            if (pPropertyName.Equals(nameof(MaxCalibrationSpeedPerc)) || pPropertyName.Equals(nameof(MaxDefaultSpeedPerc)))
                return false;
            return base.ChangeStatusToModifiedRequiredForThisProperty(pPropertyName);
        }
        #endregion

        #region EventHandlers **********************************************************************        
        /// <summary>
        /// Raised only through OnCanistersStatusUCRefreshNeeded; nothing in this class raises it by
        /// itself.
        /// </summary>
        public event EventHandler CanistersStatusUCRefreshNeeded;
        public void OnCanistersStatusUCRefreshNeeded()
        {
            // With no subscribers the null-conditional call does nothing.
            CanistersStatusUCRefreshNeeded?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
