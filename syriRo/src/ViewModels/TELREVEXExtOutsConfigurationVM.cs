/*
 * Holds a list of ext-out item configurations and the one currently selected, raising a
 * property-change notification on each real change so a page can bind to them. Assigning a
 * non-empty list selects its first entry before the list change is announced.
 */
using System.Collections.Generic;
using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Logic behind ExtOuts configuration page.
    /// </summary>
    public class TELREVEXExtOutsConfigurationVM : BaseModel
    {
        #region Fields
        private List<TELREVEXExtOutItemConfiguration> _Configurations;
        private TELREVEXExtOutItemConfiguration _SelectedConfiguration;
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets reference to available configurations.
        /// </summary>
        public List<TELREVEXExtOutItemConfiguration> Configurations
        {
            get { return _Configurations; }
            set
            {
                // The same list reference assigned again does nothing: the selection is kept and
                // no notification fires.
                if (_Configurations != value)
                {
                    _Configurations = value;
                    try
                    {
                        // A null or empty list leaves the previous selection in place.
                        if (this._Configurations != null && this._Configurations.Count > 0)
                        {
                            // Going through the property means SelectedConfiguration's
                            // notification fires before the Configurations notification.
                            this.SelectedConfiguration = this._Configurations[0];
                        }
                    }
                    catch
                    {
                    }
                    this.OnPropertyChanged("Configurations");
                }
            }
        }

        /// <summary>
        /// Gets/Sets currently selected configuration.
        /// </summary>
        public TELREVEXExtOutItemConfiguration SelectedConfiguration
        {
            get { return _SelectedConfiguration; }
            set
            {
                if (this._SelectedConfiguration != value)
                {
                    this._SelectedConfiguration = value;
                    this.OnPropertyChanged("SelectedConfiguration");
                }
            }
        }
        #endregion
    }
}
