/*
 * View model for editing a purge settings object, holding the currently selected item and the
 * selected step within that item, for binding. The constructor stores the parent, then copies
 * measurement units from the parent's dispenser, then builds four relay commands that add and
 * remove items and steps. The selection setters raise change notifications. Each remove command,
 * and the add-step command, is registered to re-check whether it can run when the selection
 * properties it depends on change. The remove-item command is also registered against the parent's
 * Childs property.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hUnitConverter;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXPurgeSettingsVM : INotifyPropertyChanged
    {
        private ILog _Log;
        private TELREVEXPurgeSettings _Parent;
        private IUnit _HoursMinutesUnit;
        private IUnit _MlUnit;
        private IUnit _DaysUnit;
        private IUnit _PercUnit;
        private IUnit _RpmUnit;
        private IUnit _DaysHoursUnit;
        private IUnit _IntWithoutSymbolUnit;
        private IUnit _StepsUnit;
        private IUnit _SecondsUnit;

        private TELREVEXPurgeSettingsItem _SelectedPurgeSettingsItem;
        private TELREVEXPurgeStep _SelectedPurgeSettingsItemStep;

        public TELREVEXPurgeSettingsVM(TELREVEXPurgeSettings pParent)
        {
            try
            {
                _Log = LogManager.GetLogger(this.GetType().Name);

                _Parent = pParent;

                // Units are loaded before the commands are built. InitializeUnits logs and
                // swallows its own errors, so a missing dispenser only leaves the units null. A
                // failure in InitializeCommands is logged there, rethrown, logged again here, and
                // rethrown to the caller.
                InitializeUnits();
                InitializeCommands();
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
                throw;
            }
        }

        public TELREVEXPurgeSettings Parent { get { return _Parent; } }
        /// <summary>
        /// True only while an item is selected. The SelectedPurgeSettingsItem setter raises this
        /// notification whenever the selection changes, so bound detail panels refresh with it.
        /// </summary>
        public bool ArePurgeSettingsItemDetailsEnabled { get { return SelectedPurgeSettingsItem!=null; } }

        public IUnit HoursMinutesUnit { get { return _HoursMinutesUnit; } }
        public IUnit MlUnit { get { return _MlUnit; } }
        public IUnit DaysUnit { get { return _DaysUnit; } }
        public IUnit PercUnit { get { return _PercUnit; } }
        public IUnit RpmUnit { get { return _RpmUnit; } }
        public IUnit DaysHoursUnit { get { return _DaysHoursUnit; } }
        public IUnit IntWithoutSymbolUnit { get { return _IntWithoutSymbolUnit; } }
        public IUnit StepsUnit { get { return _StepsUnit; } }
        public IUnit SecondsUnit { get { return _SecondsUnit; } }

        public TELREVEXPurgeSettingsItem SelectedPurgeSettingsItem
        {
            get
            {
                return _SelectedPurgeSettingsItem;
            }
            set
            {
                // Assigning the same item again raises no notifications, so the commands that
                // listen to this property are not asked to re-check.
                if (value != _SelectedPurgeSettingsItem)
                {
                    _SelectedPurgeSettingsItem = value;

                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ArePurgeSettingsItemDetailsEnabled));
                }
            }
        }
        public TELREVEXPurgeStep SelectedPurgeSettingsItemStep
        {
            get
            {
                return _SelectedPurgeSettingsItemStep;
            }
            set
            {
                if (value != _SelectedPurgeSettingsItemStep)
                {
                    _SelectedPurgeSettingsItemStep = value;

                    OnPropertyChanged();
                    OnPropertyChanged("ArePurgeStepDetailsEnabled");
                }
            }
        }

        public ICommand AddPurgeSettingsItemCommand { get; set; }
        public ICommand RemovePurgeSettingsItemCommand { get; set; }

        public ICommand AddPurgeStepCommand { get; set; }
        public ICommand RemovePurgeStepCommand { get; set; }

        #region Initialize Commands
        private void InitializeCommands()
        {
            try
            {
                // Adds an item named "New" to the parent, then selects whatever is last in Childs
                // after the add.
                AddPurgeSettingsItemCommand = new BaseCommandRelay(() =>
                {
                    _Parent.AddChild(new TELREVEXPurgeSettingsItem(_Parent) { Name = "New" });
                    SelectedPurgeSettingsItem = _Parent.Childs.Last();
                }
                );

                RemovePurgeSettingsItemCommand = new BaseCommandRelay(() =>
                {
                    // After removal, selection falls to the last remaining item, or to null when
                    // none remain. For example, removing the first of three items selects the
                    // third.
                    _Parent.Childs.Remove(SelectedPurgeSettingsItem);

                    if (_Parent.Childs.Count > 0) SelectedPurgeSettingsItem = _Parent.Childs.Last();
                    else SelectedPurgeSettingsItem = null;
                }
                , () =>
                {
                    // Removal is allowed only when Childs exists and is non-empty, and an item is
                    // selected. Null or empty Childs leaves lReturn false, and the &= keeps it
                    // false.
                    bool lReturn = false;
                    if (_Parent.Childs != null &&
                        _Parent.Childs.Count > 0) lReturn = true;
                    lReturn &= SelectedPurgeSettingsItem != null;

                    return lReturn;
                }
                );

                (RemovePurgeSettingsItemCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_Parent, nameof(_Parent.Childs));
                (RemovePurgeSettingsItemCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedPurgeSettingsItem));

                // Appends a step named "New" to the selected item and selects the last step. The
                // can-execute check ensures SelectedPurgeSettingsItem is not null when this body
                // runs.
                AddPurgeStepCommand = new BaseCommandRelay(() =>
                {
                    SelectedPurgeSettingsItem.AddChild(new TELREVEXPurgeStep(SelectedPurgeSettingsItem) { Name = "New" });
                    SelectedPurgeSettingsItemStep = SelectedPurgeSettingsItem.Childs.Last();
                }, () =>
                {
                    return SelectedPurgeSettingsItem != null;
                }
                );

                (AddPurgeStepCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedPurgeSettingsItem));

                RemovePurgeStepCommand = new BaseCommandRelay(() =>
                {
                    // Mirrors item removal one level down. The next selected step is the last step
                    // left in the selected item, or null.
                    SelectedPurgeSettingsItem.Childs.Remove(SelectedPurgeSettingsItemStep);

                    if (SelectedPurgeSettingsItem.Childs.Count > 0) SelectedPurgeSettingsItemStep = SelectedPurgeSettingsItem.Childs.Last();
                    else SelectedPurgeSettingsItemStep = null;
                }
                , () =>
                {
                    bool lReturn = false;
                    // The short-circuit && checks the selected item before touching its Childs, so
                    // this test never dereferences a null item. A step must also be selected.
                    if (SelectedPurgeSettingsItem != null &&
                        SelectedPurgeSettingsItem.Childs != null &&
                        SelectedPurgeSettingsItem.Childs.Count > 0) lReturn = true;
                    lReturn &= SelectedPurgeSettingsItemStep != null;

                    return lReturn;
                }
                );

                (RemovePurgeStepCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedPurgeSettingsItem));
                (RemovePurgeStepCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedPurgeSettingsItemStep));
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
                throw;
            }
        }
        #endregion

        #region Private Methods
        private void InitializeUnits()
        {
            try
            {
                // The null-conditional chain yields null if the parent, its parent, or the
                // dispenser is missing, or if the dispenser is not an hVirtualDispenser. In each
                // of those cases every unit field stays null.
                hVirtualDispenser lParentDispenser = _Parent?.Parent?.ParentDispenser as hVirtualDispenser;

                if (lParentDispenser != null)
                {
                    // Every unit exposed by this view model is taken from the dispenser's base
                    // units, so displayed values follow that dispenser's unit setup.
                    hDispenserBaseUnits lDispenserUnits = lParentDispenser.BaseUnits;
                    _MlUnit = lDispenserUnits.MillilitersUnit;
                    _HoursMinutesUnit = lDispenserUnits.HoursMinutesUnit;
                    _DaysUnit = lDispenserUnits.DaysUnit;
                    _PercUnit = lDispenserUnits.PercUnit;
                    _RpmUnit = lDispenserUnits.RpmUnit;
                    _DaysHoursUnit = lDispenserUnits.DaysHoursUnit;
                    _IntWithoutSymbolUnit = lDispenserUnits.IntWithoutSymbolUnit;
                    _StepsUnit = lDispenserUnits.StepsUnit;
                    _SecondsUnit = lDispenserUnits.SecondsUnit;
                }
            }
            catch (Exception err)
            {
                // Unit lookup errors are logged but not rethrown, so construction continues with
                // any units not yet assigned still null.
                _Log.Error("Runtime error", err);
            }
        }
        #endregion Private Methods

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given, as in
        /// the selection setters.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string pPropertyName = null)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var lHandler = PropertyChanged;
            if (null != lHandler) lHandler(this, new PropertyChangedEventArgs(pPropertyName));
        }
        #endregion
    }
}
