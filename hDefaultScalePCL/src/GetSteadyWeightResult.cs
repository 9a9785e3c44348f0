namespace hDefaultScalePCL
{
    using System.ComponentModel;

    /// <summary>
    /// Holds one scale reading; IsSteady starts false and Weight 0 until assigned.
    /// </summary>
    public class GetSteadyWeightResult : IGetSteadyWeightResult, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _IsSteady;
        private double _Weight;


        #region IGetSteadyWeightResult

        /// <summary>
        /// Determines whether [is steady].
        /// </summary>
        public bool IsSteady
        {
            get
            {
                return _IsSteady;
            }
            set
            {
                // Assigning the current value raises no event.
                if (value != this._IsSteady)
                {
                    this._IsSteady = value;
                    // The name must match the property name exactly, or bound views will not
                    // refresh.
                    OnPropertyChanged("IsSteady");
                }
            }

        }

        /// <summary>
        /// Gets the steady weight.
        /// OR
        /// Gets the momentary weight.
        /// </summary>
        public double Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                // Exact double comparison: any difference raises the event, but NaN never equals
                // itself, so assigning NaN raises it every time.
                if (value != this._Weight)
                {
                    this._Weight = value;
                    OnPropertyChanged("Weight");
                }
            }
        }

        #endregion


        #region PropertyChangedMaterial
        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="pPropertyName">Name of the p property.</param>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                //  Raise the PropertyChanged event, passing the name of the property whose value has changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
