/*
 * Displays connection-problem content bound to whatever data context the caller passes in. Beyond
 * raising PropertyChanged for a given property name, the control has no logic of its own.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Windows.Controls;
using velveVex;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Descrizione della logica dell'interfaccia utente per ManageConnectionProblemsUC.xaml
    /// </summary>
    public partial class ManageConnectionProblemsUC : UserControl, INotifyPropertyChanged
    {
        public ManageConnectionProblemsUC(Object pDataContext)
        {
            InitializeComponent();

            this.DataContext = pDataContext;
        }

        #region [PropertyChanged Events]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached, and otherwise does
        /// nothing.
        /// </summary>
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
