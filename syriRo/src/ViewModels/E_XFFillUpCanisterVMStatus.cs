/*
 * Twelve fill-up statuses numbered zero to eleven in declared order; unset values read as the
 * first, Initialining.
 */
namespace syriRo.ViewModels
{
    public enum E_XFFillUpCanisterVMStatus
    {
        Initialining,
        ScaleConnection,
        EmptyScaleRequest,
        TareInProgress,
        PlaceTheContainer,
        DetectingWeight,
        Error,
        /// <summary>
        /// Seven here, unlike two in the TELREVEX fill-up status, so the two enums do not match by
        /// value.
        /// </summary>
        SaveAvailable,
        NoDetectedWeight, 
        DetectedWeightUnderMinimum,
        DetectedWeightAfterMaximum,
        DetectedWeightNotStable,
      }
}
