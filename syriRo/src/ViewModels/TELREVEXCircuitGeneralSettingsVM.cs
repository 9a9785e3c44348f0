/*
 * Gives a view the circuit and its parent dispenser's percent and millilitre units. Each unit is
 * read from the dispenser's base units on first access and then kept, so the constructor must
 * first resolve the parent dispenser that both unit getters read through.
 */
using System;
using System.ComponentModel;
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hUnitConverter;

namespace syriRo.ViewModels
{
    public class TELREVEXCircuitGeneralSettingsVM : INotifyPropertyChanged
    {
        #region Fields

        private ILog _Log;
        private TELREVEXCircuit _Circuit;
        private hVirtualDispenser _DispenserParent;
        private IUnit _PercUnit;
        private IUnit _MlUnit;

        #endregion

        #region Constructor

        public TELREVEXCircuitGeneralSettingsVM(TELREVEXCircuit pCircuit)
        {
            try
            {
                _Log = LogManager.GetLogger(GetType().Name);
                _Circuit = pCircuit;
                // The as cast gives null instead of throwing when the parent is not an
                // hVirtualDispenser, and both unit getters read BaseUnits through this field.
                _DispenserParent = _Circuit.ParentDispenser as hVirtualDispenser;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                // Rethrowing after logging lets a failed setup reach the caller rather than leave
                // a half-built view model.
                throw;
            }
        }

        #endregion

        #region Public properties

        public TELREVEXCircuit Circuit { get { return _Circuit; } }

        public IUnit PercUnit {
            get
            {
                // Once a unit is cached, later changes to BaseUnits are not seen; a null from
                // BaseUnits is fetched again on every read.
                if (_PercUnit == null)
                {
                    _PercUnit = _DispenserParent.BaseUnits.PercUnit;
                }
                return _PercUnit;
            }
        }

        public IUnit MlUnit {
            get
            {
                if (_MlUnit == null)
                {
                    _MlUnit = _DispenserParent.BaseUnits.MillilitersUnit;
                }
                return _MlUnit;
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        #endregion
    }
}
