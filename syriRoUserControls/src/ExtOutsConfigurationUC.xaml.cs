namespace syriRo.UserControls
{
    #region NameSpaces

    using System.ComponentModel;
    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for ExtOutsConfigurationUC.xaml
    /// </summary>
    public partial class ExtOutsConfigurationUC : UserControl, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtOutsConfigurationUC" /> class.
        /// </summary>
        public ExtOutsConfigurationUC()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        #region Select Item

        /// <summary>
        /// Handles the SelectionChanged event of the lvExtOutConfig control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void lvExtOutConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // itemConfigurationUC binds to the list's SelectedItem; its value bindings are
                // rebuilt for each new selection. Failures are ignored so the selection change
                // still completes.
                this.itemConfigurationUC.ReCreateValueBindings();
            }
            catch
            {}
        }
        #endregion

        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="pPropertyName">Name of the p property.</param>
        private void OnPropertyChanged(string pPropertyName)
        {
            // No caller in this file raises this.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        
    }
}
