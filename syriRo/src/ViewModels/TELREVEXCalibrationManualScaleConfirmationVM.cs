/*
 * Yes/no page for a manual scale confirmation: YesCommand sets Result to true and NoCommand to
 * false, with no close request or other action.
 */
using hDispenserInterfaces;
using System;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXCalibrationManualScaleConfirmationVM : BasePageVM<bool>
    {
        #region Constructors

        public TELREVEXCalibrationManualScaleConfirmationVM()
        {
            Initialize();
        }

        #endregion

        #region Commands

        public ICommand YesCommand { get; set; }
        public ICommand NoCommand { get; set; }

        /// <summary>
        /// Called only from the constructor; it builds the two commands and logs any error instead
        /// of rethrowing it.
        /// </summary>
        private void Initialize()
        {
            try
            {
                YesCommand = new BaseCommandRelay(() =>
                {
                    Result = true;
                });

                NoCommand = new BaseCommandRelay(() =>
                {
                    Result = false;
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
