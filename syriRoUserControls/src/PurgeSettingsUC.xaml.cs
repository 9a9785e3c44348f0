/*
 * Shows the purge settings for a TELREVEXPurgeSettingsVM. The context is assigned from outside,
 * because the constructor takes none. When the context changes, the first child of the view
 * model's parent is selected if nothing is selected yet. ReCreateBinding lets a caller rebuild the
 * value bindings of the seven named gauge-like elements.
 */
using syriRo.ViewModels;
using syriRo.Dispenser;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using velveVex;
using syriRo;

namespace syriRo.UserControls
{
	/// <summary>
	/// Interaction logic for PurgeSettingsUC.xaml
	/// </summary>
	public partial class PurgeSettingsUC : UserControl,INotifyPropertyChanged
    {
        #region Declarations
        private ILog _Log;
        #endregion
        #region Constructors
        /// <summary>
        /// Unlike the other controls, this one takes no context here, so selection defaults are
        /// applied in the DataContextChanged handler.
        /// </summary>
        public PurgeSettingsUC()
        {
            InitializeComponent();
            _Log = LogManager.GetLogger(this.GetType().Name);
        }
        #endregion
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
        #region UI Events
        /// <summary>
        /// For example, if Parent.Childs holds three items and SelectedPurgeSettingsItem is null,
        /// Childs[0] is selected. An existing selection is kept, and an empty or null Childs list
        /// leaves it null.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.DataContext != null && this.DataContext is TELREVEXPurgeSettingsVM)
                {
                    TELREVEXPurgeSettingsVM vm = this.DataContext as TELREVEXPurgeSettingsVM;
                    if (vm.Parent != null && vm.Parent.Childs != null && vm.Parent.Childs.Count > 0 && vm.SelectedPurgeSettingsItem == null)
                    {
                        vm.SelectedPurgeSettingsItem = vm.Parent.Childs[0];
                    }
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion
        #region ReCreateBinding
        /// <summary>
        /// The elements are rebuilt in order; if one throws, the ones after it are skipped and the
        /// error is logged.
        /// </summary>
        public void ReCreateBinding()
        {
            try
            {
                gvCapOpenedAlm.ReCreateValueBinding();
                gvMinScAl.ReCreateValueBinding();
                gvMinScAm.ReCreateValueBinding();
                gvMinScSp.ReCreateValueBinding();
                gvMinScSpRpm.ReCreateValueBinding();
                gvMinScTh.ReCreateValueBinding();
                gvStepAlarm.ReCreateValueBinding();
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion
    }
}
