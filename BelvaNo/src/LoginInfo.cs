/*
 * Holds the current login state (level id and name, operator id and name, logout flag and option
 * flags) and raises PropertyChanged whenever a setter receives a value different from the stored
 * one, so bound views can refresh. Each setter compares, stores, then notifies; assigning an equal
 * value raises nothing.
 */
using System.ComponentModel;

namespace BelvaNo
{
    public class LoginInfo : ILoginInfo, INotifyPropertyChanged
    {
        #region "Interface ILoginInfo"

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts at -1 until a level id is assigned; the operator id starts at -1 the same way.
        /// </summary>
        private int _CurrentLevelId = -1;
        public int CurrentLevelId 
        {
            get { return _CurrentLevelId; }
            set
            {
                if (value != _CurrentLevelId)
                {
                    _CurrentLevelId = value;
                    OnPropertyChanged("CurrentLevelId");
                }
            }
        }

        private string _CurrentLevelName = "";
        public string CurrentLevelName 
        {
            get { return _CurrentLevelName; }
            set
            {
                if (value != _CurrentLevelName)
                {
                    _CurrentLevelName = value;
                    OnPropertyChanged("CurrentLevelName");
                }
            }
        }

        private int _CurrentOperatorId = -1;
        public int CurrentOperatorId 
        {
            get { return _CurrentOperatorId; }
            set
            {
                if (value != _CurrentOperatorId)
                {
                    _CurrentOperatorId = value;
                    OnPropertyChanged("CurrentOperatorId");
                }
            }
        }

        private string _CurrentOperatorName="";
        public string CurrentOperatorName 
        {
            get { return _CurrentOperatorName; }
            set
            {
                if (value != _CurrentOperatorName)
                {
                    _CurrentOperatorName = value;
                    OnPropertyChanged("CurrentOperatorName");
                }
            }
        }

        private bool _IsLogoutLevel = false;
        public bool IsLogoutLevel 
        {
            get { return _IsLogoutLevel; }
            set
            {
                if (value != _IsLogoutLevel)
                {
                    _IsLogoutLevel = value;
                    OnPropertyChanged("IsLogoutLevel");
                }
            }
        }

        /// <summary>
        /// Starts null until an array is assigned.
        /// </summary>
        private bool[] _LoginAvailableOptions;
        public bool[] LoginAvailableOptions 
        {
            get { return _LoginAvailableOptions; }
            set
            {
                // Arrays compare by reference here, so changing elements inside the current array
                // raises no event; only assigning a different array instance, or null, does.
                if (value != _LoginAvailableOptions)
                {
                    _LoginAvailableOptions = value;
                    OnPropertyChanged("LoginAvailableOptions");
                }
            }
        }

        #region "Private methods"
        /// <summary>
        /// Runs after the backing field is updated, so subscribers reading the property see the new
        /// value.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        #endregion


        #endregion
    }
}
