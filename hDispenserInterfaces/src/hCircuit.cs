/*
 * A dispenser circuit is bundled from four parts: settings, local data, calibration and
 * calibration options. Initialize creates them through virtual factory methods, so a derived
 * circuit can supply its own types; the base supplies no calibration. Load and Save visit the
 * parts in a fixed order (settings, local data, calibration), skip the parts that are null or not
 * asked for, and fold the outcomes into one bool. SetChildrenStatus and
 * RestorePreviousChildrenStatus form a pair that saves and restores the status of the settings and
 * local data.
 */
using System;
using System.ComponentModel;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// A circuit (pump) of the dispenser with its settings, local data and calibration.
    /// </summary>
    public class hCircuit : ICircuit
    {
        /// <summary>
        /// Named "hCircuit" until Initialize replaces it with a logger named after the runtime
        /// type.
        /// </summary>
        protected velveVex.ILog _Log = velveVex.LogManager.GetLogger("hCircuit");

        protected IDispenser _ParentDispenser;
        private ICanister _ParentCanister;
        protected ICircuitSettings _Settings;
        protected ICircuitLocalData _LocalData;
        private IStorableBaseItem _Calibration;
        private IStorableBaseItem _CalibrationOptions;
        private E_SynchronizableItemStatus _PreviousSettingsStatus;
        private E_SynchronizableItemStatus _PreviousLocalDataStatus;

        /// <summary>
        /// Leaves every part null; until Initialize runs, Load and Save skip all parts and return
        /// true without doing anything.
        /// </summary>
        public hCircuit() { }

        public hCircuit(IDispenser pParent, int pIndex) : this()
        {
            Initialize(pParent, pIndex);
        }

        public ICircuitLocalData LocalData { get { return _LocalData; } }

        public ICircuitSettings Settings { get { return _Settings; } }

        public IDispenser ParentDispenser { get { return _ParentDispenser; } }

        public ICanister ParentCanister
        {
            get { return _ParentCanister; }
            set
            {
                if (value != _ParentCanister)
                {
                    _ParentCanister = value;
                    if (_Settings != null)
                        _Settings.ParentCanisterNumber = value != null ? value.Number : 0;
                    OnPropertyChanged("ParentCanister");
                }
            }
        }

        public IStorableBaseItem Calibration
        {
            get { return _Calibration; }
            set { if (value != _Calibration) { _Calibration = value; OnPropertyChanged("Calibration"); } }
        }

        public IStorableBaseItem CalibrationOptions
        {
            get { return _CalibrationOptions; }
            set { if (value != _CalibrationOptions) { _CalibrationOptions = value; OnPropertyChanged("CalibrationOptions"); } }
        }

        /// <summary>
        /// Overridden by dispenser-specific circuits to supply their own settings type.
        /// </summary>
        protected virtual ICircuitSettings GetSettingsNewInstance() { return new hCircuitSettings(); }

        protected virtual ICircuitLocalData GetLocalDataNewInstance() { return new hCircuitLocalData(); }

        /// <summary>The dispenser specific calibration; none in the base.</summary>
        protected virtual IStorableBaseItem GetCalibrationNewInstance() { return null; }

        /// <summary>
        /// Null in the base, like the calibration, so the calibration steps of Load and Save are
        /// skipped.
        /// </summary>
        protected virtual IStorableBaseItem GetCalibrationOptionsNewInstance() { return null; }

        public virtual void Initialize(IDispenser pDispenserParent, int pCircuitIndex)
        {
            try
            {
                _Log = velveVex.LogManager.GetLogger(this.GetType().Name);
                _ParentDispenser = pDispenserParent;

                _Settings = GetSettingsNewInstance();
                // Index is set before Settings.Initialize, and LocalData is created after the
                // settings, because hCircuitLocalData.Initialize reads Settings.Index to name its
                // file.
                _Settings.Index = pCircuitIndex;
                _Settings.Initialize(this);

                _LocalData = GetLocalDataNewInstance();
                _LocalData.Initialize(this);

                _Calibration = GetCalibrationNewInstance();
                _CalibrationOptions = GetCalibrationOptionsNewInstance();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Unlike Load and Save, a failure here is logged and then rethrown, so a
                // half-built circuit is not handed back silently.
                throw;
            }
        }

        public bool Load()
        {
            // The parameterless overload includes the calibration; the two-flag overload leaves it
            // out.
            return Load(true, true, true);
        }

        public bool Load(bool pSettings, bool pLocalData)
        {
            return Load(pSettings, pLocalData, false);
        }

        /// <summary>
        /// Each selected part is tried even if an earlier one fails; for example, if the settings
        /// fail and the local data loads, both are attempted and false is returned. An exception
        /// stops the parts that come after it.
        /// </summary>
        public virtual bool Load(bool pSettings, bool pLocalData, bool pCalibration)
        {
            bool res = true;
            try
            {
                if (pSettings && _Settings != null && !_Settings.Load())
                {
                    res = false;
                    _Log.Warn(string.Format("Unable to load circuit {0} settings file", _Settings.PumpNumber));
                }
                if (pLocalData && _LocalData != null && !_LocalData.Load())
                {
                    res = false;
                    // The ?. covers a missing Settings; the number in the message is then empty.
                    _Log.Warn(string.Format("Unable to load circuit {0} local data file", _Settings?.PumpNumber));
                }
                if (pCalibration && _Calibration != null && !_Calibration.Load())
                {
                    res = false;
                    _Log.Warn(string.Format("Unable to load circuit {0} calibration file", _Settings?.PumpNumber));
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }

        public bool Save()
        {
            return Save(true, true, true);
        }

        public bool Save(bool pSettings, bool pLocalData)
        {
            return Save(pSettings, pLocalData, false);
        }

        public virtual bool Save(bool pSettings, bool pLocalData, bool pCalibration)
        {
            bool res = true;
            try
            {
                if (pSettings && _Settings != null && !_Settings.Save())
                {
                    res = false;
                    _Log.Warn("Unable to save circuit settings");
                }
                if (pLocalData && _LocalData != null && !_LocalData.Save())
                {
                    res = false;
                    _Log.Warn("Unable to save circuit local data");
                }
                if (pCalibration && _Calibration != null && !_Calibration.Save())
                {
                    res = false;
                    _Log.Warn("Unable to save circuit calibration");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Each call overwrites the remembered statuses. If the status is A and SetChildrenStatus
        /// runs with B and then with C, a restore gives B, not A.
        /// </summary>
        public void SetChildrenStatus(E_SynchronizableItemStatus pStatus)
        {
            if (_Settings != null)
            {
                _PreviousSettingsStatus = _Settings.Status;
                _Settings.Status = pStatus;
            }
            if (_LocalData != null)
            {
                _PreviousLocalDataStatus = _LocalData.Status;
                _LocalData.Status = pStatus;
            }
        }

        public void RestorePreviousChildrenStatus()
        {
            if (_Settings != null)
                _Settings.Status = _PreviousSettingsStatus;
            if (_LocalData != null)
                _LocalData.Status = _PreviousLocalDataStatus;
        }

        /// <summary>
        /// Releases the settings and the local data.
        /// </summary>
        public virtual void Dispose()
        {
            _Settings?.Dispose();
            _LocalData?.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
