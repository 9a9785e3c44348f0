using System;
using System.ComponentModel;
using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    /// <summary>
    /// The settings page of one board (the advanced settings tree sets the board it shows).
    /// </summary>
    public class TELREVEXBoardSettingsVM : INotifyPropertyChanged
    {
        private TELREVEXBoardSettings _BoardSettingsParent;

        public event PropertyChangedEventHandler PropertyChanged;

        public TELREVEXBoardSettings BoardSettingsParent
        {
            get { return _BoardSettingsParent; }
            set
            {
                if (value != _BoardSettingsParent)
                {
                    _BoardSettingsParent = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BoardSettingsParent"));
                }
            }
        }
    }

    /// <summary>
    /// The recirculation tab of a circuit: the circuit's recirculation settings on its dispenser.
    /// </summary>
    public class TELREVEXRecirculationSettingsVM
    {
        public TELREVEXRecirculationSettingsVM(TELREVEXCircuitRecirculationSettings pSettings, SAETPCPRev1Dispenser pDispenserParent)
        {
            Settings = pSettings;
            DispenserParent = pDispenserParent;
        }

        public TELREVEXCircuitRecirculationSettings Settings { get; private set; }

        public SAETPCPRev1Dispenser DispenserParent { get; private set; }
    }

    /// <summary>
    /// The alarms list of the status page: the dispenser's alarms manager and its alarm events.
    /// </summary>
    public class TELREVEXAlarmsVM
    {
        public TELREVEXAlarmsVM(SAETPCPRev1Dispenser pDispenserParent)
        {
            Manager = pDispenserParent.AlarmsManager;
        }

        public IAlarmsManager Manager { get; private set; }

        public IAlarmEventList AlarmEvents
        {
            get { return Manager?.AlarmEvents; }
        }
    }
}
