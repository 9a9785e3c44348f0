/*
 * Keeps a list of agitation item configurations and the one currently selected, and raises a
 * property-change notification for each. Assigning a different non-empty list also selects its
 * first entry. When the new list is null or empty, the previous selection is kept.
 */
using velveVex;
using syriRo.Dispenser;
using System.Collections.Generic;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Consente di gestore successivamente le touch di agitazioni e le sue configurazioni
    /// </summary>
    public class TELREVEXAgitationsConfigurationVM:BaseModel
    {
        #region Private properties

        private List<TELREVEXAgitationItemConfiguration> _Configurations;

        private TELREVEXAgitationItemConfiguration _SelectedConfiguration;

        #endregion

        #region Public properties

        public List<TELREVEXAgitationItemConfiguration> Configurations
        {
            get
            {
                return _Configurations;
            }
            set
            {
                // The comparison is by reference. Assigning the same list instance again raises
                // nothing, so changes made inside the list are never announced from here.
                if (_Configurations!=value)
                {
                    _Configurations = value;
                    try
                    {
                        if (_Configurations!=null && _Configurations.Count>0)
                        {
                            // This goes through the property, so SelectedConfiguration raises its
                            // own notification before Configurations does.
                            SelectedConfiguration = _Configurations[0];
                        }
                    }
                    catch { }
                    OnPropertyChanged("Configurations");
                }
            }
        }
        
        public TELREVEXAgitationItemConfiguration SelectedConfiguration
        {
            get
            {
                return _SelectedConfiguration;
            }
            set
            {
                if (_SelectedConfiguration != value)
                {
                    _SelectedConfiguration = value;
                    OnPropertyChanged("SelectedConfiguration");
                }
            }
        }

        #endregion
    }
}
