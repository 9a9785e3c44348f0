/*
 * Holds one flag of one board for data binding: its integer flag value, the board it belongs to, a
 * code, an optional display name and its current boolean state. Each stored property raises
 * PropertyChanged only when its setter actually changes the value, while BoardDisplayName and
 * DisplayName are worked out from other fields on each read.
 */
using System.ComponentModel;

namespace syriRo.ViewModels
{
    public class BindableFlag : INotifyPropertyChanged
    {

        private int _FlagIntValue;
        public int FlagIntValue
        {
            get { return _FlagIntValue; }
            set
            {
                // The equality check means assigning the value already held raises no event, so
                // bound views are not refreshed for nothing.
                if ( _FlagIntValue != value )
                {
                    _FlagIntValue = value;
                    OnPropertyChanged( "FlagIntValue" );
                }
            }
        }

        private int _BoardIndex;
        public int BoardIndex
        {
            get { return _BoardIndex; }
            set
            {
                if ( _BoardIndex != value )
                {
                    _BoardIndex = value;
                    OnPropertyChanged( "BoardIndex" );
                }
            }
        }
        public string BoardDisplayName
        {
            // Shows the zero-based index as one-based, so BoardIndex 0 reads "Board1" and
            // BoardIndex 2 reads "Board3".
            get { return string.Format( "Board{0}", BoardIndex + 1 ); }
        }
        public string DisplayName
        {
            get
            {
                // Falls back to Code when no display name is set: with _DisplayName null or empty
                // and Code "Ready", this returns "Ready".
                if (( null != _DisplayName ) && ( "" != _DisplayName ))
                {
                    return _DisplayName;
                }
                else
                {
                    return _Code;
                }
            }
            set
            {
                if (_DisplayName != value)
                {
                    _DisplayName = value;
                    OnPropertyChanged( "DisplayName" );
                }
            }
        }

        /// <summary>
        /// Both start empty rather than null, so DisplayName and Code return a string even when
        /// never assigned.
        /// </summary>
        private string _DisplayName = "";
        private string _Code = "";
        public string Code
        {
            get { return _Code; }
            set
            {
                if (_Code != value)
                {
                    _Code = value;
                    OnPropertyChanged( "Code" );
                }
            }
        }

        private bool _Value;
        public bool Value
        {
            get { return _Value; }
            set
            {
                if ( _Value != value )
                {
                    _Value = value;
                    OnPropertyChanged( "Value" );
                }
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Event to be fired when value of property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to fire the PropertyChanged event for the given property changes.
        /// </summary>
        /// <param name="pPropertyName">Property name that has changed.</param>
        protected virtual void OnPropertyChanged( string pPropertyName )
        {
            if ( null != PropertyChanged )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( pPropertyName ) );
            }
        }
        #endregion
    }
}
