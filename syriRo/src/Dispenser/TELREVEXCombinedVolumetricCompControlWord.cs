using syriRo.Protocol;
using System;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Volumetric compensation control word that can also carry a deceleration ramp change for the
    /// start of the compensation command.
    /// </summary>
    public class TELREVEXCombinedVolumetricCompControlWord : TELREVEXVolumetricCompControlWord
    {
        /// <summary>
        /// Define if is necessary to change deceleration ramp on compensation command start.
        /// This action is mandatory after filling command end timeout and top refill each time.
        /// </summary>
        public bool NeedToChangeRamp { get; set; }
        /// <summary>
        /// If apply, represent the deceleration ramp value
        /// </summary>
        public Int16 DecelerationRamp { get; set; }

        public TELREVEXCombinedVolumetricCompControlWord() : base() { }
    }
}
