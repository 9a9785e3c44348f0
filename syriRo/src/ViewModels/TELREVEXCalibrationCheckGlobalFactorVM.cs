/*
 * Asks whether to save a calibration whose detected factor is out of tolerance. Message shows the
 * factor rounded to three decimals, so 1.23456 appears as 1.235, followed by the save question.
 * YesCommand sets Result to Save and NoCommand to Undo; neither command does anything else, not
 * even a close request.
 */
using hDispenserInterfaces;
using hSharedStringsPCL.Properties;
using System;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXCalibrationCheckGlobalFactorVM : BasePageVM<E_TELREVEXCalibrationCheckGlobalFactorVMResult>
    {
        #region Objects

        /// <summary>
        /// Captured once in the constructor; Message formats it on every read.
        /// </summary>
        double _DetectedFactor;

        #endregion

        #region Constructors

        public TELREVEXCalibrationCheckGlobalFactorVM(double pDetectedFactor)
        {
            _DetectedFactor = pDetectedFactor;
            InitializeCommands();
        }

        #endregion

        #region Public Properties

        public string Message
        {
            get { return string.Format("{0}.\r\n{1}", string.Format(Resources.DetectedFactorNotInTolerance, Math.Round(_DetectedFactor, 3)), Resources.SaveAnyway); }
        }

        #endregion

        #region Commands

        public ICommand YesCommand { get; set; }
        public ICommand NoCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                YesCommand = new BaseCommandRelay(() =>
                {
                    Result = E_TELREVEXCalibrationCheckGlobalFactorVMResult.Save;
                });

                NoCommand = new BaseCommandRelay(() =>
                {
                    Result = E_TELREVEXCalibrationCheckGlobalFactorVMResult.Undo;
                });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
    }
}
