/*
 * Gives a view one pump's configuration and four units taken from the dispenser's base units. The
 * units are copied once at construction by InitializeUnits, so the unit properties only return
 * those stored references and do not follow later changes to BaseUnits.
 */
using System;
using System.ComponentModel;
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hUnitConverter;

namespace syriRo.ViewModels
{
    public class TELREVEXPumpSettingsVM : INotifyPropertyChanged
    {
        #region Fields

        private ILog _Log;
        private TELREVEXPumpItemConfiguration _PumpSettings;
        private hVirtualDispenser _DispenserParent;
        private IUnit _AccelerationDecelerationUnit;
        private IUnit _SecondsUnit;
        private IUnit _RpmUnit;
        private IUnit _PercUnit;

        #endregion

        #region Constructor

        /// <summary>
        /// Both arguments are stored as given, and the dispenser must be assigned before
        /// InitializeUnits runs because that method reads BaseUnits through it.
        /// </summary>
        public TELREVEXPumpSettingsVM(TELREVEXPumpItemConfiguration pPumpSettings, hVirtualDispenser pDispenserParent)
        {
            try
            {
                _Log = LogManager.GetLogger(GetType().Name);
                _PumpSettings = pPumpSettings;
                _DispenserParent = pDispenserParent;
                // InitializeUnits logs and absorbs its own errors, so a failure there does not
                // abort construction.
                InitializeUnits();
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        #endregion

        #region Public properties

        public TELREVEXPumpItemConfiguration PumpSettings { get { return _PumpSettings; } }
        
        public IUnit AccelerationDecelerationUnit { get { return _AccelerationDecelerationUnit; } }

        public IUnit SecondsUnit { get { return _SecondsUnit; } }

        public IUnit RpmUnit { get { return _RpmUnit; } }

        public IUnit PercUnit { get { return _PercUnit; } }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion

        private void InitializeUnits()
        {
            // Units are assigned in order, so if one read fails, the units before it keep their
            // values and the rest stay null. The error is logged and not rethrown, which leaves
            // the object usable with some units missing.
            try
            {
                _AccelerationDecelerationUnit = _DispenserParent.BaseUnits.AccelerationDecelerationUnit;
                _SecondsUnit = _DispenserParent.BaseUnits.SecondsUnit;
                _RpmUnit = _DispenserParent.BaseUnits.RpmUnit;
                _PercUnit = _DispenserParent.BaseUnits.PercUnit;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }
    }
}
