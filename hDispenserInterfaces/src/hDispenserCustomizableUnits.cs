/*
 * Holds a separate set of display units for levels, fill-ups, capacities, components and bases,
 * built and notified the same way as the base units. Each setter replaces the reference only when
 * a different object is assigned, then raises PropertyChanged with the property name. Callers
 * change a unit by assigning a new object.
 */
using hUnitConverter;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public class hDispenserCustomizableUnits : INotifyPropertyChanged
    {
        public hDispenserCustomizableUnits()
        {
            // Four of the five units share Factor 1000, the "lt" symbol and 0 to 3 digits. Each
            // property still gets its own instance, so replacing one leaves the others untouched.
            CurrentLevelUnit = new SingleBlockUnit() { Factor = 1000, MinDigits = 0, MaxDigits = 3, Symbol = "lt", IsByWeight = false };
            FillUpUnit = new SingleBlockUnit() { Factor = 1000, MinDigits = 0, MaxDigits = 3, Symbol = "lt", IsByWeight = false };
            CapacityUnit = new SingleBlockUnit() { Factor = 1000, MinDigits = 0, MaxDigits = 3, Symbol = "lt", IsByWeight = false };
            // ComponentsUnit alone uses Factor 1, the "ml" symbol and at most 2 digits. Every unit
            // here sets IsByWeight to false explicitly.
            ComponentsUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 2, Symbol = "ml", IsByWeight = false };
            BasesUnit = new SingleBlockUnit { Factor = 1000, MinDigits = 0, MaxDigits = 3, Symbol = "lt", IsByWeight = false };
        }

        #region CurrentLevelUnit
        private IUnit _CurrentLevelUnit;
        public IUnit CurrentLevelUnit
        {
            get { return _CurrentLevelUnit; }
            set
            {
                // This is a reference comparison on IUnit, so an equal but distinct object still
                // counts as a change and raises the event.
                if (value != _CurrentLevelUnit)
                {
                    _CurrentLevelUnit = value;
                    OnPropertyChanged("CurrentLevelUnit");
                }
            }
        }
        #endregion

        #region CapacityUnit
        private IUnit _CapacityUnit;
        public IUnit CapacityUnit
        {
            get { return _CapacityUnit; }
            set
            {
                if (value != _CapacityUnit)
                {
                    _CapacityUnit = value;
                    OnPropertyChanged("CapacityUnit");
                }
            }
        }
        #endregion

        #region FillUpUnit
        private IUnit _FillUpUnit;
        public IUnit FillUpUnit
        {
            get { return _FillUpUnit; }
            set
            {
                if (value != _FillUpUnit)
                {
                    _FillUpUnit = value;
                    OnPropertyChanged("FillUpUnit");
                }
            }
        }
        #endregion

        #region ComponentsUnit
        private IUnit _ComponentsUnit;
        public IUnit ComponentsUnit
        {
            get { return _ComponentsUnit; }
            set
            {
                if (value != _ComponentsUnit)
                {
                    _ComponentsUnit = value;
                    OnPropertyChanged("ComponentsUnit");
                }
            }
        }
        #endregion

        #region BasesUnit
        private IUnit _BasesUnit;
        public IUnit BasesUnit
        {
            get { return _BasesUnit; }
            set
            {
                if (value != _BasesUnit)
                {
                    _BasesUnit = value;
                    OnPropertyChanged("BasesUnit");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// It is private, so only these setters raise PropertyChanged, and with no handler attached
        /// nothing happens.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
