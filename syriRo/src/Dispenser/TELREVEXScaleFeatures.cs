/*
 * Holds the scale's maximum weight, resolution in grams and scale type, raising PropertyChanged
 * when one of them changes.
 */
using System.ComponentModel;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXScaleFeatures : IScaleFeatures
    {

        public TELREVEXScaleFeatures()
        {
        }

        /// <summary>
        /// Starts at 0 until a value is assigned.
        /// </summary>
        private double _ScaleMaxWeight = 0;

        public double ScaleMaxWeight
        {
            get { return _ScaleMaxWeight; }
            set
            {
                // Exact comparison of doubles: any different value, however small the difference,
                // raises a notification.
                if (value != _ScaleMaxWeight)
                {
                    _ScaleMaxWeight = value;
                    OnPropertyChanged("ScaleMaxWeight");
                }
            }
        }

        /// <summary>
        /// Defaults to 1 gram.
        /// </summary>
        private double _ScaleResolutionG = 1;
        public double ScaleResolutionG
        {
            get { return _ScaleResolutionG; }
            set
            {
                if (value != _ScaleResolutionG)
                {
                    _ScaleResolutionG = value;
                    OnPropertyChanged("ScaleResolutionG");
                }
            }
        }

        /// <summary>
        /// Starts as OS2300PlusSample until another type is assigned.
        /// </summary>
        private E_ScaleType _ScaleType = E_ScaleType.OS2300PlusSample;
        public E_ScaleType ScaleType
        {
            get { return _ScaleType; }
            set
            {
                if (value != _ScaleType)
                {
                    _ScaleType = value;
                    OnPropertyChanged("ScaleType");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

    }
}
