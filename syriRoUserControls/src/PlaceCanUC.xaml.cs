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
    /// Interaction logic for PlaceCanUC.xaml
    /// </summary>
    public partial class PlaceCanUC : UserControl, INotifyPropertyChanged
    {
        #region Variables

        // Private Variables _______________
        private ILog _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceCanUC" /> class.
        /// </summary>
        /// <param name="pDataContext">The p data context.</param>
        public PlaceCanUC(Object pDataContext)
        {
            InitializeComponent();
            _Log = LogManager.GetLogger(this.GetType().Name);
            this.DataContext = pDataContext;
        }

        #endregion

        #region User Control Events

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Caps the top panel at 65% of the control height, e.g. 600 px gives 390. It is
                // computed once at Loaded and does not follow later resizes.
                this.panOnTop.MaxHeight = (this.ActualHeight * 65) / 100;

                if (this.DataContext != null &&
                this.DataContext is TELREVEXPlaceCanVM)
                {
                    TELREVEXPlaceCanVM vViewmodel = this.DataContext as TELREVEXPlaceCanVM;

                    // The view model calls these to move focus: to OK when it becomes enabled, to
                    // the barcode box while it waits for a barcode.
                    vViewmodel.OkEnabledRequiredAction = () => { UCsUtilities.SetFocus(this.Dispatcher, this.btnOk); };
                    vViewmodel.WaitingForBarcodeRequiredAction = () => { UCsUtilities.SetFocus(this.Dispatcher, this.txtBarcode); };

                    try
                    {
                        // A test colorant dialog takes its size from CalibrationLowLevelUCStyle.
                        // FindResource throws when the key is missing, and the empty catch below
                        // then keeps the default size.
                        if (vViewmodel.Purpose == E_TELREVEXPlaceCanVMPurpose.TestColorant)
                        {
                            object vRes = Application.Current.FindResource(@"CalibrationLowLevelUCStyle");
                            if (vRes != null)
                            {
                                Style vStyle = vRes as Style;
                                if (vStyle != null && vStyle.Setters != null)
                                {
                                    double vWidth = 0, vHeight = 0;
                                    // Only the Width and Height setters are read; if either
                                    // appears twice, the last one wins. A non-double value throws
                                    // and is swallowed.
                                    for (int i = 0; i < vStyle.Setters.Count; i++)
                                    {
                                        Setter vSetter = vStyle.Setters[i] as Setter;
                                        if (vSetter != null)
                                        {
                                            if (vSetter.Property.Name.Equals("Width"))
                                            {
                                                vWidth = (double)vSetter.Value;
                                            }
                                            else if (vSetter.Property.Name.Equals("Height"))
                                            {
                                                vHeight = (double)vSetter.Value;
                                            }
                                        }
                                    }

                                    // A zero or absent value leaves the current size unchanged.
                                    if (vWidth > 0)
                                        this.Width = vWidth;

                                    if (vHeight > 0)
                                        this.Height = vHeight;
                                }
                            }
                        }                      
                    }
                    catch
                    {

                    }

                }
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="pPropertyName">Name of the p property.</param>
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Canisters Popup

        #region Opened

        /// <summary>
        /// Handles the Opened event of the CanistersPopup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CanistersPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Disables the dialog while the canisters popup is open.
                this.IsEnabled = false;
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }
        #endregion

        #region Closed

        /// <summary>
        /// Handles the Closed event of the CanistersPopup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CanistersPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // Re-enables the dialog when the popup closes; pairs with Opened.
                this.IsEnabled = true;
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }
        #endregion

        #endregion
    }
}
