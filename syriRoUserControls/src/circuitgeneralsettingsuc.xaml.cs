/*
 * Hosts the general circuit settings view and lets a caller rebuild the value bindings of its two
 * gv controls on demand, logging any failure through _Log instead of rethrowing it.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using velveVex;

namespace syriRo.UserControls
{
    /// <summary>
    /// Description for CircuitGeneralSettingsUC.
    /// </summary>
    public partial class CircuitGeneralSettingsUC : UserControl, INotifyPropertyChanged
    {
        private ILog _Log;

        public CircuitGeneralSettingsUC()
        {
            InitializeComponent();

            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        #region [Interface PropertyChanged]
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion

        /// <summary>
        /// Calls ReCreateValueBinding on the two gv controls in order. If the first call throws,
        /// the second is skipped and the exception is only logged.
        /// </summary>
        public void ReCreateBindings()
        {
            try
            {
                gvLevelSensorTarget.ReCreateValueBinding();
                gvLevelSensorTargetPerc.ReCreateValueBinding();
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }
    }
}
