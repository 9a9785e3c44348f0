/*
 * Keeps one configuration-area object for each board setting of a dispenser and runs bulk
 * operations over all of them: load, compare, save to files, and push pending changes to the
 * board. The constructor calls Initialize, which builds every area against the parent's
 * BoardCmdDrv. GetSerializableEnumerable is the single list that every bulk method walks, and each
 * pass handles its areas in parallel. Compare passes raise SynchWithBoardRequired when any area
 * still needs pushing. SynchWithBoard then writes those areas, can commit the touched EEPROM
 * sections, and reports the outcome through SynchWithBoardCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;
using syriRo.Protocol;
using hCommunicationProtocol.TELREVEX;
using hUnitConverter;
using Common = hStorageManagementPCL.Common;
using hDispenserInterfaces;
using hStorageManagementPCL;
using System.IO;
using System.Threading.Tasks;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Owns the area objects but not the parent dispenser. Disposing it only drops its references,
    /// so the exposed properties return null afterwards.
    /// </summary>
    public class TELREVEXDispenserConfiguration : IDisposable
    {
        private ILog _Log = null;
        /// <summary>
        /// Set once in Initialize. It supplies the BoardCmdDrv that every area and the EEPROM
        /// commits use, and the storage path used by SetAllChildrenDataPath.
        /// </summary>
        SAETPCPRev1Dispenser _Parent = null;

        /// <summary>
        /// Each of the following fields holds one configuration area. Every field must also be
        /// added in GetSerializableEnumerable and cleared in Dispose, or the bulk operations will
        /// skip it.
        /// </summary>
        private TELREVEXWriteIOControlWordArgs _IOConfiguration = null;

        private TELREVEXWriteIOActiveLevelConfigurationArgs _IOActiveLevels = null;

        private TELREVEXWriteAutomaticAgitationConfigurationArgs _AutomaticAgitation = null;

        private TELREVEXWriteExtOutConfigurationArgs _ExtOutConfiguration = null;
        private TELREVEXWriteExtOutPumpAssociationArgs _ExtOutPumpAssociation = null;

        private TELREVEXWriteCapTimeOutArgs _CapTimeOut = null;
        private TELREVEXWriteElevatorTimeOutArgs _ElevatorTimeOut = null;
        private TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs _ElevatorTimeOutFromEncoderSteps = null;
        private TELREVEXWriteElevatorCsecDelayAfterCanSensorArgs _ElevatorCsecDelayAfterCanSensor = null;
        private TELREVEXWriteElevatorStepsDelayAfterCanSensorDetectedArgs _ElevatorStepsDelayAfterCanSensor = null;
        private TELREVEXWriteMaxElevatorHeightArgs _MaxElevatorHeight = null;

        private TELREVEXWriteFeaturesControlWordArgs _FeaturesConfiguration = null;

        private TELREVEXWriteStartStopSpeedAccelerationArgs _StartStopSpeedAcceleration = null;

        private TELREVEXWritePumpsConfigurationArgs _PumpConfiguration = null;

        private TELREVEXWriteAnaloginInputThresholdsArgs _AnalogicInputThreshold = null;
        private TELREVEXWriteMaxSimultaneousCircuitsNumberArgs _MaxSimultaneous = null;
        private TELREVEXWriteManualCommandsTimeOutHBManagementArgs _HBManagementTimeout = null;
        private TELREVEXWriteTimeoutBlockedPumpArgs _TimeoutLockedPump = null;
        private TELREVEXWriteMinimumTimeLevelStatusArgs _MinTimeLevelStatus = null;
        private TELREVEXWriteElevatorCsecDelayAfterPuncherSensorDetectedArgs _ElevatorCsecDelayAfterPucherSensor = null;
        private TELREVEXWriteElevatorStepsDelayAfterPuncherSensorDetectedArgs _ElevatorStepsDelayAfterPucherSensor = null;
        private TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs _AnalogicInputMaxAvailableIncrement = null;
        private TELREVEXWriteEthernetConnectionSettingsArgs _EthernetSettings = null;

        private TELREVEXWritePumpsMotorPowerInDispenseModeArgs _PumpsMotorPowerInDispenseMode = null;
        private TELREVEXWritePumpsMotorPowerInBoostModeArgs _PumpsMotorPowerInBoostMode = null;

        #region Costructor

        /// <summary>
        /// The new object is not usable until Initialize has run, because every area field starts
        /// as null.
        /// </summary>
        public TELREVEXDispenserConfiguration(SAETPCPRev1Dispenser pParent)
        {
            Initialize(pParent);
        }

        #endregion

        #region Properties

        /// <summary>
        /// These properties give callers direct access to each area, for example to edit values
        /// before a compare or sync. They return null before Initialize has run and after Dispose.
        /// </summary>
        public TELREVEXWriteIOControlWordArgs IOConfiguration { get { return _IOConfiguration; } }

        public TELREVEXWriteIOActiveLevelConfigurationArgs IOActiveLevels { get { return _IOActiveLevels; } }

        public TELREVEXWriteAutomaticAgitationConfigurationArgs AutomaticAgitation { get { return _AutomaticAgitation; } }

        public TELREVEXWriteExtOutConfigurationArgs ExtOutConfiguration { get { return _ExtOutConfiguration; } }
        public TELREVEXWriteExtOutPumpAssociationArgs ExtOutPumpAssociation { get { return _ExtOutPumpAssociation; } }

        public TELREVEXWriteCapTimeOutArgs CapTimeOut { get { return _CapTimeOut; } }
        public TELREVEXWriteElevatorTimeOutArgs ElevatorTimeOut { get { return _ElevatorTimeOut; } }
        public TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs ElevatorTimeOutFromEncoderSteps { get { return _ElevatorTimeOutFromEncoderSteps; } }
        public TELREVEXWriteElevatorCsecDelayAfterCanSensorArgs ElevatorCsecDelayAfterCanSensor { get { return _ElevatorCsecDelayAfterCanSensor; } }
        public TELREVEXWriteElevatorStepsDelayAfterCanSensorDetectedArgs ElevatorStepsDelayAfterCanSensor { get { return _ElevatorStepsDelayAfterCanSensor; } }
        public TELREVEXWriteMaxElevatorHeightArgs MaxElevatorHeight { get { return _MaxElevatorHeight; } }

        public TELREVEXWriteFeaturesControlWordArgs FeaturesConfiguration { get { return _FeaturesConfiguration; } }

        public TELREVEXWriteStartStopSpeedAccelerationArgs StartStopSpeedAcceleration { get { return _StartStopSpeedAcceleration; } }

        public TELREVEXWritePumpsConfigurationArgs PumpConfiguration { get { return _PumpConfiguration; } }

        public TELREVEXWriteAnaloginInputThresholdsArgs AnalogicInputThreshold { get { return _AnalogicInputThreshold; } }
        public TELREVEXWriteMaxSimultaneousCircuitsNumberArgs MaxSimultaneous { get { return _MaxSimultaneous; } }
        public TELREVEXWriteManualCommandsTimeOutHBManagementArgs HBManagementTimeout { get { return _HBManagementTimeout; } }
        public TELREVEXWriteTimeoutBlockedPumpArgs TimeoutLockedPump { get { return _TimeoutLockedPump; } }
        public TELREVEXWriteMinimumTimeLevelStatusArgs MinTimeLevelStatus { get { return _MinTimeLevelStatus; } }
        public TELREVEXWriteElevatorCsecDelayAfterPuncherSensorDetectedArgs ElevatorCsecDelayAfterPucherSensor { get { return _ElevatorCsecDelayAfterPucherSensor; } }
        public TELREVEXWriteElevatorStepsDelayAfterPuncherSensorDetectedArgs ElevatorStepsDelayAfterPucherSensor { get { return _ElevatorStepsDelayAfterPucherSensor; } }
        public TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs AnalogicInputMaxAvailableIncrement { get { return _AnalogicInputMaxAvailableIncrement; } }


        public TELREVEXWriteEthernetConnectionSettingsArgs EthernetSettings { get { return _EthernetSettings; } }

        public TELREVEXWritePumpsMotorPowerInBoostModeArgs PumpsMotorPowerInBoostMode { get { return _PumpsMotorPowerInBoostMode; } }
        public TELREVEXWritePumpsMotorPowerInDispenseModeArgs PumpsMotorPowerInDispenseMode { get { return _PumpsMotorPowerInDispenseMode; } }

        #endregion

        #region Methods

        #region Initialization

        /// <summary>
        /// The logger is created first so the catch block can use it if building an area fails.
        /// Every area receives the same BoardCmdDrv instance. A second call replaces all areas with
        /// fresh instances, so any handlers or file paths set on the old ones are not carried over.
        /// </summary>
        internal void Initialize(SAETPCPRev1Dispenser pParent)
        {
            try
            {
                _Log = LogManager.GetLogger(GetType().Name);
                _Parent = pParent;

                _IOConfiguration = new TELREVEXWriteIOControlWordArgs(_Parent.BoardCmdDrv);

                _IOActiveLevels = new TELREVEXWriteIOActiveLevelConfigurationArgs(_Parent.BoardCmdDrv);
                _AutomaticAgitation = new TELREVEXWriteAutomaticAgitationConfigurationArgs(_Parent.BoardCmdDrv);

                _ExtOutConfiguration = new TELREVEXWriteExtOutConfigurationArgs(_Parent.BoardCmdDrv);
                _ExtOutPumpAssociation = new TELREVEXWriteExtOutPumpAssociationArgs(_Parent.BoardCmdDrv);

                _CapTimeOut = new TELREVEXWriteCapTimeOutArgs(_Parent.BoardCmdDrv);
                _ElevatorTimeOut = new TELREVEXWriteElevatorTimeOutArgs(_Parent.BoardCmdDrv);
                _ElevatorTimeOutFromEncoderSteps = new TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs(_Parent.BoardCmdDrv);
                _ElevatorCsecDelayAfterCanSensor = new TELREVEXWriteElevatorCsecDelayAfterCanSensorArgs(_Parent.BoardCmdDrv);
                _ElevatorStepsDelayAfterCanSensor = new TELREVEXWriteElevatorStepsDelayAfterCanSensorDetectedArgs(_Parent.BoardCmdDrv);
                _MaxElevatorHeight = new TELREVEXWriteMaxElevatorHeightArgs(_Parent.BoardCmdDrv);

                _FeaturesConfiguration = new TELREVEXWriteFeaturesControlWordArgs(_Parent.BoardCmdDrv);

                _StartStopSpeedAcceleration = new TELREVEXWriteStartStopSpeedAccelerationArgs(_Parent.BoardCmdDrv);

                _PumpConfiguration = new TELREVEXWritePumpsConfigurationArgs(_Parent.BoardCmdDrv);

                _AnalogicInputThreshold = new TELREVEXWriteAnaloginInputThresholdsArgs(_Parent.BoardCmdDrv);
                _MaxSimultaneous = new TELREVEXWriteMaxSimultaneousCircuitsNumberArgs(_Parent.BoardCmdDrv);
                _HBManagementTimeout = new TELREVEXWriteManualCommandsTimeOutHBManagementArgs(_Parent.BoardCmdDrv);
                _TimeoutLockedPump = new TELREVEXWriteTimeoutBlockedPumpArgs(_Parent.BoardCmdDrv);
                _MinTimeLevelStatus = new TELREVEXWriteMinimumTimeLevelStatusArgs(_Parent.BoardCmdDrv);
                _ElevatorCsecDelayAfterPucherSensor = new TELREVEXWriteElevatorCsecDelayAfterPuncherSensorDetectedArgs(_Parent.BoardCmdDrv);
                _ElevatorStepsDelayAfterPucherSensor = new TELREVEXWriteElevatorStepsDelayAfterPuncherSensorDetectedArgs(_Parent.BoardCmdDrv);

                _EthernetSettings = new TELREVEXWriteEthernetConnectionSettingsArgs(_Parent.BoardCmdDrv);
                _AnalogicInputMaxAvailableIncrement = new TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs(_Parent.BoardCmdDrv);

                _PumpsMotorPowerInBoostMode = new TELREVEXWritePumpsMotorPowerInBoostModeArgs(_Parent.BoardCmdDrv);
                _PumpsMotorPowerInDispenseMode = new TELREVEXWritePumpsMotorPowerInDispenseModeArgs(_Parent.BoardCmdDrv);

                _Log.Debug("New instance");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Rethrows after logging, so a constructor whose Initialize fails leaves the
                // caller with no instance.
                throw;
            }
        }

        /// <summary>
        /// Returns a lazy query over a fresh list. Every enumeration re-reads each area's
        /// SynchWithBoardRequired flag, so results taken before and after a sync can differ.
        /// </summary>
        private IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> GetSynchWithBoardRequiredEnumerable()
        {
            try
            {
                // The Where runs only when the query is enumerated, which is why the try block can
                // catch nothing from the filter itself.
                return GetSerializableEnumerable().Where(item => (item.SynchWithBoardRequired));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a new list on every call but fills it with the same area instances, in a fixed
        /// order. Adding to the returned list therefore does not add areas to this object.
        /// </summary>
        public IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> GetSerializableEnumerable()
        {
            try
            {
                // A concrete List lets callers enumerate the result more than once at no extra
                // cost, which the compare methods rely on.
                List<TELREVEXBaseRefreshableWriteableSerializableArea> myReturn = new List<TELREVEXBaseRefreshableWriteableSerializableArea>();

                myReturn.Add(_IOConfiguration);
                myReturn.Add(_IOActiveLevels);
                myReturn.Add(_AutomaticAgitation);

                myReturn.Add(_ExtOutConfiguration);
                myReturn.Add(_ExtOutPumpAssociation);

                myReturn.Add(_CapTimeOut);
                myReturn.Add(_ElevatorTimeOut);
                myReturn.Add(_ElevatorTimeOutFromEncoderSteps);
                myReturn.Add(_ElevatorCsecDelayAfterCanSensor);
                myReturn.Add(_ElevatorStepsDelayAfterCanSensor);
                myReturn.Add(_MaxElevatorHeight);

                myReturn.Add(_FeaturesConfiguration);

                myReturn.Add(_StartStopSpeedAcceleration);

                myReturn.Add(_PumpConfiguration);

                myReturn.Add(_AnalogicInputThreshold);
                myReturn.Add(_MaxSimultaneous);
                myReturn.Add(_HBManagementTimeout);
                myReturn.Add(_TimeoutLockedPump);
                myReturn.Add(_MinTimeLevelStatus);
                myReturn.Add(_ElevatorCsecDelayAfterPucherSensor);
                myReturn.Add(_ElevatorStepsDelayAfterPucherSensor);
                myReturn.Add(_AnalogicInputMaxAvailableIncrement);

                myReturn.Add(_EthernetSettings);

                myReturn.Add(_PumpsMotorPowerInBoostMode);
                myReturn.Add(_PumpsMotorPowerInDispenseMode);

                return myReturn;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Returns true only if every area's Load returns true. Any exception, including an
        /// AggregateException from the parallel loop, is logged and turned into false instead of
        /// being rethrown.
        /// </summary>
        public bool LoadAll()
        {
            bool myReturn = false;

            try
            {
                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myEnumerable = GetSerializableEnumerable();

                // The flag is set to true before the loop and only ever changes to false, so
                // concurrent writes from several threads cannot turn a failure back into success.
                myReturn = true;

                // Parallel.ForEach blocks until every area has finished, so myReturn is final when
                // the method returns. Each area's Load may run on a different thread.
                Parallel.ForEach(myEnumerable, (Action<TELREVEXBaseRefreshableWriteableSerializableArea>)((myItem) =>
                {
                    if (!myItem.Load())
                    {
                        myReturn = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                myReturn = false;

                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Task.Yield hands control back to the caller before any work begins, and Task.Run then
        /// runs the blocking LoadAll on the thread pool. Because LoadAll catches its own
        /// exceptions, this method usually reports failure as false rather than as an exception.
        /// </summary>
        public async Task<bool> LoadAllAsync()
        {
            bool myReturn = false;

            try
            {
                await Task.Yield();

                myReturn = await Task.Run(() => { return (LoadAll()); });
            }
            catch (Exception ex)
            {
                myReturn = false;
                _Log.Error("Runtime error", ex);
            }

            return (myReturn);
        }

        /// <summary>
        /// Runs Compare on every area in parallel, then raises SynchWithBoardRequired once if at
        /// least one area ended with its flag set. Unlike LoadAll, exceptions are rethrown to the
        /// caller.
        /// </summary>
        public void CompareAll()
        {
            try
            {
                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myEnumerable = GetSerializableEnumerable();

                Parallel.ForEach(myEnumerable, (Action<TELREVEXBaseRefreshableWriteableSerializableArea>) ((myItem) =>
                {
                    myItem.Compare();
                }));

                // This check runs only after the parallel loop has returned, so it sees the flags
                // as every Compare left them. The event fires on the calling thread, not on a
                // worker.
                if (myEnumerable.Where(item => (item.SynchWithBoardRequired)).ToList().Count > 0)
                {
                    OnSynchWithBoardRequired();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Task.Yield followed by Task.Run keeps the blocking CompareAll off the caller's thread.
        /// Exceptions from CompareAll pass through the await and are rethrown here after logging.
        /// </summary>
        public async Task CompareAllAsync()
        {
            try
            {
                await Task.Yield();

                await Task.Run(new Action(() => { CompareAll(); }));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Does the same as CompareAll, but each area runs its combined LoadAndCompare, so reading
        /// and checking happen area by area inside the parallel loop.
        /// </summary>
        public void LoadAndCompareAll()
        {
            try
            {
                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myEnumerable = GetSerializableEnumerable();

                Parallel.ForEach(myEnumerable, (Action<TELREVEXBaseRefreshableWriteableSerializableArea>) ((myItem) =>
                {
                    myItem.LoadAndCompare();
                }));

                if (myEnumerable.Where(item => (item.SynchWithBoardRequired)).ToList().Count > 0)
                {
                    OnSynchWithBoardRequired();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs LoadAndCompareAll on the thread pool. As with CompareAllAsync, failures are logged
        /// and rethrown.
        /// </summary>
        public async Task LoadAndCompareAllAsync()
        {
            try
            {
                await Task.Yield();

                await Task.Run(new Action(() => { LoadAndCompareAll(); }));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Every area gets the same folder: the station-owned Configuration section path with a
        /// Configuration subfolder appended. The folder is created if it does not exist yet. When
        /// pLoadAll is true, LoadAll runs after the paths are set, and its boolean result is
        /// discarded.
        /// </summary>
        public void SetAllChildrenDataPath(bool pLoadAll)
        {
            try
            {
                string myPath = _Parent.GetPathForSection(E_StorableItemSection.Configuration, E_StorableItemSectionOwner.Station, true);

                myPath = Path.Combine(myPath, "Configuration");

                // Creating the folder here, before any area uses the path, means a later SaveAll
                // does not depend on the folder already existing.
                if (!Common.ExistsDirectory(myPath))
                {
                    Common.CreateDirectory(myPath);
                }

                foreach (TELREVEXBaseRefreshableWriteableSerializableArea myArea in GetSerializableEnumerable())
                {
                    myArea.FilePath = myPath;
                }

                if (pLoadAll)
                {
                    LoadAll();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Mirrors LoadAll. The result is true only if every area's Save returns true, and
        /// exceptions are logged and reported as false rather than thrown.
        /// </summary>
        public bool SaveAll()
        {
            bool myReturn = false;

            try
            {
                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myEnumerable = GetSerializableEnumerable();

                myReturn = true;

                Parallel.ForEach(myEnumerable, (Action<TELREVEXBaseRefreshableWriteableSerializableArea>)((myItem) =>
                {
                    if (!myItem.Save())
                    {
                        myReturn = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                myReturn = false;

                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Pushes only the areas flagged for sync. When pSaveOnEEProm is true, it then commits each
        /// EEPROM section those areas belong to. The completed event reports true only if no area
        /// is still flagged and every commit returned NoError.
        /// </summary>
        public void SynchWithBoard(bool pSaveOnEEProm)
        {
            try
            {
                bool myReturn = true;

                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myEnumerable = GetSynchWithBoardRequiredEnumerable();

                // Grouping is materialised with ToList before the sync runs. This matters because
                // the lazy query would drop areas whose flag clears during the sync, and their
                // sections must still be committed. For example, three pending areas in two
                // sections give two groups and two SaveDataOnEEProm calls.
                List<IGrouping<E_TelrevexSTMEEPromSections, TELREVEXBaseRefreshableWriteableSerializableArea>> myGComposition =
                    myEnumerable.GroupBy(mySelected => (mySelected as IHasEEPromSection).EEPromSection).ToList();

                // Areas are written to the board in parallel. The EEPROM commits below start only
                // after every write has returned.
                Parallel.ForEach(myEnumerable, (Action<TELREVEXBaseRefreshableWriteableSerializableArea>)((myItem) =>
                {
                    myItem.SynchWithBoard();
                }));

                if ((pSaveOnEEProm) && (myGComposition != null))
                {
                    // The sections are committed one after another. A failing section sets the
                    // result to false but does not stop the remaining sections from being
                    // committed.
                    foreach (IGrouping<E_TelrevexSTMEEPromSections, TELREVEXBaseRefreshableWriteableSerializableArea> myGroup in myGComposition)
                    {
                        if (_Parent.BoardCmdDrv.SaveDataOnEEProm(myGroup.Key) != E_TelrevexSTMErrorCodes.NoError)
                        {
                            myReturn = false;
                        }
                    }
                }

                // Enumerating the lazy query again yields only areas that are still flagged. All
                // is therefore true exactly when no area remains pending, and an empty pending set
                // also counts as true.
                OnSynchWithBoardCompleted((myEnumerable.All(item => (item.SynchWithBoardRequired == false))) && myReturn);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Does the same as the other overload, limited to flagged areas whose EEPROM section
        /// equals pSection. Areas that do not implement IHasEEPromSection are skipped by the type
        /// check. When pSaveOnEEProm is true, the section is committed even if no area in it was
        /// pending.
        /// </summary>
        public void SynchWithBoard(E_TelrevexSTMEEPromSections pSection, bool pSaveOnEEProm)
        {
            try
            {
                bool myReturn = true;

                IEnumerable<TELREVEXBaseRefreshableWriteableSerializableArea> myEnumerable =
                    GetSynchWithBoardRequiredEnumerable()
                    .Where(item => ((item is IHasEEPromSection) && (((IHasEEPromSection)item).EEPromSection == pSection)));

                Parallel.ForEach(myEnumerable, (Action<TELREVEXBaseRefreshableWriteableSerializableArea>)((myItem) =>
                {
                    myItem.SynchWithBoard();
                }));

                if (pSaveOnEEProm)
                {
                    // A single commit decides the EEPROM part of the result, and any code other
                    // than NoError counts as failure.
                    myReturn = (_Parent.BoardCmdDrv.SaveDataOnEEProm(pSection) == E_TelrevexSTMErrorCodes.NoError);
                }

                // As in the other overload, the re-evaluated filter only contains areas of this
                // section that are still flagged, so the result ignores pending areas in other
                // sections.
                OnSynchWithBoardCompleted((myEnumerable.All(item => (item.SynchWithBoardRequired == false))) && myReturn);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first one.
        /// </summary>
        private bool disposedValue = false; // Per rilevare chiamate ridondanti

        /// <summary>
        /// Disposal only drops the references to the areas and the logger; it does not dispose the
        /// areas or the parent. Any method that reaches an area after this point will meet a null
        /// reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        _IOConfiguration = null;
                        _IOActiveLevels = null;

                        _AutomaticAgitation = null;

                        _ExtOutConfiguration = null;
                        _ExtOutPumpAssociation = null;

                        _CapTimeOut = null;
                        _ElevatorTimeOut = null;
                        _ElevatorTimeOutFromEncoderSteps = null;
                        _ElevatorCsecDelayAfterCanSensor = null;
                        _ElevatorStepsDelayAfterCanSensor = null;
                        _MaxElevatorHeight = null;

                        _FeaturesConfiguration = null;

                        _StartStopSpeedAcceleration = null;

                        _PumpConfiguration = null;

                        _AnalogicInputThreshold = null;
                        _MaxSimultaneous = null;
                        _HBManagementTimeout = null;
                        _TimeoutLockedPump = null;
                        _MinTimeLevelStatus = null;
                        _ElevatorCsecDelayAfterPucherSensor = null;
                        _ElevatorStepsDelayAfterPucherSensor = null;
                        _AnalogicInputMaxAvailableIncrement = null;

                        _EthernetSettings = null;

                        _PumpsMotorPowerInBoostMode = null;
                        _PumpsMotorPowerInDispenseMode = null;

                        _Log = null;
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }

                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Always disposes managed state, because the class has no finalizer that would call
        /// Dispose with false.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised by CompareAll and LoadAndCompareAll, at most once per call, after every area has
        /// been checked.
        /// </summary>
        public event EventHandler SynchWithBoardRequired;

        private void OnSynchWithBoardRequired()
        {
            SynchWithBoardRequired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The handler receives an args object whose Result carries the sync outcome. The args
        /// class does not derive from EventArgs, so handlers must use this delegate rather than
        /// EventHandler.
        /// </summary>
        public delegate void SynchWithBoardCompletedEventHandler(object sender, SynchWithBoardCompletedEventArgs e);

        public event SynchWithBoardCompletedEventHandler SynchWithBoardCompleted;

        public class SynchWithBoardCompletedEventArgs
        {
            public bool Result { get; set; }
        }

        /// <summary>
        /// Logs the outcome first, so it is recorded even when no handler is attached. Handlers run
        /// synchronously on the thread that called SynchWithBoard, so an exception thrown by a
        /// handler reaches that method's catch block and is rethrown.
        /// </summary>
        private void OnSynchWithBoardCompleted(bool pResult)
        {
            _Log.DebugFormat("SynchWithBoardComplete: {0}", pResult);
            if (SynchWithBoardCompleted != null)
            {
                SynchWithBoardCompletedEventArgs myArgs = new SynchWithBoardCompletedEventArgs();

                myArgs.Result = pResult;

                SynchWithBoardCompleted(this, myArgs);
            }
        }

        #endregion
    }
}
