/*
 * Holds an external output configuration view whose only code-behind logic rebuilds the value
 * bindings of gvTimeOn and gvTimeOff on request. Unlike the other controls it takes no data
 * context in its constructor, so its context comes from wherever it is placed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using hWPFControls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ExtOutConfigurationUC.xaml
    /// </summary>
    public partial class ExtOutConfigurationUC : UserControl, INotifyPropertyChanged
    {
        public ExtOutConfigurationUC()
        {
            InitializeComponent();
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        public void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

        //----------------------------------------------------------------------------------
        public void ReCreateValueBindings()
        {
            try
            {
                // gvTimeOff is rebuilt only if gvTimeOn succeeds; an exception from either is
                // logged through a logger fetched on each call and is not rethrown.
                this.gvTimeOn.ReCreateValueBinding();
                this.gvTimeOff.ReCreateValueBinding();
            }
            catch (Exception ex)
            {
                velveVex.LogManager.GetLogger(this.GetType().Name).Error("Runtime error", ex);
            }
        }
        //----------------------------------------------------------------------------------
        #endregion

    }
}
