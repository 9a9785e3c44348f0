/*
 * Lays out the canisters of a TELREVEXCanistersVM in one or two columns sized to the list's
 * current height, and refreshes the list view when a canister change could alter column widths.
 * The constructor sets the data context, then subscribes to each canister's RefreshUCNeeded event
 * and points the view model's refill-all and purge-all completion actions at the exit button's
 * focus. Loading, and later resizes of lvCanisters, rebuild ColumnedCanistersList, with resizes
 * ignored until the first Loaded. Unloading detaches the canister handlers and disposes the view
 * model, and the popup handlers disable the control while the fill-up popup is open.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.ComponentModel;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CanistersUC.xaml
    /// </summary>
    public partial class CanistersUC : UserControl, IBaseUC, INotifyPropertyChanged
    {
        private velveVex.ILog _Log;

        /// <summary>
        /// One column or two. Each inner collection holds the same TELREVEXCanisterVM items as the view
        /// model's Canisters list, split in order.
        /// </summary>
        private ObservableCollection<ObservableCollection<TELREVEXCanisterVM>> _ColumnedCanistersList;
        /// <summary>
        /// Set by the first Loaded and never cleared; until then SizeChanged events are ignored, so
        /// the split is not built before the control has loaded.
        /// </summary>
        private bool _WasLoaded;

        //------------------------------------------------------------------------
        public CanistersUC(object pDataContext)
        {
            InitializeComponent();

            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);

            this.DataContext = pDataContext;

            // Must run after DataContext is set. Events are hooked up only when the context is an
            // TELREVEXCanistersVM.
            this.Initialize();
        }

        #region Properties

        //-------------------------------------------------------------------------
        public ObservableCollection<ObservableCollection<TELREVEXCanisterVM>> ColumnedCanistersList
        {
            get { return _ColumnedCanistersList; }
            set
            {
                // Notifies only when a different collection instance is assigned.
                // ReCreateColumnedCanisters always assigns a fresh one, so every rebuild reaches
                // the bindings, and the items added afterwards arrive through the inner
                // collections' own change notifications.
                if (this._ColumnedCanistersList != value)
                {
                    this._ColumnedCanistersList = value;
                    this.OnPropertyChanged("ColumnedCanistersList");
                }
            }
        }
        //--------------------------------------------------------------------------------------------------
        public E_BaseUCResizeRequiredMode SizeMode
        {
            get
            {
                return E_BaseUCResizeRequiredMode.FullScreen;
            }
        }
        #endregion

        //------------------------------------------------------
        private void ReCreateColumnedCanisters()
        {
            // Splits the canisters by the list's current height. Nothing happens unless the
            // DataContext is an TELREVEXCanistersVM.
            try
            {
                if ((this.DataContext != null) && (this.DataContext is syriRo.ViewModels.TELREVEXCanistersVM))
                {
                    syriRo.ViewModels.TELREVEXCanistersVM myDC = this.DataContext as syriRo.ViewModels.TELREVEXCanistersVM;

                    // A new outer collection replaces the old one on each call, so earlier columns
                    // are never reused or cleared in place.
                    this.ColumnedCanistersList = new ObservableCollection<ObservableCollection<TELREVEXCanisterVM>>(); 
                    
                    double myMaxHeigth =  this.lvCanisters.ActualHeight;
                    double myMaxWidth = this.lvCanisters.ActualWidth;

                    // Number of rows that fit, truncated: a height of 420 gives 8, and a height of
                    // 0 before layout gives 0 rows.
                    int myMaxItemHeigth = (int)(myMaxHeigth / 50);
                    
                    // With 8 rows, up to 8 canisters stay in a single column; an empty Canisters
                    // list always lands here and yields one empty column.
                    if (myDC.Canisters.Count <= myMaxItemHeigth)
                    {
                        //Add to Col 1 - All
                        this.ColumnedCanistersList.Add(new ObservableCollection<TELREVEXCanisterVM>());
                        foreach (TELREVEXCanisterVM myCan in myDC.Canisters)
                        {
                            this.ColumnedCanistersList[0].Add(myCan);
                        }
                    }
                    else
                    {
                        // The first column takes the larger half: 9 canisters give Round(4.5,
                        // AwayFromZero) = 5, so indices 0–4 go to column 0 and 5–8 to column 1; 10
                        // give 5 and 5.
                        int myHalfLength = (int)Math.Round(myDC.Canisters.Count / 2.0, MidpointRounding.AwayFromZero);
                        
                        this.ColumnedCanistersList.Add(new ObservableCollection<TELREVEXCanisterVM>());
                        this.ColumnedCanistersList.Add(new ObservableCollection<TELREVEXCanisterVM>());

                        for (int i = 0; i < myDC.Canisters.Count; i++)
                        {
                            if (i < myHalfLength)
                            {
                                this.ColumnedCanistersList[0].Add(myDC.Canisters[i]);
                            }
                            else
                            {
                                this.ColumnedCanistersList[1].Add(myDC.Canisters[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
                // Rethrown after logging; ucCanister_Loaded catches and logs it again, while
                // lvCanisters_SizeChanged has no catch of its own.
                throw;
            }
        }
        //--------------------------------------------------------------------------
        private void Initialize()
        {
            // Any exception here is swallowed without logging, so canisters after a failing one
            // are left without a RefreshUCNeeded handler.
            try
            {
                if ((this.DataContext != null) && (this.DataContext is syriRo.ViewModels.TELREVEXCanistersVM))
                {
                    syriRo.ViewModels.TELREVEXCanistersVM myDC = this.DataContext as syriRo.ViewModels.TELREVEXCanistersVM;

                    foreach (TELREVEXCanisterVM myCan in myDC.Canisters)
                    {
                        // Only the canisters present when the constructor runs are subscribed;
                        // this method is called from nowhere else.
                        myCan.RefreshUCNeeded += new EventHandler(_CanisterVM_RefreshUCNeeded);
                    }

                    // Both completion actions move focus to btnExit through UCsUtilities.SetFocus
                    // with this control's Dispatcher when the view model invokes them.
                    myDC.RefillAllCompletedRequiredAction = () => 
                    {
                        UCsUtilities.SetFocus(this.Dispatcher, this.btnExit);
                    };

                    myDC.PurgeAllCompletedRequiredAction = () =>
                    {
                        UCsUtilities.SetFocus(this.Dispatcher, this.btnExit);
                    };
                }
            }
            catch
            {
                
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        
        #endregion

        #region Private Methods

        //------------------------------------------------------------------------------------
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        //------------------------------------------------------------------------------------
        private void ucCanister_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before the rebuild, so later SizeChanged events also rebuild even if this
                // first rebuild throws.
                _WasLoaded = true;
                this.ReCreateColumnedCanisters();
            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
            }
        }
        //------------------------------------------------------------------------------------
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((this.DataContext != null) && (this.DataContext is syriRo.ViewModels.TELREVEXCanistersVM))
                {
                    syriRo.ViewModels.TELREVEXCanistersVM myDC = this.DataContext as syriRo.ViewModels.TELREVEXCanistersVM;

                    foreach (TELREVEXCanisterVM myCan in myDC.Canisters)
                    {
                        // Removal works with a new delegate because delegates compare equal by
                        // target and method, matching the ones added in Initialize. Handlers are
                        // attached only from the constructor, so if this control is loaded again
                        // after unloading, its canisters no longer reach this handler.
                        myCan.RefreshUCNeeded -= new EventHandler(_CanisterVM_RefreshUCNeeded);
                    }

                    // The view model handed to the constructor is disposed here, on this control's
                    // unload.
                    myDC.Dispose();
                }
            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
            }
        }
        //------------------------------------------------------------------------------------
        private void lvCanisters_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change after the first load rebuilds the columns from scratch, so the
            // split follows the list's height.
            if (_WasLoaded)
                this.ReCreateColumnedCanisters();
        }
        //------------------------------------------------------------------------------------
        private void _CanisterVM_RefreshUCNeeded(object sender, EventArgs e)
        {
            try
            {
                syriRo.ViewModels.TELREVEXCanisterVM myCastedSender = sender as syriRo.ViewModels.TELREVEXCanisterVM;
                // Only canisters whose Parent is associated are considered; for any other sender
                // the list view is not refreshed from here.
                if (myCastedSender != null && myCastedSender.Parent.Association.IsAssociated)
                {
                     Boolean mustRefreshListview = false; //When != max length, refresh listview else refresh only canister                 
                     //Check Association status, needed for width calcul
                     try
                     {
                        
                         // Looks at the siblings held in Parent.Parent, leaving out the sender's
                         // own parent by Equals.
                         var otherAssociatedCanisters = myCastedSender.Parent.Parent.Where(item => (item.Association.IsAssociated) && (!item.Equals(myCastedSender.Parent)));
                         if (otherAssociatedCanisters != null && otherAssociatedCanisters.Count() > 0)
                         {
                             //If max value active canisters sod codes less that myCastedsender parent length update all
                             if (otherAssociatedCanisters.Max(item => item.Association.ColorantCode.Length) < myCastedSender.Parent.Association.ColorantCode.Length)
                             {
                                 mustRefreshListview = true;
                             }
                             if (!mustRefreshListview)
                             {
                                 //If max value active canisters sod description has less length update all
                                 if (otherAssociatedCanisters.Max(item => item.Association.ColorantDescription.Length) < myCastedSender.Parent.Association.ColorantDescription.Length)
                                 {
                                     mustRefreshListview = true;
                                 }
                             }
                         }
                     }
                     catch { mustRefreshListview = false; } //For listView empty

                     if (!mustRefreshListview)
                     {
                         //Get myCastedSender Parent list
                         ObservableCollection<TELREVEXCanisterVM> myParentList = this.ColumnedCanistersList.FirstOrDefault(item => item.Contains(myCastedSender));
                         if (myParentList != null)
                         {
                             //Look if My parent list has others actives canisters and if it has only one left refresh all
                             var othersParentActiveCanisters = myParentList.Where(item => (!item.Equals(myCastedSender)) && (item.Parent.Association.IsAssociated));
                             if (othersParentActiveCanisters != null)
                             {
                                 // The sender is the only associated canister left in its column,
                                 // so the whole view is refreshed.
                                 if (othersParentActiveCanisters.Count() == 0)
                                 {
                                     mustRefreshListview = true;
                                 }
                                 if (!mustRefreshListview)
                                 {
                                     // Also refresh when the sender shows the purge command and no
                                     // other associated canister in its column does.
                                     if (myCastedSender.IsPurgeCommandVisible)
                                     {
                                         if (othersParentActiveCanisters.All(item => !item.IsPurgeCommandVisible))
                                         {
                                             mustRefreshListview = true;
                                         }
                                     } 
                                 }  
                             }
                         }
                     }
                     if (mustRefreshListview)
                     {
                         // Refreshes the default view of the list's ItemsSource, re-rendering
                         // every row rather than only the sender's.
                         System.Windows.Data.CollectionViewSource.GetDefaultView(this.lvCanisters.ItemsSource).Refresh();
                     }
                    
                }
            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
            }
        }
        //------------------------------------------------------------------------------------
        private void FillUpCanisterPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Disables the whole control while the fill-up popup is open; the Closed handler
                // re-enables it.
                this.IsEnabled = false;

            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
            }

        }
        //------------------------------------------------------------------------------------
        private void FillUpCanisterPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
            }
        }
        //------------------------------------------------------------------------

        #endregion


    }
}
