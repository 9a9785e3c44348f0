/*
 * Holds a list of input/output configurations and the one currently selected, raising a change
 * notification when either changes. Assigning a new non-empty list also selects its first item.
 */
using syriRo.Dispenser;
using hTELREVEXConnectionHelper;
using hTimers;
using hUnitConverter;
using System.Collections.Generic;

namespace syriRo.ViewModels
{
    /// <summary>
    /// The Model of Telrevex dispenser communication configuration
    /// </summary>
    public class TELREVEXInputOutputsConfigurationVM : BaseModel
    {
        private List<TELREVEXInputOutputConfiguration> _Configurations;
        /// <summary>
        /// Collection of configuration of telrevex
        /// </summary>
        public List<TELREVEXInputOutputConfiguration> Configurations
        {
            get
            {
                return _Configurations;
            }
            set
            {
                // Assigning the same list instance again does nothing, so items added to or
                // removed from the current list raise no notification.
                if (_Configurations != value)
                {
                    _Configurations = value;
                    try
                    {
                        //Put the first value as default selection
                        if (_Configurations != null && _Configurations.Count > 0)
                        {
                            // Goes through the property setter, so "SelectedConfiguration" is
                            // raised before "Configurations". A null or empty list leaves the
                            // previous selection unchanged.
                            SelectedConfiguration = _Configurations[0];
                        }
                    }
                    catch
                    { }

                    OnPropertyChanged("Configurations");
                }
            }
        }
        private TELREVEXInputOutputConfiguration _SelectedConfiguration;
        /// <summary>
        /// selectedvConfiguration of the user
        /// </summary>
        public TELREVEXInputOutputConfiguration SelectedConfiguration
        {
            get
            {
                return _SelectedConfiguration;
            }
            set
            {
                // Re-assigning the current value raises no notification.
                if (_SelectedConfiguration != value)
                {
                    _SelectedConfiguration = value;
                    OnPropertyChanged("SelectedConfiguration");
                }
            }
        }

    }
}
