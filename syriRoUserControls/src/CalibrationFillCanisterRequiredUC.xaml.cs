/*
 * Wraps its XAML-defined view in a user control whose DataContext is the object handed to the
 * constructor, and raises PropertyChanged for a given name through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
    public partial class CalibrationFillCanisterRequiredUC : UserControl, INotifyPropertyChanged
    {
        public CalibrationFillCanisterRequiredUC(Object pDataContext)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the elements it has just created inherit this
            // object as their binding source.
            DataContext = pDataContext;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion
    }
}
