/*
 * Holds the outcome of one volumetric point calibration: a dispense-process result value plus two
 * boolean flags. The class has only data properties and no logic, so each value is exactly what a
 * caller last assigned to it.
 */
namespace syriRo.ViewModels
{
	/// <summary>
	/// Plain data holder. A new instance starts with default values: the enum's zero value and both
	/// flags false.
	/// </summary>
	public class TELREVEXVolumetricPointCalibrationResult 
    {
        #region Private properties
        E_TELREVEXVolumetricThresholdCalibrationVMResult _DispenseProcessResult;
        bool _Result;
        bool _StepsRecalculated;
        #endregion

        #region Public properties
        public E_TELREVEXVolumetricThresholdCalibrationVMResult DispenseProcessResult
        {
            get
            {
                return _DispenseProcessResult;
            }
            set
            {
                // The setter writes only when the value differs, but it raises no change
                // notification, so the result is the same as a plain assignment. The same pattern
                // is used by the other two setters.
                if (value != _DispenseProcessResult)
                {
                    _DispenseProcessResult = value;
                }
            }
        }

        public bool Result
        {
            get
            {
                return _Result;
            }
            set
            {
                if (value != _Result)
                {
                    _Result = value;
                }
            }
        }

        public bool StepsRecalculated
        {
            get
            {
                return _StepsRecalculated;
            }
            set
            {
                if (value != _StepsRecalculated)
                {
                    _StepsRecalculated = value;
                }
            }
        }
        #endregion
	}
}
