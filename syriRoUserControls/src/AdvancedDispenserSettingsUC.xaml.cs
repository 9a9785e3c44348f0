namespace syriRo.UserControls
{
    #region NameSpaces

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using velveVex;
    using syriRo.Dispenser;
    using syriRo.ViewModels;
    using hSharedStringsPCL;
    using hDispenserInterfaces;

    #endregion

    /// <summary>
    /// Interaction logic for AdvancedDispenserSettingsUC.xaml
    /// </summary>
    public partial class AdvancedDispenserSettingsUC : UserControl, IBaseUC
    {
        #region Variables

        // Private Variables _______________
        private ILog _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// Expects a TELREVEXDispenserSettingsVM as data context; with any other object Loaded adds
        /// no board items and shows no page.
        /// </summary>
        public AdvancedDispenserSettingsUC(object pDataContext)
        {
            try
            {
                InitializeComponent();
                _Log = LogManager.GetLogger("DispenserSettingsPage");
                this.DataContext = pDataContext;
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the casted data context.
        /// </summary>
        /// <value>
        /// The casted data context.
        /// </value>
        private TELREVEXDispenserSettingsVM CastedDataContext
        {
            get
            {
                try
                {
                    // The "as" cast gives null for any other data context type, so every caller
                    // must handle null.
                    return this.DataContext != null ? this.DataContext as TELREVEXDispenserSettingsVM : null;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the dispense parent.
        /// </summary>
        /// <value>
        /// The dispense parent.
        /// </value>
        private SAETPCPRev1Dispenser DispenseParent
        {
            get
            {
                try
                {
                    // Null whenever the data context is not the settings view model. Handlers that
                    // dereference it then throw, log, and leave the current page in place.
                    return (CastedDataContext != null) ? CastedDataContext.DispenserParent : null;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// The host shows this page full screen.
        /// </summary>
        public E_BaseUCResizeRequiredMode SizeMode
        {
            get
            {
                return E_BaseUCResizeRequiredMode.FullScreen;
            }
        }

        #endregion

        #region Private Methods

        #region Show UC

        /// <summary>
        /// Shows the dispenser general settings.
        /// </summary>
        private void ShowDispenserGeneralSettings()
        {
            try
            {
                // The general page shares this control's data context rather than getting its own
                // view model.
                var vUC = new DispenserSettingsGeneralUC()
                {
                    DataContext = this.DataContext
                };

                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Sets the content presenter uc.
        /// </summary>
        /// <param name="pUC">The p uc.</param>
        private void SetContentPresenterUC(object pUC)
        {
            try
            {
                // Replacing the content drops the previous page, so only one settings page is
                // shown at a time.
                this.ucContainer.Content = pUC;
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        #endregion

        #endregion

        #region UserControl events

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The board tree and the first page are built only for a
                // TELREVEXDispenserSettingsVM. Otherwise only the static tree items from XAML
                // remain and the right pane stays empty.
                object vDataContext = this.DataContext;
                if (vDataContext != null)
                {
                    if (vDataContext is TELREVEXDispenserSettingsVM)
                    {
                        SAETPCPRev1Dispenser vDispenserParent = (vDataContext as TELREVEXDispenserSettingsVM).DispenserParent;

                        // Adds one tree item per board. Headers count from 1, so index 0 shows as
                        // "Board 1".
                        for (int i = 0; i < vDispenserParent.CastedDispenserFeatures.BoardSettings.Count; ++i)
                        {
                            TELREVEXBoardSettings vBoardSettings = vDispenserParent.CastedDispenserFeatures.BoardSettings[i];

                            TreeViewItem vItem = new TreeViewItem();
                            vItem.Header = String.Format("{0} {1}", hSharedStringsPCL.Properties.Resources.Board, i + 1);
                            // Unloaded detaches this handler again.
                            vItem.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(tvBoardSettings_MouseLeftButtonUp);
                            // The click handler reads the board settings back from Tag.
                            vItem.Tag = vBoardSettings;
                            vItem.Margin = new Thickness(5);
                            this.tvBoardsSettings.Items.Add(vItem);
                        }


                        // Selects Dispenser so the tree selection matches the general settings
                        // page shown below.
                        this.tvGeneral.IsExpanded = true;
                        this.tvBoardsSettings.IsExpanded = true;
                        this.tvAdvanced.IsExpanded = true;
                        this.tvDispenser.IsSelected = true;

                        // Forces layout of the freshly expanded item before it takes focus.
                        this.tvDispenser.UpdateLayout();
                        this.tvDispenser.Focus();

                        ShowDispenserGeneralSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown after logging, so a failure here reaches the dispatcher instead of
                // leaving a half-built page.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every item under tvBoardsSettings is a TreeViewItem added in Loaded. A new
                // delegate for the same target and method compares equal, so this removes the
                // handler added there.
                foreach (object item in this.tvBoardsSettings.Items)
                {
                    (item as TreeViewItem).MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(tvBoardSettings_MouseLeftButtonUp);
                }

                if (CastedDataContext!=null)
                {
                    // Unloading disposes the settings view model, so its lifetime ends with this
                    // control.
                    CastedDataContext.Dispose();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        

        #endregion

        #region Dispenser settings

        #region Board
   

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvBoardSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvBoardSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Each click builds a new board view model around the TELREVEXBoardSettings stored
                // in the item's Tag.
                var vUC = new BoardSettingsUC()
                {
                    DataContext = new TELREVEXBoardSettingsVM()
                    {
                        BoardSettingsParent = (sender as TreeViewItem).Tag as TELREVEXBoardSettings,
                    }
                };

                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvElevatoreFeatures control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvElevatoreFeatures_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var vUC = new ElevatorFeaturesUC()
                {
                    DataContext = DispenseParent.CastedDispenserFeatures.ElevatorFeatures
                };
                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }
        #endregion

        
        #region Conatiner
        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvCapSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvCapSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var vUC = new CapSettingsUC()
                {
                    DataContext = DispenseParent.CastedDispenserFeatures.CapSettings
                };
                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvCanSensorSettings control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvCanSensorSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The can sensor page binds to the whole features object, not to a sub-object.
                var vUC = new CanSensorSettingsUC()
                {
                    DataContext = DispenseParent.CastedDispenserFeatures
                };
                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }
        #endregion
        #endregion

        #region Dispenser

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvDispenser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvDispenser_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reloads the general page only while the Dispenser item is the selection.
                if ((sender as TreeViewItem).IsSelected)
                {
                    ShowDispenserGeneralSettings();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #region Advanced

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvCircuits control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvCircuits_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The circuits view model shares the settings view model's SynchronizationContext.
                // The circuits cast with "as" gives null if the type differs.
                var vUC = new CircuitsUC
                    (
                        new TELREVEXCircuitsVM() 
                        { 
                            CircuitsParent = ((hVirtualDispenser)DispenseParent).Circuits as TELREVEXCircuits,
                            SynchronizationContext = CastedDataContext.SynchronizationContext
                        }
                    );
                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvCanisters control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvCanisters_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The canisters view model is built from the dispenser cast to hVirtualDispenser.
                var vUC = new CanistersSettingsUC(new TELREVEXCanistersSettingsVM((hVirtualDispenser)DispenseParent));
                SetContentPresenterUC(vUC);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the tvCommunication control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void tvCommunication_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    // Connection settings are opened through the view model's command; the right
                    // pane is not replaced.
                    CastedDataContext.ShowConnectionSettingsCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Handles the Closed event of the AdvDispenserSettingsPopup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AdvDispenserSettingsPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // Pairs with Opened: the page is re-enabled once the popup closes.
                this.IsEnabled = true;
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Handles the Opened event of the AdvDispenserSettingsPopup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AdvDispenserSettingsPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Disables the page while the popup is open so the tree cannot be used behind it.
                this.IsEnabled = false;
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
