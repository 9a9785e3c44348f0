namespace ZalbeTro
{
    /// <summary>
    /// The weight just received (a copy of the scale's current weight) and the line it came from.
    /// </summary>
    public class WeightReceivedArgs : SteadyWeight
    {
        public WeightReceivedArgs(SteadyWeight pWeight, string pScaleNumberInformation, string pScaleCompleteInformation)
            : base(pWeight.ScaleUnit, pWeight.PCUnit, pWeight.DeviceUnit, pWeight.ScaleWeight)
        {
            IsSteady = pWeight.IsSteady;
            ReceivedDateTime = pWeight.ReceivedDateTime;
            ScaleNumberInformation = pScaleNumberInformation;
            ScaleCompleteInformation = pScaleCompleteInformation;
        }

        public string ScaleNumberInformation { get; private set; }

        public string ScaleCompleteInformation { get; private set; }
    }
}
