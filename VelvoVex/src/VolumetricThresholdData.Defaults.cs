namespace VelvoVex
{
    public partial class VolumetricThresholdData
    {
        /// <summary>Maximum pump speed of the circuit this threshold belongs to.</summary>
        public virtual double MaxSpeed
        {
            get { return (_Parent != null) ? _Parent.MaxSpeed : 0; }
        }

        /// <summary>Steps per ml used where no calibration point covers the request.</summary>
        public virtual double DefaultVolumetricCalibration
        {
            get { return (_Parent != null) ? _Parent.DefaultVolumetricCalibration : 0; }
        }
    }
}
