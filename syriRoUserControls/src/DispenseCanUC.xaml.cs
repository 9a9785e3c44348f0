/*
 * Shows a can dispensing view bound to the object given to its constructor, with no code-behind
 * logic beyond raising PropertyChanged. OnPropertyChanged is public and virtual, so outside
 * callers can raise the notification and derived classes can extend it.
 */
using System.Windows;
using System.Windows.Controls;
using syriRo.ViewModels;
using System.Windows.Threading;
using hDispenserInterfaces;
using System.ComponentModel;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for DispenseCanUC.xaml
    /// </summary>
    public partial class DispenseCanUC : UserControl, INotifyPropertyChanged
    {
        public DispenseCanUC(object pDataContext)
        {
            InitializeComponent();

            this.DataContext = pDataContext;
        }

        //------------------------------------------------------------------------------------------

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        //--------------------------------------------------------------------------------------------------
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            // With no subscribers the call does nothing; otherwise it passes this control as
            // sender and forwards the given name unchanged, including null or empty.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        //--------------------------------------------------------------------------------------------------
        #endregion
    }
}
