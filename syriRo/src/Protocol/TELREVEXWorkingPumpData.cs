/*
 * Holds three pump readings (dispensing steps, suck-back steps and speed in rpm) as bindable
 * properties. Each setter stores a changed value and raises PropertyChanged with that property's
 * name.
 */
using System.ComponentModel;

namespace syriRo.Protocol
{
    public class TELREVEXWorkingPumpData : INotifyPropertyChanged
    {


        #region global variable
        private uint _DispensingSteps;
        public uint DispensingSteps
        {
            get { return _DispensingSteps; }
            set
            {
                // Returning early means assigning the value already held raises no event.
                if (_DispensingSteps == value) return;
                _DispensingSteps = value;
                // The string must match the property name exactly, or bound listeners won't
                // refresh.
                OnPropertyChanged("DispensingSteps");
            }
        }

        private uint _SuckBackSteps = 0;
        public uint SuckBackSteps
        {
            get { return _SuckBackSteps; }
            set
            {
                if (_SuckBackSteps == value) return;
                _SuckBackSteps = value;
                OnPropertyChanged("SuckBackSteps");
            }
        }

        /// <summary>
        /// Being a short, the speed can hold negative values, unlike the two uint step counts.
        /// </summary>
        private short _CurrentSpeedRpm = 0;
        public short CurrentSpeedRpm
        {
            get { return _CurrentSpeedRpm; }
            set
            {
                if (_CurrentSpeedRpm == value) return;
                _CurrentSpeedRpm = value;
                OnPropertyChanged("CurrentSpeedRpm");
            }
        }
        #endregion global variable

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string pPropertyName)
        {
            // With no subscribers the event is null, so the raise is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion INotifyPropertyChanged Members

    }

}
