using System.ComponentModel;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Base class for models to be used as the DataContext instances for Views.
    /// </summary>
    public class BaseModel
       : INotifyPropertyChanged
    {
        /// <summary>
        /// Event to be fired when value of property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to fire the PropertyChanged event for the given property changes.
        /// </summary>
        /// <param name="pPropertyName">Property name that has changed.</param>
        public virtual void OnPropertyChanged( string pPropertyName )
        {
            // With no subscribers the event field is null, so raising it unchecked would throw
            // NullReferenceException.
            if ( null != PropertyChanged )
            {
                // The sender is this model, and the name is passed on as given without being
                // checked against real properties.
                PropertyChanged( this, new PropertyChangedEventArgs( pPropertyName ) );
            }
        }
    }
}
