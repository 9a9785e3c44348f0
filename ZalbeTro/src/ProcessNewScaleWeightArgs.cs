namespace ZalbeTro
{
    /// <summary>
    /// One line from the scale as parsed by ManageScaleInformation, handed to ProcessNewScaleWeight.
    /// </summary>
    public class ProcessNewScaleWeightArgs
    {
        public string ScaleCompleteInformation { get; set; } = "";

        public string ScaleNumberInformation { get; set; } = "";

        public double ScaleWeight { get; set; }

        public bool HasDataErrors { get; set; }

        public bool FromScaleIsSteady { get; set; }
    }
}
