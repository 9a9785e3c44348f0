/*
 * Builds a grid of canister level widgets from a TELREVEXCanisters collection taken from the
 * DataContext, one UCCanister per canister that has at least one circuit, each bound to that
 * canister's levels, fill color, level-sensor data and number. Drawing happens when the control
 * loads and again whenever the parent SAETPCPRev1Dispenser's features raise
 * CanistersStatusUCRefreshNeeded; that handler is attached on Loaded and detached on Unloaded.
 * Every draw clears the grid's children, rows and columns and rebuilds them, so widgets are never
 * reused between draws. Errors are logged; load and unload errors are rethrown as well.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using syriRoUC;
using hWPFControls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CanistersStatusUC.xaml
    /// </summary>
    public partial class CanistersStatusUC : UserControl
    {
        /// <summary>
        /// Logger named after the runtime type, so a derived control logs under its own name.
        /// </summary>
        ILog _Log;
       
        public CanistersStatusUC()
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the whole grid layout; callers need no prior cleanup because children, rows and
        /// columns are all cleared first.
        /// </summary>
        private void DrawCanisters(syriRo.Dispenser.TELREVEXCanisters pCanistersSource)
        {
            try
            {
                //Seleziono una canister UI per ogni canister, in questo modo posso attaccare il DataContext
                var _CanistersWithCircuits = pCanistersSource.Where(item => item.Settings.Circuits.Count > 0);
                grCanisters.Children.Clear();
                grCanisters.ColumnDefinitions.Clear();
                grCanisters.RowDefinitions.Clear();
                int totalGridRows = 0;
                int totalGridColumns = 0;

                // Rounds half of the full source count upward: 17 canisters give 8 + 1 = 9.
                // Canisters without circuits are included in this count, so the first row can end
                // up longer than half of the drawn widgets.
                int halfCanisters = (pCanistersSource.Count / 2);
                if (pCanistersSource.Count % 2 != 0)
                    halfCanisters += 1;

                for (int i = 0; i < _CanistersWithCircuits.Count(); i++)
                {
                    var item = _CanistersWithCircuits.ElementAt(i);
                    UCCanister uiCanister = new UCCanister();
                    // More than 16 drawn canisters are split over two rows of at most
                    // halfCanisters each; 16 or fewer go in a single row.
                    if (_CanistersWithCircuits.Count() > 16)
                    {
                        totalGridColumns++;
                        // Trace with 20 canisters, half = 10: at i = 0 the counter is reset to
                        // column 0 and row 0 is added; i = 1..9 take columns 1..9; at i = 10 the
                        // counter reaches 10, so row 1 starts at column 0 and holds i = 10..19.
                        if (i == 0 || (totalGridColumns >= halfCanisters))
                        {
                            if (i != 0)
                                totalGridRows++;
                            totalGridColumns = 0;
                            grCanisters.RowDefinitions.Add(new RowDefinition());
                        }

                        // While i still equals the column index, the widget is in the first row,
                        // so columns are created only there; the second row reuses them.
                        if (i <= totalGridColumns && grCanisters.ColumnDefinitions.Count <=totalGridColumns)
                        {
                            grCanisters.ColumnDefinitions.Add(new ColumnDefinition());
                        }

                        Grid.SetColumn(uiCanister, totalGridColumns);
                        Grid.SetRow(uiCanister, totalGridRows);
                    }
                    else
                    {
                        // Single-row layout: one new column per canister, placed at index i.
                        grCanisters.ColumnDefinitions.Add(new ColumnDefinition());
                        Grid.SetColumn(uiCanister, i);
                    }

                    // New converter instances per widget, shared only by that widget's bindings.
                    IValueConverter _RLSTVConverter = new ParametrizedBooleanToVisibilityConverter();
                    IValueConverter _LSCLRConverter = new LevelSensorStatusToColorConverter();
                    uiCanister.DataContext = item;
                    uiCanister.FillToCanisterGradientPerc = 1;
                    uiCanister.CanisterCornerRadius = new CornerRadius(1);
                    uiCanister.SetBinding(UCCanister.AlertLevelPercProperty, new Binding() { Source = item, Path = new PropertyPath("Settings.MinimumLevelPerc"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    uiCanister.SetBinding(UCCanister.WarningLevelPercProperty, new Binding() { Source = item, Path = new PropertyPath("Settings.WarningLevelPerc"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    uiCanister.SetBinding(UCCanister.CurrentLevelPercProperty, new Binding() { Source = item, Path = new PropertyPath("LocalData.CurrentLevelPerc"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    uiCanister.SetBinding(UCCanister.FillColorProperty, new Binding() { Source = item, Path = new PropertyPath("Association"),Converter=new RGBToColorConverter() });
                    uiCanister.LabelVisibility = System.Windows.Visibility.Visible;
                    // The level-sensor target, line visibility and color all come from the first
                    // circuit only, whatever other circuits the canister has.
                    uiCanister.SetBinding(UCCanister.LevelSensorWorkingLevelPercProperty, new Binding() { Source = item, Path = new PropertyPath("Settings.Circuits[0].Settings.DispenserSpecificSettings.LevelSensorTargetPerc"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    uiCanister.SetBinding(UCCanister.LevelSensorLineVisibilityProperty, new Binding() { Source = item, Path = new PropertyPath("Settings.Circuits[0].Settings.DispenserSpecificSettings.HasLevelSensor"), Converter = _RLSTVConverter, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    uiCanister.SetBinding(UCCanister.LevelSensorColorProperty, new Binding() { Source = item, Path = new PropertyPath("Settings.Circuits[0].CurrentLevelSensorStatus"), Converter = _LSCLRConverter, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    uiCanister.SetBinding(UCCanister.LabelContentProperty, new Binding() { Source = item, Path = new PropertyPath("Number"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged  });
                    uiCanister.LevelSensorLineHeight = 12;
                    uiCanister.LevelSensorLineScaleX = 0.4;
                    grCanisters.Children.Add(uiCanister);
                }
            }
            catch (Exception e)
            {
                // Layout errors are logged and swallowed, so a failed draw can leave the grid
                // partly built.
                _Log.Error("Runtime error", e);
            }
        }

        /// <summary>
        /// Redraws from whatever the DataContext holds at call time, not from the collection seen
        /// when the control loaded.
        /// </summary>
        private void CheckCanisters()
        {
            try
            {
                // DataContext is read again at refresh time. A non-TELREVEXCanisters context leaves
                // the layout unchanged.
                if (this.DataContext != null && DataContext is TELREVEXCanisters)
                {
                    TELREVEXCanisters _Cn = this.DataContext as TELREVEXCanisters;
                    this.DrawCanisters(_Cn);
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }

        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {                
                if (this.DataContext != null && DataContext is TELREVEXCanisters)
                {
                    TELREVEXCanisters _Cn = this.DataContext as TELREVEXCanisters;

                    // Only a SAETPCPRev1Dispenser parent offers the refresh event; with any other
                    // parent the control draws once on load and never refreshes.
                    if (_Cn.Parent != null && _Cn.Parent is SAETPCPRev1Dispenser)
                    {
                        SAETPCPRev1Dispenser rev1Dispenser = _Cn.Parent as SAETPCPRev1Dispenser;
                        if (rev1Dispenser.CastedDispenserFeatures != null)
                        {
                            // Paired with the removal in UserControl_Unloaded, so a control that
                            // is unloaded and loaded again keeps a single subscription instead of
                            // stacking handlers.
                            rev1Dispenser.CastedDispenserFeatures.CanistersStatusUCRefreshNeeded += CastedDispenserFeatures_CanistersNumberChanged;
                        }
                    }                        
                                        
                    this.DrawCanisters(_Cn);
                }                
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Unlike the redraw paths, load failures propagate to the caller after logging.
                throw;
            }
        }

        private void CastedDispenserFeatures_CanistersNumberChanged(object sender, EventArgs e)
        {
            try
            {
                // Invoke marshals the redraw onto the control's dispatcher thread, whatever thread
                // raises the event, and blocks the raiser until the redraw finishes.
                this.Dispatcher.Invoke(CheckCanisters);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext != null && DataContext is TELREVEXCanisters)
                {
                    TELREVEXCanisters _Cn = this.DataContext as TELREVEXCanisters;
                    if (_Cn.Parent != null && _Cn.Parent is SAETPCPRev1Dispenser)
                    {
                        SAETPCPRev1Dispenser rev1Dispenser = _Cn.Parent as SAETPCPRev1Dispenser;
                        if (rev1Dispenser.CastedDispenserFeatures != null)
                        {
                            // Removing the handler stops the features object from calling into,
                            // and holding a reference to, a control that is no longer shown.
                            rev1Dispenser.CastedDispenserFeatures.CanistersStatusUCRefreshNeeded -= CastedDispenserFeatures_CanistersNumberChanged;
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

    }
}
