/*
 * Lets a user edit the list of boards of a dispenser and writes the result back to the dispenser's
 * settings. The constructor stores the dispenser and the synchronization context, then Initialize
 * builds one board per child in DispenserLocalData, applies the stored type and optional-pumps
 * flags, and creates the commands. Any change to the collection, or to a board's type or
 * optional-pumps flag, marks Status as Modified and recomputes SaveEnabled, which gates
 * SaveCommand. Saving resizes the connection board settings, persists them and then copies the
 * optional-pumps flags into the dispenser features.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using hStorageManagementPCL;
using hUnitConverter;
using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
    public class TELREVEXDispenserBoardsConfigurationVM : BaseCloseablePageVMWithPopup<bool>
    {
        #region Private Members

        /// <summary>
        /// Created once in Initialize and only when a dispenser is given, so it stays null
        /// otherwise.
        /// </summary>
        private ObservableCollection<TELREVEXBoardConfiguration> _Boards;
        /// <summary>
        /// Passed to the command relays that take a context; it is never used directly here.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;

        private bool _SaveEnabled;
        /// <summary>
        /// Moves to Initialized at the end of Initialize, and to Modified on later edits; it
        /// selects the label in CommandString.
        /// </summary>
        private E_TELREVEXDispenserBoardsConfigurationVMStatus _Status;
        private SAETPCPRev1Dispenser _DispenserParent;
        private TELREVEXBoardConfiguration _SelectedBoard;


        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TELREVEXDispenserBoardsConfigurationVM"/> class.
        /// </summary>
        /// <param name="pDispenserParent">The p dispenser parent.</param>
        /// <param name="pSynchronizationContext">The p synchronization context.</param>
        public TELREVEXDispenserBoardsConfigurationVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
        {
            _SynchronizationContext = pSynchronizationContext;

            // Assigned through the property before Initialize, which reads the field to decide
            // whether to build the boards.
            DispenserParent = pDispenserParent;

            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the boards.
        /// </summary>
        /// <value>
        /// The boards.
        /// </value>
        public ObservableCollection<TELREVEXBoardConfiguration> Boards
        {
            // There is no setter, so the view always sees the instance created in Initialize and
            // follows it through its change notifications.
            get { return _Boards; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [save enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [save enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool SaveEnabled
        {
            get { return _SaveEnabled; }
            private set
            {
                // Equal values raise no notification, so the save command is re-queried only on a
                // real change.
                if (value != _SaveEnabled)
                {
                    _SaveEnabled = value;
                    OnPropertyChanged(nameof(SaveEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public E_TELREVEXDispenserBoardsConfigurationVMStatus Status
        {
            get { return _Status; }
            private set
            {
                if (value != _Status)
                {
                    _Status = value;
                    OnPropertyChanged(nameof(Status));

                    // CommandString is computed from Status, so the view has to be told it changed
                    // as well.
                    OnPropertyChanged(nameof(CommandString));
                }
            }
        }

        /// <summary>
        /// Gets the command string.
        /// </summary>
        /// <value>
        /// The command string.
        /// </value>
        public string CommandString
        {
            get
            {
                // Modified shows the Save label, and every other status shows Ok; both labels run
                // the same SaveCommand.
                switch (Status)
                {
                    case E_TELREVEXDispenserBoardsConfigurationVMStatus.Modified:
                        return Resources.Save;
                    default:
                        return Resources.Ok;
                }
            }
        }

        /// <summary>
        /// Gets the dispenser parent.
        /// </summary>
        /// <value>
        /// The dispenser parent.
        /// </value>
        public SAETPCPRev1Dispenser DispenserParent
        {
            get { return _DispenserParent; }
            set
            {
                // Changing the dispenser later only raises the notification; Boards is not rebuilt
                // for the new dispenser.
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    OnPropertyChanged(nameof(DispenserParent));
                }
            }
        }

        /// <summary>
        /// Gets the selected board.
        /// </summary>
        /// <value>
        /// The selected board.
        /// </value>
        public TELREVEXBoardConfiguration SelectedBoard
        {
            get { return _SelectedBoard; }
            set
            {
                if (value != _SelectedBoard)
                {
                    _SelectedBoard = value;
                    OnPropertyChanged(nameof(SelectedBoard));
                }
            }
        }

        #endregion

        #region BaseCloseablePageVMWithPopup<bool> Members

        /// <summary>
        ///     Gets the popup title.
        /// </summary>
        /// <value>
        ///     The popup title.
        /// </value>
        public override string PopupTitle
        {
            // The title comes from shared localized resources, not from the dispenser.
            get { return Resources.DispenserBoardsConfiguration; }
        }

        #endregion

        #region Commands

        /// <summary>
        ///     Gets or sets the save command.
        /// </summary>
        /// <value>
        ///     The save command.
        /// </value>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Gets or sets the add board command.
        /// </summary>
        /// <value>
        /// The add board command.
        /// </value>
        public ICommand AddBoardCommand { get; set; }

        /// <summary>
        /// Gets or sets the remove board command.
        /// </summary>
        /// <value>
        /// The remove board command.
        /// </value>
        public ICommand RemoveBoardCommand { get; set; }
        #endregion

        #region Private Member Functions

        /// <summary>
        /// Checks the state of if the save is enabled.
        /// </summary>
        private void CheckIfSaveIsEnabled()
        {
            try
            {
                bool lSaveEnabled = false;
                // Boards are walked in order, adding their reserved circuits until the total
                // reaches the dispenser's circuit count. Save is enabled only if that happens
                // exactly at the last board. With 10 circuits, 4+4+4 reaches 12 at the third and
                // last board, giving true. 6+6+4 reaches 12 at the second board, giving false. 4+4
                // only reaches 8, giving false. No boards also gives false. A null dispenser or
                // collection throws here, and the catch logs it and leaves SaveEnabled unchanged.
                int lCircuitsCount = DispenserParent.CastedDispenserFeatures.NOfCircuits;
                int lCircuitsServed = 0;
                int lIdx = 0;
                bool lCont = true;
                while (lCont)
                {
                    if (lIdx < _Boards.Count)
                    {
                        TELREVEXBoardConfiguration lActual = _Boards[lIdx];
                        lCircuitsServed += lActual.NOfReservedCircuits;
                        if (lCircuitsServed >= lCircuitsCount)
                        {
                            lCont = false;
                            // Any board after the one that reaches the count is surplus, so save
                            // stays disabled.
                            lSaveEnabled = (lIdx == _Boards.Count - 1);
                        }
                        lIdx++;
                    }
                    else
                    {
                        lCont = false;
                    }
                }
                // The boolean result is stored in SaveEnabled in one step, so the view is notified
                // once.
                SaveEnabled = lSaveEnabled;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            try
            {
                if (_DispenserParent != null)
                {
                    _Boards = new ObservableCollection<TELREVEXBoardConfiguration>();
                    // The handler is attached before the boards are added, so each added board
                    // gets its PropertyChanged subscription and triggers a save check.
                    _Boards.CollectionChanged += _Boards_CollectionChanged;

                    if (_DispenserParent.DispenserLocalData != null && _DispenserParent.DispenserLocalData.HasChilds)
                    {
                        for (int i = 0; i < _DispenserParent.DispenserLocalData.Childs.Count; i++)
                        {
                            // One board per stored child, numbered by position, so BoardIndex
                            // starts at 0 and has no gaps.
                            _Boards.Add(new TELREVEXBoardConfiguration(i));
                        }
                    }

                    // Stored settings are matched to boards by position. Extra settings are
                    // ignored, and boards without a setting keep their defaults.
                    if (_DispenserParent.CastedDispenserFeatures?.BoardSettings != null)
                    {
                        for (int i = 0; i < _DispenserParent.CastedDispenserFeatures.BoardSettings.Count; i++)
                        {
                            if (i < Boards.Count)
                            {
                                // The simultaneous flag is shown as one of two localized type
                                // strings.
                                Boards[i].SelectedTypeStr = _DispenserParent.CastedDispenserFeatures.BoardSettings[i].IsSimultaneous ? Resources.PCPSimultaneous : Resources.PCPSequential;
                                Boards[i].HasOptionalPumpsBoard = _DispenserParent.CastedDispenserFeatures.BoardSettings[i].HasOptionalPumpsBoard;
                            }
                        }
                    }

                    // Recomputed after the stored settings are applied. With no boards, no
                    // CollectionChanged fires, so this is the only check.
                    CheckIfSaveIsEnabled();

                    if (_Boards.Count > 0)
                    {
                        SelectedBoard = _Boards.First();
                    }
                }

                // Commands are created even without a dispenser, but Boards is then null and the
                // command bodies would fail.
                InitializeCommands();

                // Set last and unconditionally, so any Modified raised by the handlers while the
                // boards were being filled is replaced by Initialized.
                Status = E_TELREVEXDispenserBoardsConfigurationVMStatus.Initialized;
            }
            catch (Exception e)
            {
                // Errors while initializing propagate to the constructor's caller instead of being
                // logged.
                throw e;
            }
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            try
            {
                SaveCommand = new BaseCommandRelay(() =>
                {
                    // When nothing was modified, the command only closes the page with a true
                    // result.
                    if (Status == E_TELREVEXDispenserBoardsConfigurationVMStatus.Modified)
                    {
                        // The loops below compare the connection board settings with the feature
                        // board settings as they stand after NOfBoards is assigned.
                        _DispenserParent.CastedDispenserFeatures.NOfBoards = _Boards.Count;
                        for (int i = _DispenserParent.ConnectionSettings.BoardSettings.Count; i < _DispenserParent.CastedDispenserFeatures.BoardSettings.Count; i++)
                        {
                            // Missing entries are appended with their parent set and added to
                            // Childs, so both lists stay aligned. For example, 2 connection
                            // entries and 4 feature entries add entries 2 and 3.
                            _DispenserParent.ConnectionSettings.BoardSettings.Add(new TELREVEXBoardConnectionSettings() { Parent = _DispenserParent.ConnectionSettings});
                            _DispenserParent.ConnectionSettings.AddChild(_DispenserParent.ConnectionSettings.BoardSettings.Last());
                        }
                        for (int i = _DispenserParent.ConnectionSettings.BoardSettings.Count; i > _DispenserParent.CastedDispenserFeatures.BoardSettings.Count; i--)
                        {
                            // Surplus entries are removed from the end. With 4 connection entries
                            // and 2 feature entries, i=4 removes index 3 and i=3 removes index 2.
                            // Each entry is dropped from Childs, when present there, before it
                            // leaves BoardSettings.
                            int lIdx = _DispenserParent.ConnectionSettings.Childs.IndexOf(_DispenserParent.ConnectionSettings.BoardSettings[i-1]);
                            if (lIdx >= 0)
                            {
                                _DispenserParent.ConnectionSettings.Childs.RemoveAt(lIdx);
                            }
                            _DispenserParent.ConnectionSettings.BoardSettings.RemoveAt(i-1);
                        }

                        // The connection settings are saved before the feature flags are updated
                        // below.
                        _DispenserParent.ConnectionSettings.Save();

                        for(int i = 0; i < _Boards.Count; i++)
                        {
                            // Feature board settings are indexed by board position, so they need
                            // at least as many entries as there are boards.
                            bool lHadOptionalPumps = _DispenserParent.CastedDispenserFeatures.BoardSettings[i].HasOptionalPumpsBoard;

                            _DispenserParent.CastedDispenserFeatures.BoardSettings[i].HasOptionalPumpsBoard = _Boards[i].HasOptionalPumpsBoard;

                            // Agitation is configured only when the optional pumps board goes from
                            // off to on. Turning it off changes nothing else. First and Last throw
                            // InvalidOperationException if there is no optional agitation output
                            // or no agitation group.
                            if (_DispenserParent.CastedDispenserFeatures.BoardSettings[i].HasOptionalPumpsBoard && !lHadOptionalPumps)
                            {
                                // If has optional set agitation on...
                                _DispenserParent.CastedDispenserFeatures.BoardSettings[i].IOConfiguration.First(
                                    item => item.DefaultMeaning == E_SAETIOFlags.OOptAgitation).IsEnabled = true;
                                {
                                    // Set the timings...
                                    _DispenserParent.CastedDispenserFeatures.BoardSettings[i].AgitationGroups.Last().TimeOnMsec = (60 * 1000);
                                    // The last agitation group gets 60,000 ms on (one minute) and
                                    // 7,200,000 ms off (120 minutes).
                                    _DispenserParent.CastedDispenserFeatures.BoardSettings[i].AgitationGroups.Last().TimeOffMsec = (120 * 60 * 1000);
                                }
                            }

                        }
                    }

                    // Runs whether or not anything was modified, so the page always closes with a
                    // true result.
                    Result = true;
                    OnCloseRequired();
                },
                    () =>
                    {
                        return SaveEnabled;
                    },
                    _SynchronizationContext);
                (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SaveEnabled));

                AddBoardCommand = new BaseCommandRelay(() =>
                {
                    // The new board takes the last board's index plus one, or 0 when the list is
                    // empty. For example, boards 0, 1, 2 give 3.
                    int lId = 0;

                    if (_Boards.Count > 0)
                    {
                        lId = _Boards.Last().BoardIndex + 1;
                    }

                    // Adding raises CollectionChanged, which subscribes to the board, checks save
                    // and may mark the page Modified.
                    _Boards.Add(new TELREVEXBoardConfiguration(lId));

                    // The new board is selected, which also makes it the only board the remove
                    // command accepts.
                    SelectedBoard = _Boards.Last();
                });

                RemoveBoardCommand = new BaseCommandRelay(() =>
                {
                    // Removing raises CollectionChanged, which unsubscribes the board and rechecks
                    // save.
                    _Boards.Remove(SelectedBoard);

                    if (_Boards.Count > 0)
                    {
                        // The selection moves to the new last board, so removal can continue from
                        // the end; it becomes null once the list is empty.
                        SelectedBoard = _Boards.Last();
                    }
                    else
                    {
                        SelectedBoard = null;
                    }
                },
                    () =>
                    {
                        // Only the last board can be removed, so board indices stay contiguous
                        // from 0.
                        return SelectedBoard != null && SelectedBoard.Equals(_Boards.LastOrDefault());
                    },
                    _SynchronizationContext);
                (RemoveBoardCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedBoard));
                (RemoveBoardCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(Boards));
            }
            catch(Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the _BoardConfiguration control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void _BoardConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only Type and HasOptionalPumpsBoard changes count as edits. A null property name
                // throws and is logged.
                if ((e.PropertyName.Equals("Type")) || (e.PropertyName.Equals("HasOptionalPumpsBoard")))
                {
                    // A counted board edit sets Modified whatever the current status is.
                    Status = E_TELREVEXDispenserBoardsConfigurationVMStatus.Modified;

                    CheckIfSaveIsEnabled();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }


        /// <summary>
        /// Handles the CollectionChanged event of the _Boards control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void _Boards_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // New boards get the property handler, so their later type or
                        // optional-pumps edits mark the page Modified.
                        if (e.NewItems != null)
                        {
                            foreach (object lItem in e.NewItems)
                            {
                                (lItem as TELREVEXBoardConfiguration).PropertyChanged += _BoardConfiguration_PropertyChanged;
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Reset:
                        // Removed or replaced boards lose the handler, so edits to boards no
                        // longer in the list are ignored.
                        if (e.OldItems != null)
                        {
                            foreach (object lItem in e.OldItems)
                            {
                                (lItem as TELREVEXBoardConfiguration).PropertyChanged -= _BoardConfiguration_PropertyChanged;
                            }
                        }
                        break;
                }
                // Any change to the list can move the point where the circuit count is reached, so
                // save is rechecked on every change.
                CheckIfSaveIsEnabled();

                // Only Initialized moves to Modified here; other statuses are left as they are.
                if (Status == E_TELREVEXDispenserBoardsConfigurationVMStatus.Initialized)
                {
                    Status = E_TELREVEXDispenserBoardsConfigurationVMStatus.Modified;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion


    }
}
