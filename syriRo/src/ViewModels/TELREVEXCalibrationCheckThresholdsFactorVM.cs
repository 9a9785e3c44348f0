/*
 * Presents the selected volumetric calibration thresholds and offers three outcomes: undo the
 * calibration, save all, or repeat the thresholds judged wrong. Each command sets Result. The
 * repeat command first raises RepeatActionRequired, so its subscribers run before Result changes.
 */
using hDispenserInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXCalibrationCheckThresholdsFactorVM : BasePageVM<E_TELREVEXCalibrationCheckThresholdsFactorVMResult>
    {
        #region Objects

        Dispenser.TELREVEXCalibrationOptions _Options;

        #endregion

        #region Constructors

        public TELREVEXCalibrationCheckThresholdsFactorVM(Dispenser.TELREVEXCalibrationOptions pOptions)
        {
            _Options = pOptions;
            InitializeCommands();
        }

        #endregion

        #region Public Properties

        public IEnumerable<Dispenser.TELREVEXVolumetricCalibrationThreshold> InvolvedThresholds
        {
            get
            {
                // Filtered lazily on each read from the options passed in, so it reflects the
                // current Selected flags; null options make the getter throw.
                return _Options.CalibrationData.VolumetricThresholds.Where(item => item.Options.Selected);
            }
        }

        #endregion

        #region Commands

        public ICommand UndoCalibrationCommand { get; set; }
        public ICommand SaveAllCommand { get; set; }
        public ICommand RepeatWrongThresholdsCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                UndoCalibrationCommand = new BaseCommandRelay(() =>
                {
                    Result = E_TELREVEXCalibrationCheckThresholdsFactorVMResult.UndoCalibration;
                });

                SaveAllCommand = new BaseCommandRelay(() =>
                {
                    Result = E_TELREVEXCalibrationCheckThresholdsFactorVMResult.SaveAll;
                }
                );

                RepeatWrongThresholdsCommand = new BaseCommandRelay(() =>
                {
                    // Raised before Result is set, so event handlers still observe the previous
                    // Result.
                    OnRepeatActionRequired();
                    Result = E_TELREVEXCalibrationCheckThresholdsFactorVMResult.RepeatWrongThresholds;
                }
                );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public event EventHandler RepeatActionRequired;

        private void OnRepeatActionRequired()
        {
            // With no subscriber, the repeat command only sets Result.
            if (RepeatActionRequired != null)
                RepeatActionRequired(this, EventArgs.Empty);
        }

        #endregion
    }
}
