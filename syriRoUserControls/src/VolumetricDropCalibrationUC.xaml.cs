/*
 * Shows a volumetric drop calibration view bound to the object given to its constructor. Its only
 * code-behind logic is the public virtual OnPropertyChanged, which raises PropertyChanged with
 * this control as sender for any name passed in and does nothing when no handler is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for VolumetricDropCalibrationUC.xaml
    /// </summary>
    public partial class VolumetricDropCalibrationUC : UserControl, INotifyPropertyChanged
    {
        public VolumetricDropCalibrationUC(object pDataContext)
        {
            this.InitializeComponent();

            this.DataContext = pDataContext;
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

        #region private methods



        #endregion
    }

}
