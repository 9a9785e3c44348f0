/*
 * Models one pump on the manual commands page. Its speed is held as an unsigned rpm plus a
 * direction, and is exposed also as the signed rpm used by the board's manual speed area and as a
 * percentage. Speed, direction and working state report their changes through PropertyChanged so
 * the page refreshes. EditEnabled, a separate notifying object, carries which manual commands the
 * page offers for the pump.
 */
using System;
using System.ComponentModel;
using hDispenserInterfaces;

namespace syriRo.Protocol
{
    /// <summary>
    /// Manual speed and direction of one pump (2 bytes of the manual speed area: the speed in rpm,
    /// negative for reverse), and what the manual commands page may do with it now.
    /// </summary>
    public class TELREVEXPumpManualSpeedItem : INotifyPropertyChanged
    {
        private Int16 _SpeedRpm;
        private E_TELREVEXMotorDirection _Direction;
        private bool _IsWorking;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pump index over all boards (0-based).
        /// </summary>
        public int PumpIndex { get; set; }

        public ICircuit ParentCircuit { get; set; }

        public TELREVEXPumpManualSpeedItemEditEnabled EditEnabled { get; } = new TELREVEXPumpManualSpeedItemEditEnabled();

        /// <summary>
        /// Magnitude only, with the direction kept apart; LimitedSpeedPerc is derived from it, so
        /// its change is raised here too.
        /// </summary>
        public Int16 SpeedRpm
        {
            get { return _SpeedRpm; }
            set
            {
                if (_SpeedRpm != value)
                {
                    _SpeedRpm = value;
                    OnPropertyChanged("SpeedRpm");
                    OnPropertyChanged("LimitedSpeedPerc");
                }
            }
        }

        public E_TELREVEXMotorDirection Direction
        {
            get { return _Direction; }
            set
            {
                if (_Direction != value)
                {
                    _Direction = value;
                    OnPropertyChanged("Direction");
                }
            }
        }

        /// <summary>
        /// The speed as the board holds it: reverse is negative.
        /// </summary>
        public Int16 SignedSpeedRpm
        {
            // For example, Reverse at 300 gives -300; the negation is done in int and cast back.
            get { return (Int16)(Direction == E_TELREVEXMotorDirection.Reverse ? -SpeedRpm : SpeedRpm); }
            set
            {
                // Direction comes from the sign and SpeedRpm from the magnitude, so -300 gives
                // Reverse and 300, and zero counts as Forward; the change is raised as Direction
                // and SpeedRpm, not under this property's name.
                Direction = value < 0 ? E_TELREVEXMotorDirection.Reverse : E_TELREVEXMotorDirection.Forward;
                SpeedRpm = (Int16)Math.Abs((int)value);
            }
        }

        public double LimitedSpeedPerc
        {
            get { return TELREVEXDefault.GetSpeedPercFromRpm(SpeedRpm); }
            // Setting a percentage stores the rpm it converts to, so reading back yields the
            // percentage of that rpm.
            set { SpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value); }
        }

        public bool IsWorking
        {
            get { return _IsWorking; }
            set
            {
                if (_IsWorking != value)
                {
                    _IsWorking = value;
                    OnPropertyChanged("IsWorking");
                }
            }
        }

        protected void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }

    /// <summary>
    /// Which manual commands the page offers for a pump.
    /// </summary>
    public class TELREVEXPumpManualSpeedItemEditEnabled : INotifyPropertyChanged
    {
        private bool _StartEnabled;
        private bool _StopEnabled;
        private bool _EditSpeedEnabled;
        private bool _EditDirectionEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool StartEnabled { get { return _StartEnabled; } set { Set(ref _StartEnabled, value, "StartEnabled"); } }

        public bool StopEnabled { get { return _StopEnabled; } set { Set(ref _StopEnabled, value, "StopEnabled"); } }

        public bool EditSpeedEnabled { get { return _EditSpeedEnabled; } set { Set(ref _EditSpeedEnabled, value, "EditSpeedEnabled"); } }

        public bool EditDirectionEnabled { get { return _EditDirectionEnabled; } set { Set(ref _EditDirectionEnabled, value, "EditDirectionEnabled"); } }

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so rewriting the same state
        /// leaves the page undisturbed.
        /// </summary>
        private void Set(ref bool pField, bool pValue, string pPropertyName)
        {
            if (pField != pValue)
            {
                pField = pValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
    }
}
