/*
 * Shows a dispense production view bound to the object given to its constructor. Through IBaseUC
 * it reports a Fixed size mode, where CanistersUC reports FullScreen. PropertyChanged can be
 * raised by any caller through the public virtual OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for DispenseProductionUC.xaml
    /// </summary>
    public partial class DispenseProductionUC : UserControl, IBaseUC, INotifyPropertyChanged
    {
        public DispenseProductionUC(object pDataContext)
        {
            InitializeComponent();
            
            this.DataContext = pDataContext;
        }

        public E_BaseUCResizeRequiredMode SizeMode
        {
            get
            {
                // A constant, so the reported mode never depends on the data context or on the
                // control's state.
                return E_BaseUCResizeRequiredMode.Fixed;
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        //--------------------------------------------------------------------------------------------------
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        //--------------------------------------------------------------------------------------------------
        #endregion
    }
}
