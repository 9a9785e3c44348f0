/*
 * Shows the status of a SAETPCPRev1Dispenser. When the data context becomes one, the alarms panel
 * gets a new TELREVEXAlarmsVM built from it, and the canisters panel is bound directly to its
 * Canisters collection. Any other context, including null, leaves both panels as they were.
 * Through IBaseUC the control reports itself as resizable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using velveVex;
using syriRo.Dispenser;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Logica di interazione per DispenserStatusUC.xaml
    /// </summary>
    public partial class DispenserStatusUC : UserControl, IBaseUC
    {
        #region CONSTRUCTOR

        public DispenserStatusUC()
        {
            InitializeComponent();
        }

        public E_BaseUCResizeRequiredMode SizeMode
        {
            get
            {
                return E_BaseUCResizeRequiredMode.Resizable;
            }
        }
        #endregion

        #region METHODS

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (DataContext != null)
                {
                    if (DataContext is SAETPCPRev1Dispenser)
                    {
                        SAETPCPRev1Dispenser vDataContext = DataContext as SAETPCPRev1Dispenser;

                        // Alarms VM
                        TELREVEXAlarmsVM vAlarmsVM = new TELREVEXAlarmsVM(vDataContext);
                        ucAlarms.DataContext = vAlarmsVM;

                        ucCanisters.DataContext = vDataContext.Canisters;
                    }
                }
            }
            catch (Exception vEx)
            {
                LogManager.GetLogger(GetType().Name).Error("Runtime error", vEx);
                // Unlike the handlers in the circuit controls, the error is logged and then
                // rethrown, so it reaches whoever changed the DataContext.
                throw;
            }
        }
        #endregion
    }
}
