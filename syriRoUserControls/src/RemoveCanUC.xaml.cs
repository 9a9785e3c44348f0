namespace syriRo.UserControls
{
    #region NameSpaces

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using velveVex;
    using syriRo.ViewModels;

    #endregion

    /// <summary>
    /// Interaction logic for RemoveCanUC.xaml
    /// </summary>
    public partial class RemoveCanUC : UserControl
    {
        #region Variables

        // Private Variables ___________
        private ILog _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveCanUC" /> class.
        /// </summary>
        /// <param name="pDataContext">The p data context.</param>
        public RemoveCanUC(Object pDataContext)
        {
            // The logger is named after the runtime type, so a subclass logs under its own name.
            InitializeComponent();
            _Log = LogManager.GetLogger(this.GetType().Name);
            this.DataContext = pDataContext;
        }

        #endregion

        #region UserControl Events

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a TELREVEXRemoveCanVM configures the view; any other data context leaves
                // the XAML layout as it is.
                if (this.DataContext != null &&
                    this.DataContext is TELREVEXRemoveCanVM)
                {
                    TELREVEXRemoveCanVM vViewmodel = this.DataContext as TELREVEXRemoveCanVM;

                    if (vViewmodel.DisplayReportAndCanNumber)
                    {
                        // The colorants list gets its own view model tied to the same dispenser
                        // and can.
                        ucDispensedColorants.DataContext = new TELREVEXDispensingColorantsVM(vViewmodel.DispenserParent) { Can = vViewmodel.Can };
                    }
                    else
                    {
                        // A zero star height collapses the report row, leaving only the OK button
                        // row.
                        grData.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Star);
                    }

                    // The view model calls this when its initialization completes; focus moves to
                    // OK through the dispatcher.
                    vViewmodel.InitializationCompletedRequiredAction = () => { UCsUtilities.SetFocus(this.Dispatcher, this.btnOk); };
                }
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="pPropertyName">Name of the p property.</param>
        public virtual void OnPropertyChanged(string pPropertyName)
        {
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
