namespace syriRo.UserControls
{
    #region NameSpaces

    using System.ComponentModel;
    using System.Windows.Controls;
    using velveVex;
    using syriRo.Dispenser;

    #endregion

    /// <summary>
    /// Interaction logic for DispenserSettingsGeneralUC.xaml
    /// </summary>
    public partial class DispenserSettingsGeneralUC : UserControl, INotifyPropertyChanged
    {
        #region Variables

        // Private Variables _______________
        private ILog _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DispenserSettingsGeneralUC" /> class.
        /// </summary>
        public DispenserSettingsGeneralUC()
        {
            // The logger is created before InitializeComponent. The caller supplies the data
            // context; the advanced settings page passes its own.
            _Log = LogManager.GetLogger(this.GetType().Name);
            InitializeComponent();
        }

        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="pPropertyName">Name of the p property.</param>
        private void OnPropertyChanged(string pPropertyName)
        {
            // Copy-free check: raises only if there is a subscriber.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion
    }
}
