/*
 * A user control that takes its data context from the caller and raises PropertyChanged on request
 * through the virtual OnPropertyChanged.
 */
using System.Windows.Controls;
using System.ComponentModel;
using velveVex;

namespace syriRo.UserControls
{
    public partial class GravimetricCalibrationDispenseStepUC : UserControl, INotifyPropertyChanged
    {
        public GravimetricCalibrationDispenseStepUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with this control as sender. The null check makes it a no-op when
        /// nothing is subscribed. Because it is public and virtual, outside code can call or
        /// override it.
        /// </summary>
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
    }
}
