/*
 * Mutable payload for the weight-changed event: a weight and a steady flag, set one by one after
 * construction.
 */
namespace hDefaultScalePCL
{
    public class ScaleWeightChangedEventArgs
    {
        double _ScaleWeight;
        /// <summary>
        /// Stays false unless set, so a sender that only fills ScaleWeight reports an unsteady
        /// reading.
        /// </summary>
        bool _IsSteady = false;

#region Properties
        public double ScaleWeight
        {
            get { return _ScaleWeight; }
            set { _ScaleWeight = value; }
        }

        public bool IsSteady
        {
            get { return _IsSteady; }
            set { _IsSteady = value; }
        }
#endregion

#region Constructors
        public ScaleWeightChangedEventArgs()
        : base()
        {
        }
#endregion

    }
}
