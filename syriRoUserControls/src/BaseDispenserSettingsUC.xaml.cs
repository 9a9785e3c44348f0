/*
 * Hosts the base dispenser settings view in a fixed-size user control and binds it to the data
 * context passed in by the caller. The logger is created first so that any failure while building
 * the XAML tree or assigning the context is logged rather than thrown.
 */
using syriRo.Dispenser;
using velveVex;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
	/// <summary>
	/// Interaction logic for BaseDispenserSettingsUC.xaml
	/// </summary>
	public partial class BaseDispenserSettingsUC : UserControl,IBaseUC
    {
        #region Declarations 
        private ILog _Log;
        #endregion
        #region Constructors
        public BaseDispenserSettingsUC(Object pDataContext)
        {
            try
            {
                // The logger is named after the runtime type, so a subclass logs under its own
                // name.
                _Log = LogManager.GetLogger(this.GetType().Name);
                InitializeComponent();
                this.DataContext = pDataContext;
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Tells the host through IBaseUC that this control keeps a fixed size and needs no
        /// resizing.
        /// </summary>
        public E_BaseUCResizeRequiredMode SizeMode { get { return E_BaseUCResizeRequiredMode.Fixed; } }
        #endregion
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there is at least one subscriber.
        /// </summary>
        private void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion	
		
	}
}
