/*
 * Hosts the pump settings view and lets a caller rebuild the value bindings of its seven gv
 * controls on demand. Any failure during the rebuild is logged rather than rethrown, so the caller
 * never sees an exception from it.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using velveVex;

namespace syriRo.UserControls
{
    /// <summary>
    /// Description for PumpSettingsUC.
    /// </summary>
    public partial class PumpSettingsUC : UserControl, INotifyPropertyChanged
    {
        private ILog _Log;

        public PumpSettingsUC()
        {
            InitializeComponent();

            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        #region [Interface PropertyChanged]
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the bindings one control at a time, in the order listed. A throw from any
        /// control stops the remaining calls, and the exception is logged through _Log without
        /// being rethrown.
        /// </summary>
        public void ReCreateBindings()
        {
            try
            {
                gvAccRamp.ReCreateValueBinding();
                gvDecRamp.ReCreateValueBinding();
                gvBoostTime.ReCreateValueBinding();
                gvStartStopSpeedRpm.ReCreateValueBinding();
                gvStartStopSpeedPerc.ReCreateValueBinding();
                gvMotorPowerInBoost.ReCreateValueBinding();
                gvMotorPowerInDispense.ReCreateValueBinding();
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }
    }
}
