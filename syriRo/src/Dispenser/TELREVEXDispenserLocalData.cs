/*
 * Keeps dispenser-wide local data and one child record per board, saves it to an XML file, and
 * reconciles it with the connected boards. CheckWithBoards makes the child list match the board
 * count the driver reports, lets each child check its board, and combines their free running
 * counter results. It then calls SynchWithBoard to reset the counters on the boards. When a synch
 * is needed or overdue, it pulses the ResetAgitation flag on the command control words. A separate
 * method builds a purge maintenance operation from the circuits, and FromXElement/ToXElement store
 * the three fields plus the children under a "Boards" element.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using hTimers;
using Default = syriRo.Protocol.TELREVEXDefault; 
#endregion

namespace syriRo.Dispenser
{
    /// <summary>
    /// Storable item whose children are TELREVEXBoardLocalData records kept in the same order as
    /// the boards reported by the driver.
    /// </summary>
    public class TELREVEXDispenserLocalData : hStorableBaseItem<TELREVEXBoardLocalData>
    {

        #region Private Fields

        /// <summary>
        /// Owning dispenser that supplies the driver, circuits, status, commands and settings; most
        /// methods check it for null before use and then do nothing.
        /// </summary>
        SAETPCPRev1Dispenser _Parent;

        /// <summary>
        /// MinValue makes the time elapsed since the last synch very large, so the overdue test in
        /// CheckWithBoards passes on the first connected check.
        /// </summary>
        DateTime _LastMultiboardSynch = DateTime.MinValue;
        DateTime _LastCheckMaintenanceExecution = DateTime.MinValue;
        /// <summary>
        /// Defaults to true, and FromXElement falls back to true when the stored element is
        /// missing.
        /// </summary>
        bool _PurgeAllCanistersInMaintenanceSelected = true;

        #endregion

        #region Constructor and Inizialization

        /// <summary>
        /// Children are reset before the file location is set. FilePath is set only when a parent
        /// with a non-empty DataPath is given, while FileName is always set.
        /// </summary>
        public TELREVEXDispenserLocalData(SAETPCPRev1Dispenser pParent)
        {
            _Parent = pParent;
            ResetChilds();
            if (_Parent != null && _Parent.DataPath != "")
            {
                FilePath = _Parent.GetPathForSection(E_StorableItemSection.SaveAndLoad,
                    E_StorableItemSectionOwner.FileSystem);
            }
            FileName = "Dispenser.xml";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Unlike the other properties, the setter raises no change notification.
        /// </summary>
        public SAETPCPRev1Dispenser Parent
        {
            get { return _Parent; }
            set
            {
                if (_Parent != value)
                {
                    _Parent = value;
                }
            }
        }

        /// <summary>
        /// Change notification is raised only when the value actually changes; CheckWithBoards
        /// updates it after a successful agitation synch.
        /// </summary>
        public DateTime LastMultiboardSynch
        {
            get { return _LastMultiboardSynch; }
            set
            {
                if (_LastMultiboardSynch != value)
                {
                    _LastMultiboardSynch = value;
                    OnPropertyChanged("LastMultiboardSynch");
                }
            }
        }

        /// <summary>
        /// Stored and restored through the XML methods; it raises change notification only on a
        /// real change.
        /// </summary>
        public DateTime LastCheckMaintenanceExecution
        {
            get { return _LastCheckMaintenanceExecution; }
            set
            {
                if (_LastCheckMaintenanceExecution != value)
                {
                    _LastCheckMaintenanceExecution = value;
                    OnPropertyChanged("LastCheckMaintenanceExecution");
                }
            }
        }

        /// <summary>
        /// Null until CheckWithBoards first runs, and replaced by a new object on every call to it.
        /// </summary>
        public DispenserLocalDataCheckResult CheckResult { get; set; }

        public bool PurgeAllCanistersInMaintenanceSelected
        {
            get { return _PurgeAllCanistersInMaintenanceSelected; }
            set
            {
                if (value != _PurgeAllCanistersInMaintenanceSelected)
                {
                    _PurgeAllCanistersInMaintenanceSelected = value;
                    OnPropertyChanged("PurgeAllCanistersInMaintenanceSelected");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns at most one operation: a custom purge operation whose CustomObject pairs the
        /// canisters in purge alarm with the list of all canisters. Its information text starts as
        /// Resources.None and becomes the alarm caption followed by the sorted canister names once
        /// the alarm list is obtained.
        /// </summary>
        public List<TELREVEXMaintenanceOperation> GetDispenserLocalDataMaintenanceRequiredOperations()
        {

            var ltOperationList = new List<TELREVEXMaintenanceOperation>();

            try
            {
                if (_Parent != null && _Parent.Circuits != null && _Parent.Circuits is TELREVEXCircuits)
                {
                    var PurgeOperation = new TELREVEXMaintenancePurgeOperation(_Parent.Maintenance)
                    {
                        Type = E_TELREVEXMaintenanceOperationType.Custom
                    };
                    PurgeOperation.SetCustomDescription(Resources.Purge);


                    IEnumerable<TELREVEXPurgeDispensingCan> ltListInPurgeAlarm = null;
                    IEnumerable<TELREVEXPurgeDispensingCan> ltListAllCanister = null;

                    var ltString = Resources.None;
                    PurgeOperation.SetCustomInformations(ltString);

                    // The cans returned for true are tagged Maintenance_OnlyInAlmCanisters below,
                    // and their canister names are reported as the ones in purge alarm.
                    ltListInPurgeAlarm = (_Parent.Circuits as TELREVEXCircuits).GetPurgeDispensingCans(true);

                    if (ltListInPurgeAlarm != null)
                    {
                        // Materialised once so its count can be stored as TotalCan on every can;
                        // the loop below enumerates the source again.
                        var ltSourceList = ltListInPurgeAlarm.ToList();
                        var ltCanistersList = new List<string>();

                        foreach (TELREVEXPurgeDispensingCan can in ltListInPurgeAlarm)
                        {
                            try
                            {
                                // Tagging is wrapped on its own so that a failure is logged and
                                // the remaining cans are still processed.
                                can.CastedInfo.Caller = E_TELREVEXPurgeCaller.Maintenance_OnlyInAlmCanisters;
                            }
                            catch (Exception lEx)
                            {
                                _Log.Error("Runtime error", lEx);
                            }
                            if (can != null)
                            {
                               

                                can.Info.TotalCan = ltSourceList.Count;

                                // Each can yields items and each item yields circuits; the display
                                // name of each circuit's parent canister is collected once, so
                                // duplicates are dropped.
                                foreach (var liItem in can)
                                {
                                    if (liItem != null)
                                    {
                                        foreach (var circuit in liItem)
                                        {
                                            if (circuit != null)
                                            {
                                                if (!ltCanistersList.Contains(circuit.Circuit.ParentCanister.Settings.DisplayName))
                                                {
                                                    ltCanistersList.Add(circuit.Circuit.ParentCanister.Settings.DisplayName);
                                                }   
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // With names "B", "A" and "B" the list holds "A" and "B", and the text
                        // becomes "A;B;" with a trailing separator. With no names the text stays
                        // Resources.None, so the caption is followed by that value.
                        if (ltCanistersList.Count > 0)
                        {
                            ltCanistersList.Sort();
                            ltString = "";
                            foreach (string ltItem in ltCanistersList)
                            {
                                ltString += $"{ltItem};";
                            }
                        }
                        PurgeOperation.SetCustomInformations(string.Format("{0}: {1}",
                            Resources.CanistersInPurgeAlarm, ltString));
                    }

                    // The cans returned for false are tagged Maintenance_AllCanisters. A tagging
                    // failure is logged and the operation is still built.
                    ltListAllCanister = (_Parent.Circuits as TELREVEXCircuits).GetPurgeDispensingCans(false);
                    try
                    {
                        if (ltListAllCanister != null)
                        {
                            foreach (var can in ltListAllCanister)
                            {
                                can.CastedInfo.Caller = E_TELREVEXPurgeCaller.Maintenance_AllCanisters;
                            }
                        }
                    }
                    catch (Exception lEx)
                    {
                        _Log.Error("Runtime error", lEx);
                    }
                    // Index 0 holds the alarm list and index 1 the full list; either entry is null
                    // when the circuits returned null.
                    PurgeOperation.CustomObject = new List<IEnumerable<TELREVEXPurgeDispensingCan>> {ltListInPurgeAlarm, ltListAllCanister};

                    ltOperationList.Add(PurgeOperation);
                   
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
            // The list is empty when the circuits are not TELREVEX circuits or when an error
            // occurs.
            return ltOperationList;
        }

        /// <summary>
        /// When the driver is missing or disconnected, the result carries only the check time and
        /// MultiBoardSynchNeeded false, with board counts left at their defaults. Any exception is
        /// logged and the partly filled result is returned.
        /// </summary>
        public DispenserLocalDataCheckResult CheckWithBoards()
        {
            CheckResult = new DispenserLocalDataCheckResult
            {
                CheckDateTime = DateTime.Now,
                MultiBoardSynchNeeded = false
            };

            try
            {
                if (_Parent?.BoardCmdDrv != null)
                {
                    if (_Parent.BoardCmdDrv.IsConnected == true)
                    {
                        // The stored child count is the board count from the previous run or from
                        // the loaded file, and SPDrv.Count is the number of boards now present.
                        CheckResult.PreviousNOfBoards = Childs.Count;
                        CheckResult.CurrentNOfBoards = _Parent.BoardCmdDrv.SPDrv.Count;
                        if ((CheckResult.PreviousNOfBoards != CheckResult.CurrentNOfBoards))
                        {
                            // A change in board count asks for a synch only if more than one board
                            // is now present; the aggregation below overwrites this value outside
                            // demo mode.
                            CheckResult.MultiBoardSynchNeeded = CheckResult.CurrentNOfBoards > 1;

                            // Shrinking removes children from the end, so going from 4 to 2 boards
                            // removes indices 3 then 2. Growing from 1 to 3 appends two new
                            // children, and existing children keep their positions.
                            if (CheckResult.PreviousNOfBoards > CheckResult.CurrentNOfBoards)
                            {
                                for (var liInd = CheckResult.PreviousNOfBoards - 1;
                                    liInd >= CheckResult.CurrentNOfBoards;
                                    liInd--)
                                {
                                    Childs.RemoveAt(liInd);
                                }
                            }
                            else
                            {
                                for (var liInd = CheckResult.PreviousNOfBoards;
                                    liInd < CheckResult.CurrentNOfBoards;
                                    liInd++)
                                {
                                    AddChild(new TELREVEXBoardLocalData
                                    {
                                        Parent = this
                                    });
                                }
                            }
                        }

                        // Each child sets its own CheckResult, which the aggregation below reads.
                        foreach (var lobjBoardLData in Childs)
                        {
                            lobjBoardLData.CheckWithBoard();
                        }

                        // Demo mode reports OkDemo with zero deviation and skips the aggregation,
                        // the board synch and the agitation pulse.
                        if (_Parent.ConnectionSettings.IsDemoMode)
                        {
                            CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.OkDemo;
                            CheckResult.FreeRunningCounterDeviation = new TimeSpan(0);
                        }
                        else
                        {
                            CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.NotChecked;
                            var lbAreAllTheSame = false;
                            var liDetectedFreeRunningCounter = 0;
                            var liDetectedFreeRunningCounterMin = 0;
                            var lbWarning = false;
                            // If the aggregation throws, the exception is swallowed, and the
                            // defaults (NotChecked, zero counters, both flags false) drive the
                            // decisions that follow.
                            try
                            {
                                // Only children that produced a CheckResult take part; the query
                                // is lazy and is evaluated again each time it is enumerated.
                                IEnumerable<TELREVEXBoardLocalData> lobjList =
                                    from myItem in Childs
                                    where myItem.CheckResult != null
                                    select myItem;

                                if (lobjList != null && lobjList.Count() > 0)
                                {
                                    var liBoards = Childs.Count;
                                    // True only when every child has a result, for example 3 of 3
                                    // boards; 2 of 3 leaves it false, which forces a synch below.
                                    lbWarning = liBoards.Equals(lobjList.Count());
                                    // The combined deviation is the smallest per-board deviation.
                                    // The combined result is the enum value with the highest
                                    // integer, so enum order decides which board result wins.
                                    CheckResult.FreeRunningCounterDeviation =
                                        (from myItem in lobjList
                                         select myItem.CheckResult.FreeRunningCounterDeviation).Min();
                                    CheckResult.FreeRunningCounterCheckResult = (E_LocalDataCheckResult)
                                        (from myItem in lobjList
                                         select (int)myItem.CheckResult.FreeRunningCounterCheckResult).Max();


                                    // The maximum and minimum detected counters are taken only
                                    // over boards whose result is not Ok, because Ok boards
                                    // contribute int.MinValue to the maximum and int.MaxValue to
                                    // the minimum. If every board is Ok, these extremes stay in
                                    // place and the two values differ.
                                    liDetectedFreeRunningCounter = (from myItem in lobjList
                                                                    select
                                                                        myItem.CheckResult.FreeRunningCounterCheckResult != E_LocalDataCheckResult.Ok
                                                                        ? myItem.CheckResult.DetectedFreeRunningCounter
                                                                        : int.MinValue).Max();

                                    liDetectedFreeRunningCounterMin = (from myItem in lobjList
                                                                       select
                                                                           myItem.CheckResult.FreeRunningCounterCheckResult != E_LocalDataCheckResult.Ok
                                                                           ? myItem.CheckResult.DetectedFreeRunningCounter
                                                                           : int.MaxValue).Min();

                                    // With two non-Ok boards both reporting 100, the values match;
                                    // with 100 and 140 they do not.
                                    lbAreAllTheSame = liDetectedFreeRunningCounter.Equals(liDetectedFreeRunningCounterMin);
                                }
                            }
                            catch
                            {
                            }
                            // A synch is needed unless every board has a result and all non-Ok
                            // boards agree on the detected counter.
                            CheckResult.MultiBoardSynchNeeded = !(lbWarning && lbAreAllTheSame);
                            // An Ok result is downgraded to MultiBoardNotMatch when the spread
                            // exceeds 30; for example, 140 minus 100 gives 40.
                            if (CheckResult.FreeRunningCounterCheckResult == E_LocalDataCheckResult.Ok &&
                                (liDetectedFreeRunningCounter - liDetectedFreeRunningCounterMin) > 30)
                            {
                                CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.MultiBoardNotMatch;
                            }

                            // The listed results are logged as info and any other value as a
                            // warning, with the same message text.
                            switch (CheckResult.FreeRunningCounterCheckResult)
                            {
                                case E_LocalDataCheckResult.Ok:
                                case E_LocalDataCheckResult.OkDemo:
                                case E_LocalDataCheckResult.NotChecked:
                                case E_LocalDataCheckResult.MultiBoardNotMatch:
                                case E_LocalDataCheckResult.MultiBoardSynchError:
                                    _Log.InfoFormat(
                                        "Check BoardsLocalData: FreeRunningCounterResult={0}, PreviousBoards={1}, CurrentBoards={2}",
                                        CheckResult.FreeRunningCounterCheckResult, CheckResult.PreviousNOfBoards,
                                        CheckResult.CurrentNOfBoards);
                                    break;
                                default:
                                    _Log.WarnFormat(
                                        "Check BoardsLocalData: FreeRunningCounterResult={0}, PreviousBoards={1}, CurrentBoards={2}",
                                        CheckResult.FreeRunningCounterCheckResult, CheckResult.PreviousNOfBoards,
                                        CheckResult.CurrentNOfBoards);
                                    break;
                            }

                            // Runs on every connected, non-demo check whatever the result; its
                            // return value is not used here.
                            SynchWithBoard();

                            // The agitation reset runs when a synch is needed or when the days
                            // since LastMultiboardSynch reach
                            // Default.MultiBoardAgitationSynchEveryDays.
                            if (CheckResult.MultiBoardSynchNeeded ||
                                ((DateTime.Now - LastMultiboardSynch).TotalDays >= Default.MultiBoardAgitationSynchEveryDays))
                            {
                                // The flag is set on the main control word and on each child
                                // before a single write. LastMultiboardSynch advances only if that
                                // write executed, so a failed write is retried on the next check.
                                Parent.CastedDispenserCommands.CommandsCW.SetFlag(E_TELREVEXCmdFlags.ResetAgitation, true);

                                foreach (TELREVEXWriteCommandsControlWordArgs lobjItem in Parent.CastedDispenserCommands.CommandsCW.CastedChilds)
                                {
                                    lobjItem.SetFlag(E_TELREVEXCmdFlags.ResetAgitation, true);
                                }
                                if (Parent.CastedDispenserCommands.CommandsCW.WriteOnDevice().CmdExecuted)
                                {
                                    _Log.InfoFormat("Multiboard agitation synch executed. Needed={0}, PreviousSynch={1}",
                                        CheckResult.MultiBoardSynchNeeded,
                                        LastMultiboardSynch);
                                    LastMultiboardSynch = DateTime.Now;
                                }
                                else
                                {
                                    _Log.WarnFormat("Multiboard agitation synch Failed. Needed={0}, PreviousSynch={1}",
                                        CheckResult.MultiBoardSynchNeeded,
                                        LastMultiboardSynch);
                                }

                                // The flag is cleared and written again whatever the first write
                                // did, which turns the reset into a pulse; the outcome of this
                                // second write is not checked.
                                Parent.CastedDispenserCommands.CommandsCW.SetFlag(E_TELREVEXCmdFlags.ResetAgitation, false);
                                foreach (TELREVEXWriteCommandsControlWordArgs lobjItem in Parent.CastedDispenserCommands.CommandsCW.CastedChilds)
                                {
                                    lobjItem.SetFlag(E_TELREVEXCmdFlags.ResetAgitation, false);
                                }
                                Parent.CastedDispenserCommands.CommandsCW.WriteOnDevice();
                            }
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
            return CheckResult;
        }

        /// <summary>
        /// Returns true in demo mode without touching the boards. It returns false when the driver
        /// is missing or disconnected, or when any step fails or throws.
        /// </summary>
        public bool SynchWithBoard()
        {
            var lbRet = false;

            try
            {
                if (_Parent?.BoardCmdDrv != null)
                {
                    if (_Parent.BoardCmdDrv.IsConnected == true)
                    {
                        var lobjDev = _Parent;

                        if (lobjDev.ConnectionSettings.IsDemoMode)
                        {
                            lbRet = true;
                        }
                        else
                        {
                            // A single reset area is written with BoardIndex -1, as set here.
                            ISAETWriteableArea lobjArea = new TELREVEXResetFreeRunningCounterAndAnalogicValues
                            {
                                BoardIndex = -1
                            };

                            // Nothing further happens unless the device reports the write as
                            // executed.
                            lbRet = lobjDev.BoardCmdDrv.WriteArea(lobjArea).CmdExecuted;
                            if (lbRet)
                            {
                                // The return value becomes the EEPROM save result, but the child
                                // timestamps and cached status below are reset whenever the area
                                // write succeeded, even if the save fails.
                                lbRet = lobjDev.BoardCmdDrv.SaveDataOnEEProm(E_TelrevexSTMEEPromSections.Sensors) ==
                                        E_TelrevexSTMErrorCodes.Ok;
                                foreach (TELREVEXBoardLocalData lobjItem in Childs)
                                {
                                    // The child's position is used to address the status child at
                                    // the same index, so the two collections must stay aligned
                                    // board by board.
                                    var liIndex = Childs.IndexOf(lobjItem);
                                    // Both synch timestamps are set to the current time, and the
                                    // cached counter and analog durations for that board are
                                    // cleared.
                                    lobjItem.FreeRunningCounterLastSynch = DateTime.Now;
                                    lobjItem.AnalogicInputLastSynch = DateTime.Now;
                                    lobjDev.Status.MiscellaneousStatus.GetCastedChild(liIndex).FreeRunningCounter.FreeRunningCounter =
                                        0;
                                    lobjDev.Status.MiscellaneousStatus.GetCastedChild(liIndex)
                                        .AnInputUnderMinThDuration.Minutes = 0;
                                    lobjDev.Status.MiscellaneousStatus.GetCastedChild(liIndex)
                                        .AnInputAboveMaxThDuration.Minutes = 0;
                                    lobjDev.Status.MiscellaneousStatus.GetCastedChild(liIndex)
                                        .MaxAnalogicInputValueDetected.Value = 0;
                                    lobjDev.Status.MiscellaneousStatus.GetCastedChild(liIndex)
                                        .MinAnalogicInputValueDetected.Value = 0x7F7F;
                                }
                            }
                            if (lbRet)
                            {
                                _Log.Info("SynchWithBoard Completed");
                                // The status is refreshed from the device only after a full
                                // success; on failure the cached values keep the local resets made
                                // above.
                                lobjDev.Status.MiscellaneousStatus.Refresh();
                            }
                            else
                            {
                                _Log.Warn("SynchWithBoard Failed");
                            }
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                lbRet = false;
                _Log.Error("Runtime error", lEx);
            }

            return lbRet;
        }

        #endregion

        /// <summary>
        /// After the base handling, every added item is linked back to this object as its parent.
        /// An added item that is not a TELREVEXBoardLocalData makes the as-cast null, and the
        /// resulting exception is logged and rethrown.
        /// </summary>
        public override void OnChilds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                base.OnChilds_CollectionChanged(sender, e);

                if (e.NewItems != null)
                {
                    foreach (var lobjItem in e.NewItems)
                    {
                        (lobjItem as TELREVEXBoardLocalData).Parent = this;
                    }
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                throw;
            }
            
        }

        /// <summary>
        /// Accepts either this class's own element or a parent that contains it. A null argument
        /// returns true and changes nothing. Any exception returns false, with fields assigned
        /// before the failure keeping their new values.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            var lbRet = false;
            try
            {
                if (pArgs!=null)
                {
                    var ltArgs = pArgs;
                    // If neither the element nor a child carries ClassName, ltArgs is null and the
                    // reads below throw, so the method returns false.
                    if (!pArgs.Name.LocalName.Equals(ClassName))
                    {
                        ltArgs = pArgs.Element(ClassName);
                    }

                    // A missing date element makes the explicit DateTime conversion throw; this
                    // happens before the children are reset, so they stay untouched.
                    LastCheckMaintenanceExecution =(DateTime) ltArgs.Element("LastCheckMaintenanceExecution");
                    LastMultiboardSynch = (DateTime)ltArgs.Element("LastMultiboardSynch");
                    // A missing element leaves the selection at true.
                    PurgeAllCanistersInMaintenanceSelected =
                        ((bool?)ltArgs.Element("PurgeAllCanistersInMaintenanceSelected")) != null
                            ? (bool)ltArgs.Element("PurgeAllCanistersInMaintenanceSelected")
                            : true;
                    
                    var ltBoards = ltArgs.Element("Boards");

                    // Existing children are always discarded. With no Boards element the list
                    // stays empty, and the next CheckWithBoards recreates one child per board.
                    ResetChilds();
                    if (ltBoards != null)
                    {
                        foreach (var item in ltBoards.Elements())
                        {
                            // Each board element gets a fresh child linked to this object, which
                            // is then loaded through Childs.Last(); this relies on AddChild
                            // appending.
                            AddChild(new TELREVEXBoardLocalData()
                            {
                                Parent=this
                            });
                            Childs.Last().FromXElement(item);
                        }
                    }
                }
                lbRet = true;
            }
            catch (Exception lEx)
            {
                lbRet = false;
                _Log.Error("Runtime error", lEx);
            }
            return lbRet;
        }

        /// <summary>
        /// Writes the three fields, then adds Boards only when there are children. It returns null
        /// if anything throws, and FromXElement reads the fields by name, so their order is not
        /// significant.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement lRet = null;
            try
            {
                lRet = new XElement(ClassName,
                    new XElement("LastMultiboardSynch", LastMultiboardSynch),
                    new XElement("LastCheckMaintenanceExecution", LastCheckMaintenanceExecution),
                    new XElement("PurgeAllCanistersInMaintenanceSelected", PurgeAllCanistersInMaintenanceSelected)
                    );
                if (HasChilds)
                {
                    lRet.Add(new XElement("Boards",
                        from myBoardLocalData in Childs
                        select myBoardLocalData.ToXElement()
                        ));

                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                lRet = null;
            }
            return lRet;
        }
    }
}
