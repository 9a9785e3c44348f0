/*
 * Presents one TELREVEX volumetric calibration threshold in a popup page and gives a way to leave
 * it. The threshold passed to the constructor is exposed read-only, and the constructor then
 * builds the commands. Both the exit command and the base close-button command simply request that
 * the page close. The close button is reported as not visible, and the popup title comes from the
 * shared string resources.
 */
using System;
using System.Windows.Input;
using velveVex;
using syriRo.ViewModels;
using hTimers;
using hDispenserInterfaces;
using hDefaultScalePCL;
using hUnitConverter;
using hCommunicationProtocol.TELREVEX;
using hTELREVEXConnectionHelper;
using syriRo.Dispenser;
using hSharedStringsPCL;

namespace syriRo.ViewModels
{
    /// <summary>
    /// View Model to Handle the TELREVEX Volumetric Calibration Threshold Details
    /// New UI Design 
    /// </summary>
    public class TELREVEXVolumetricThresholdCalibrationDetailsVM : BaseCloseablePageVM<object>
    {
        #region Fields
        /// <summary>
        /// Assigned only in the constructor and never null-checked, so the property returns exactly
        /// what the caller passed.
        /// </summary>
        TELREVEXVolumetricCalibrationThreshold _Threshold; 
       
        #endregion

        #region Constructor
        public TELREVEXVolumetricThresholdCalibrationDetailsVM(TELREVEXVolumetricCalibrationThreshold pThreshold)
        {
            _Threshold = pThreshold;
            // Runs inside the constructor so both commands exist before anything binds to them.
            Initialize();
        }
        
        #endregion

        #region Properties

        public TELREVEXVolumetricCalibrationThreshold Threshold
        {
            get { return _Threshold; }
        }

        public ICommand ExitCommand { get; set; }

        public override bool CloseButtonVisible
        {
            get
            {
                return false;
                 
            }
        }

        //to show at the topof the screen insteadof close button
        public override string PopupTitle
        {
            get { return hSharedStringsPCL.Properties.Resources.VolumetricThresholdCalibrationDetails; }
        }
       
        #endregion

        #region Public Methods

        private void Initialize()
        {
            try
            {
                ExitCommand = new BaseCommandRelay(() =>
                    {
                        OnCloseRequired();
                    }
                    );
                // Wired the same way as ExitCommand, so either route closes the page identically.
                CloseButtonCommand = new BaseCommandRelay(() =>
                                    {
                                        OnCloseRequired();
                                    }
                );
            }
            catch (Exception ex)
            {
                // A failure while building commands is logged and not rethrown, so construction
                // still completes.
                _Log.Error("Runtime error", ex);
            }
        }

        public void Dispose()
        {
        }
        #endregion       
    }
}
