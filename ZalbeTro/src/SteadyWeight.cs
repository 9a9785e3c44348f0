namespace ZalbeTro
{
    using HERO_UnitText;


    /// <summary>
    /// A weight as returned by the scale.
    /// Can manage (and hold the result in IsSteady variable) the "steady" portion of the weight
    /// </summary>
    public class SteadyWeight : Weight
    {
        /// <summary>
        /// Every constructor leaves this false; only the IsSteady setter changes it, so the creator
        /// of the reading has to mark it steady.
        /// </summary>
        private bool _IsSteady;

        /// <summary>
        /// Brand new SteadyWeight.
        /// Scale, PC, Device unit not set.
        /// weight zero
        /// IsSteady == false
        /// </summary>
        public SteadyWeight()
        {
        }
        /// <summary>
        /// New SteadyWeight with specified parent.
        /// Weight zero.
        /// IsSteady == false        
        /// </summary>
        /// <param name="pParent">scale</param>
        public SteadyWeight(IScale pParent)
            : base(pParent)
        {
        }
        /// <summary>
        /// New SteadyWeight with specified parent and specified scale weight.
        /// IsSteady == false
        /// </summary>
        /// <param name="pParent">scale</param>
        /// <param name="pScaleWeight">raw scale weight</param>
        public SteadyWeight(IScale pParent, double pScaleWeight)
            : base(pParent, pScaleWeight)
        {
        }
        /// <summary>
        /// New SteadyWeight with specified scale, PC, device units.
        /// IsSteady == false
        /// </summary>
        /// <param name="pScaleUnit">scale unit</param>
        /// <param name="pPCUnit">PC unit</param>
        /// <param name="pDeviceUnit">device unit</param>
        public SteadyWeight(Unit pScaleUnit, Unit pPCUnit, Unit pDeviceUnit)
            : base(pScaleUnit, pPCUnit, pDeviceUnit)
        {
        }
        /// <summary>
        /// New SteadyWeight with specified scale, PC, device units, and raw scale weight.
        /// IsSteady == false
        /// </summary>
        /// <param name="pScaleUnit">scale unit</param>
        /// <param name="pPCUnit">PC unit</param>
        /// <param name="pDeviceUnit">device unit</param>
        /// <param name="pScaleWeight">raw scale weight</param>
        public SteadyWeight(Unit pScaleUnit, Unit pPCUnit, Unit pDeviceUnit, double pScaleWeight)
            : base(pScaleUnit, pPCUnit, pDeviceUnit, pScaleWeight)
        {
        }


        /// <summary>
        /// weight steadyness
        /// </summary>
        public bool IsSteady
        {
            get
            {
                return _IsSteady;
            }
            set
            {
                // The value is stored without any check against the weight itself; steadiness is
                // whatever the caller last set.
                _IsSteady = value;
            }
        }

        public override object Clone()
        {
            // MemberwiseClone copies the IsSteady flag and every base field, so a clone keeps the
            // steadiness of the original; any field that refers to an object is shared with the
            // clone rather than copied.
            return this.MemberwiseClone();
        }

    }
}
