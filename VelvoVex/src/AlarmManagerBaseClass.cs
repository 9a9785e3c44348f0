/*
 * Tracks a fixed number of PLC alarms plus canister level alarms, and keeps GridItems as a list of
 * rows describing them in the order they were added. Each alarm index moves through Off, On,
 * OnRecognized and ResettedNotRecognized. ManageAlarmStatus moves it forward from the current flag
 * array, and RecognizeAlarms acknowledges it; both add or drop rows to match. ManageCanisterStatus
 * builds rows from canister level readings, keyed by canister position and dispenser index instead
 * of the status array. Row additions and removals go through helpers that raise a before event and
 * an after event sharing one args object, and exceptions thrown by event handlers are swallowed.
 */
using System;
using hDispenserInterfaces;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;

namespace VelvoVex
{
    [Serializable]
    public class AlarmManagerBaseClass
    {
        /// <summary>
        /// Current state of each alarm, indexed in parallel with _AlarmFlags; SetFlagCount resizes
        /// it and pads new entries with Off.
        /// </summary>
        protected E_AlarmStatus[] _AlarmStatus = new E_AlarmStatus[0];
        /// <summary>
        /// Last flag array seen. ManageAlarmStatus(bool[]) and the AlarmFlags setter replace it
        /// outright, so its length can differ from FlagsCount.
        /// </summary>
        protected bool[] _AlarmFlags = new bool[0];
        /// <summary>
        /// Stays -1 only until the constructor's SetFlagCount call runs.
        /// </summary>
        int _FlagsCount = -1;

        /// <summary>
        /// Rows kept in insertion order, so newer rows for an alarm sit after older ones; the
        /// lookups below scan from the end to find the newest.
        /// </summary>
        List<AlarmGridItem> _GridItems = new List<AlarmGridItem>();

        public AlarmManagerBaseClass()
            : this(0)
        { }

        public AlarmManagerBaseClass(int pFlagCount)
        {
            try
            {
                SetFlagCount(pFlagCount);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public E_AlarmStatus[] AlarmStatus
        {
            get { return _AlarmStatus; }
            set { _AlarmStatus = value; }
        }

        public bool[] AlarmFlags
        {
            get { return _AlarmFlags; }
            set { _AlarmFlags = value; }
        }

        /// <summary>
        /// Setting the count resizes both arrays through SetFlagCount instead of just storing the
        /// number.
        /// </summary>
        public int FlagsCount
        {
            get { return _FlagsCount; }
            set { SetFlagCount(value); }
        }

        /// <summary>
        /// Exposes the live list rather than a copy, so callers see every later add and remove.
        /// </summary>
        public List<AlarmGridItem> GridItems
        {
            get { return _GridItems; }
        }




        /// <summary>
        /// Indexes outside the array, negative ones included, read as Off instead of throwing.
        /// </summary>
        public virtual E_AlarmStatus GetAlarmStatus(int pIndex)
        {
            try
            {
                if (pIndex >= 0 && pIndex < _AlarmStatus.Length) return (_AlarmStatus[pIndex]);
                else return E_AlarmStatus.Off;
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Indexes outside the array read as false.
        /// </summary>
        public virtual bool GetAlarmFlag(int pIndex)
        {
            try
            {
                if (pIndex >= 0 && pIndex < _AlarmFlags.Length) return (AlarmFlags[pIndex]);
                else return false;
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Resizes both arrays to pFlagCount and keeps existing entries at their indexes. Growing
        /// [true, false] to 4 gives [true, false, false, false], and the statuses gain Off in the
        /// same way; shrinking drops entries from the end.
        /// </summary>
        public virtual void SetFlagCount(int pFlagCount)
        {
            try
            {
                _FlagsCount = pFlagCount;
                if (_AlarmFlags.Length != _FlagsCount)
                {
                    List<bool> _FlagList = new List<bool>(_AlarmFlags);
                    for (int i = _FlagList.Count - 1; i >= _FlagsCount; i--) _FlagList.RemoveAt(i);
                    for (int i = _FlagList.Count; i < _FlagsCount; i++) _FlagList.Add(false);

                    _AlarmFlags = _FlagList.ToArray();
                }

                // Checked on its own because the two public setters can leave the arrays at
                // different lengths.
                if (_AlarmStatus.Length != _FlagsCount)
                {
                    List<E_AlarmStatus> _StatusList = new List<E_AlarmStatus>(_AlarmStatus);
                    for (int i = _StatusList.Count - 1; i >= _FlagsCount; i--) _StatusList.RemoveAt(i);
                    for (int i = _StatusList.Count; i < _FlagsCount; i++) _StatusList.Add(E_AlarmStatus.Off);

                    _AlarmStatus = _StatusList.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }




        /// <summary>
        /// Stores the caller's array itself rather than a copy, so later writes by the caller are
        /// seen by the parameterless overload; its length need not match FlagsCount.
        /// </summary>
        public virtual bool ManageAlarmStatus(bool[] pAlarmFlags)
        {
            try
            {
                _AlarmFlags = pAlarmFlags;
                return (ManageAlarmStatus());
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Moves each alarm forward from its flag. A set flag turns Off or ResettedNotRecognized
        /// into On; a cleared flag turns On into ResettedNotRecognized and OnRecognized into Off.
        /// Any other pairing is left alone, and the method returns whether any status moved.
        /// </summary>
        public virtual bool ManageAlarmStatus()
        {
            try
            {
                bool Changed = false;

                // Bounded by both lengths because _AlarmFlags may have been replaced by an array
                // of another size; alarms past the shorter length are not updated.
                for (int ipf = 0; ipf < Math.Min(AlarmFlags.Length, _FlagsCount); ipf++)
                {
                    if (AlarmFlags[ipf])
                    {
                        switch (_AlarmStatus[ipf])
                        {
                            case E_AlarmStatus.Off:
                                // The status must change first, because the next call reads
                                // _AlarmStatus[ipf], now On, as the new status. Since that differs
                                // from the previous Off, a new On row is appended.
                                ChangeAlarmStatus(ipf, E_AlarmStatus.On);
                                ManageNewGridItem(ipf, E_AlarmGridItemType.PLCAlarm, _AlarmStatus[ipf], E_AlarmStatus.Off);
                                Changed = true;
                                break;
                            // An alarm that cleared and came back before being acknowledged
                            // returns straight to On with a fresh row.
                            case E_AlarmStatus.ResettedNotRecognized:
                                ChangeAlarmStatus(ipf, E_AlarmStatus.On);
                                ManageNewGridItem(ipf, E_AlarmGridItemType.PLCAlarm, _AlarmStatus[ipf], E_AlarmStatus.ResettedNotRecognized);
                                Changed = true;
                                break;
                        }
                    }
                    else
                    {
                        switch (_AlarmStatus[ipf])
                        {
                            case E_AlarmStatus.Off: break;
                            case E_AlarmStatus.ResettedNotRecognized: break;
                            case E_AlarmStatus.On:
                                // Clearing an unacknowledged alarm keeps it visible: the row added
                                // here stays ResettedNotRecognized until RecognizeAlarms runs.
                                ChangeAlarmStatus(ipf, E_AlarmStatus.ResettedNotRecognized);
                                ManageNewGridItem(ipf, E_AlarmGridItemType.PLCAlarm, _AlarmStatus[ipf], E_AlarmStatus.On);
                                Changed = true;
                                break;
                            case E_AlarmStatus.OnRecognized:
                                // The new status here is Off, so ManageNewGridItem removes every
                                // row of this alarm instead of adding one.
                                ChangeAlarmStatus(ipf, E_AlarmStatus.Off);
                                ManageNewGridItem(ipf, E_AlarmGridItemType.PLCAlarm, _AlarmStatus[ipf], E_AlarmStatus.OnRecognized);
                                Changed = true;
                                break;
                        }
                    }
                }

                // Runs after the per-alarm events that ChangeAlarmStatus has already raised, and
                // only when something moved.
                if (Changed)
                {
                    OnAlarmStatusListChanged();
                    OnGridRefreshNeeded();
                }

                return (Changed);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Returns false without raising anything unless the dispenser has a non-empty canister
        /// list and ManageCanisters is set.
        /// </summary>
        public virtual bool ManageCanisterStatus(VDispenser pVDispenser)
        {
            try
            {
                bool Changed = false;

                if (pVDispenser != null && pVDispenser.Canisters != null && pVDispenser.Canisters.Count > 0 && pVDispenser.ManageCanisters)
                {
                    Changed = ManageCanisterStatus(pVDispenser.Canisters);
                }

                return (Changed);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Compares each canister's current level status with the one stored on its newest grid
        /// row, then adds, re-flags or removes rows to match. A canister is identified by its
        /// position i in the list together with the dispenser index, kept in the row's AlarmID and
        /// DispenserIndex. Returns whether anything changed.
        /// </summary>
        public virtual bool ManageCanisterStatus(CanisterList pCanisters)
        {
            try
            {
                bool Changed = false;

                int _DispenserIndex = 0;

                // Without a parent, the rows are filed under dispenser 0.
                if (pCanisters.Parent != null) _DispenserIndex = pCanisters.Parent.ParentListDispenserIndex;

                LorleTor.TranslaterDrv Translater = null;

                // Falls back to a new translator when the list has no parent or the parent has
                // none.
                if (pCanisters.Parent != null && pCanisters.Parent.Translater != null) Translater = pCanisters.Parent.Translater;
                else Translater = new LorleTor.TranslaterDrv();


                for (int i = 0; i < pCanisters.Count; i++)
                {
                    Canister c = pCanisters[i];

                    int ig = -1;
                    // Scanning from the end makes ig the newest matching row; -1 means the
                    // canister has no row yet.
                    for (int ip = _GridItems.Count - 1; ip >= 0 && ig < 0; ip--)
                    {
                        if (_GridItems[ip].ItemType == E_AlarmGridItemType.CanisterStatusAlarm && i == _GridItems[ip].AlarmID && _GridItems[ip].DispenserIndex == _DispenserIndex)
                        {
                            ig = ip;
                        }
                    }

                    // Example: circuit 7 at level Warning gives the code C07_Warning.
                    string _code = "C" + c.Circuit.ToString().PadLeft(2, '0') + "_" + c.LocalData.LevelStatus.ToString();
                    string _description = "";

                    // First sighting: only an associated canister at Warning or Alarm gets an On
                    // row; Ok and Unkown add nothing.
                    if (ig < 0)
                    {
                        if (!c.Association.IsNotAssociated)
                        {
                            switch (c.LocalData.LevelStatus)
                            {
                                case E_CanisterLevelStatus.Unkown:
                                    break;

                                case E_CanisterLevelStatus.Ok:
                                    break;

                                case E_CanisterLevelStatus.Warning:
                                    _description = Translater.GetString("Canister") + " " + c.CanisterName + ": " + Translater.GetString("under warning level");
                                    AddToGrid(new AlarmGridItem(E_CanisterLevelStatus.Warning, i, _code, _description, E_AlarmStatus.On, _DispenserIndex));
                                    Changed = true;
                                    break;

                                case E_CanisterLevelStatus.Alarm:
                                    _description = Translater.GetString("Canister") + " " + c.CanisterName + ": " + Translater.GetString("under minimum level");
                                    AddToGrid(new AlarmGridItem(E_CanisterLevelStatus.Alarm, i, _code, _description, E_AlarmStatus.On, _DispenserIndex));
                                    Changed = true;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Level status recorded on the newest row, compared below with the current
                        // reading.
                        E_CanisterLevelStatus pOldLevelStatus = _GridItems[ig].CanisterLevelStatus;

                        if (!c.Association.IsNotAssociated)
                        {
                            // Any difference counts as a change, including a move to Unkown, which
                            // adds and removes no row.
                            if (pOldLevelStatus != c.LocalData.LevelStatus)
                            {
                                Changed = true;

                                switch (c.LocalData.LevelStatus)
                                {
                                    case E_CanisterLevelStatus.Unkown:
                                        break;
                                    // Appends a new Alarm row and leaves the canister's older rows
                                    // in place.
                                    case E_CanisterLevelStatus.Alarm:
                                        _description = Translater.GetString("Canister") + " " + c.CanisterName + ": " + Translater.GetString("under minimum level");
                                        AddToGrid(new AlarmGridItem(E_CanisterLevelStatus.Alarm, i, _code, _description, E_AlarmStatus.On, _DispenserIndex));
                                        break;
                                    case E_CanisterLevelStatus.Ok:
                                        bool handled = false;

                                        // Walks back from the newest row over this canister's
                                        // rows. An unacknowledged On row gets a
                                        // ResettedNotRecognized copy appended and the walk goes
                                        // on. An OnRecognized row removes all the canister's rows.
                                        // An Off or ResettedNotRecognized row ends the walk, so on
                                        // a later pass the appended copy stops it at once.
                                        // Appending leaves indexes at or below ip unchanged, so
                                        // the walk stays valid.
                                        for (int ip = ig; ip >= 0 && !handled; ip--)
                                        {
                                            if (_GridItems[ip].ItemType == E_AlarmGridItemType.CanisterStatusAlarm && i == _GridItems[ip].AlarmID && _GridItems[ip].DispenserIndex == _DispenserIndex)
                                            {
                                                switch (_GridItems[ip].Status)
                                                {
                                                    case E_AlarmStatus.Off:
                                                    case E_AlarmStatus.ResettedNotRecognized:
                                                        handled = true;
                                                        break;
                                                    case E_AlarmStatus.OnRecognized:
                                                        ManageNewGridItem(i, E_AlarmGridItemType.CanisterStatusAlarm, E_AlarmStatus.Off, E_AlarmStatus.Off, _DispenserIndex);
                                                        handled = true;
                                                        break;
                                                    case E_AlarmStatus.On:
                                                        AddToGrid(new AlarmGridItem(_GridItems[ip].CanisterLevelStatus, i, _code, _GridItems[ip].Description, E_AlarmStatus.ResettedNotRecognized, _DispenserIndex));
                                                        break;
                                                }
                                            }
                                        }
                                        break;

                                    case E_CanisterLevelStatus.Warning:
                                        // Dropping from Alarm to Warning first retires the Alarm
                                        // row. An unacknowledged one gets a ResettedNotRecognized
                                        // copy; an acknowledged one is removed along with the
                                        // canister's other rows. Only then is the Warning On row
                                        // added below.
                                        if (pOldLevelStatus == E_CanisterLevelStatus.Alarm)
                                        {
                                            _description = Translater.GetString("Canister") + " " + c.CanisterName + ": " + Translater.GetString("under minimum level");

                                            if (_GridItems[ig].Status == E_AlarmStatus.On) AddToGrid(new AlarmGridItem(E_CanisterLevelStatus.Alarm, i, _code, _description, E_AlarmStatus.ResettedNotRecognized, _DispenserIndex));
                                            else if (_GridItems[ig].Status == E_AlarmStatus.OnRecognized) ManageNewGridItem(i, E_AlarmGridItemType.CanisterStatusAlarm, E_AlarmStatus.Off, E_AlarmStatus.Off, _DispenserIndex);
                                        }

                                        _description = Translater.GetString("Canister") + " " + c.CanisterName + ": " + Translater.GetString("under warning level");
                                        AddToGrid(new AlarmGridItem(E_CanisterLevelStatus.Warning, i, _code, _description, E_AlarmStatus.On, _DispenserIndex));
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // A canister that is no longer associated loses all of its rows.
                            ManageNewGridItem(i, E_AlarmGridItemType.CanisterStatusAlarm, E_AlarmStatus.Off, E_AlarmStatus.Off, _DispenserIndex);
                            Changed = true;
                        }
                    }
                }

                // Canister changes raise CanisterStatusListChanged rather than
                // AlarmStatusListChanged.
                if (Changed)
                {
                    OnCanisterStatusListChanged();
                    OnGridRefreshNeeded();
                }

                return (Changed);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }




        /// <summary>
        /// Acknowledges everything. On becomes OnRecognized and ResettedNotRecognized becomes Off,
        /// first in the status array and then on grid rows, and the rows are then pruned. Any
        /// exception is caught and reported as false, and the events not yet raised are skipped.
        /// </summary>
        public virtual bool RecognizeAlarms()
        {
            bool Changed = false;
            try
            {
                Changed = false;
                for (int ipf = 0; ipf < _AlarmStatus.Length; ipf++)
                {
                    switch (_AlarmStatus[ipf])
                    {
                        case E_AlarmStatus.Off: break;
                        case E_AlarmStatus.On:
                            ChangeAlarmStatus(ipf, E_AlarmStatus.OnRecognized);
                            Changed = true;
                            break;
                        case E_AlarmStatus.ResettedNotRecognized:
                            ChangeAlarmStatus(ipf, E_AlarmStatus.Off);
                            Changed = true;
                            break;
                    }
                }

                for (int ig = 0; ig < _GridItems.Count; ig++)
                {
                    // Rows left at the default ItemType are skipped here, and their status is set
                    // directly, with no Changing event.
                    if (_GridItems[ig].ItemType != default(E_AlarmGridItemType))
                    {
                        switch (_GridItems[ig].Status)
                        {
                            case E_AlarmStatus.Off: break;
                            case E_AlarmStatus.On:
                                _GridItems[ig].Status = E_AlarmStatus.OnRecognized;
                                Changed = true;
                                break;
                            case E_AlarmStatus.ResettedNotRecognized:
                                _GridItems[ig].Status = E_AlarmStatus.Off;
                                Changed = true;
                                break;
                        }
                    }
                }

                if (Changed)
                {
                    // Walks backwards so removals only shift rows already visited. Each
                    // RemoveAtFromGrid also turns earlier rows of the same alarm Off, so the walk
                    // removes them when it reaches them. Only rows skipped by the loop above can
                    // still be On or ResettedNotRecognized here.
                    for (int ig = _GridItems.Count - 1; ig >= 0; ig--)
                    {
                        switch (_GridItems[ig].Status)
                        {
                            case E_AlarmStatus.Off:
                                RemoveAtFromGrid(ig);
                                break;
                            case E_AlarmStatus.On:
                                switch (_GridItems[ig].ItemType)
                                {
                                    case E_AlarmGridItemType.CanisterStatusAlarm:
                                        break;

                                    case E_AlarmGridItemType.PLCAlarm:
                                        // A PLC row is kept, marked OnRecognized, while its flag
                                        // is still set. An AlarmID outside _AlarmFlags throws and
                                        // ends in the catch below, which returns false.
                                        if (_AlarmFlags[_GridItems[ig].AlarmID]) ChangeItemGrid(ig, E_AlarmStatus.OnRecognized);
                                        else RemoveAtFromGrid(ig);
                                        break;

                                    case E_AlarmGridItemType.PCAlarm:
                                        break;
                                }
                                break;
                            case E_AlarmStatus.ResettedNotRecognized:
                                RemoveAtFromGrid(ig);
                                break;
                        }
                    }
                }

                // Raised on every call that gets this far, even when nothing changed.
                OnAlarmsRecognized();

                if (Changed)
                {
                    OnAlarmStatusListChanged();
                    OnGridRefreshNeeded();
                }
            }
            catch { Changed = false; }

            return (Changed);
        }




        /// <summary>
        /// Builds the args before assigning so they carry the old status, and an unchanged status
        /// raises nothing. pEnumIndex must lie inside _AlarmStatus.
        /// </summary>
        protected void ChangeAlarmStatus(int pEnumIndex, E_AlarmStatus pNewStatus)
        {
            try
            {
                if (_AlarmStatus[pEnumIndex] != pNewStatus)
                {
                    AlarmStatusChangedEventArgs e = new AlarmStatusChangedEventArgs(pEnumIndex, _AlarmStatus[pEnumIndex], pNewStatus);
                    _AlarmStatus[pEnumIndex] = pNewStatus;
                    OnAlarmStatusChanged(e);
                }
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Files the row under dispenser 0.
        /// </summary>
        protected virtual void ManageNewGridItem(int pAlarmID, E_AlarmGridItemType pType, E_AlarmStatus pNewStatus, E_AlarmStatus pPreviousStatus)
        {
            try
            {
                ManageNewGridItem(pAlarmID, pType, pNewStatus, pPreviousStatus, 0);
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// When the status changes to something other than Off, adds a row whose Code and
        /// Description are empty. A new status of Off removes every row with this AlarmID, type and
        /// dispenser index. When the new and previous status are equal and not Off, nothing
        /// happens.
        /// </summary>
        protected virtual void ManageNewGridItem(int pAlarmID, E_AlarmGridItemType pType, E_AlarmStatus pNewStatus, E_AlarmStatus pPreviousStatus, int pDispenserIndex)
        {
            try
            {
                if (pNewStatus != pPreviousStatus || pNewStatus == E_AlarmStatus.Off)
                {
                    if (pNewStatus == E_AlarmStatus.Off)
                    {
                        for (int ig = _GridItems.Count - 1; ig >= 0; ig--)
                        {
                            if (_GridItems[ig].AlarmID == pAlarmID && _GridItems[ig].ItemType == pType && _GridItems[ig].DispenserIndex == pDispenserIndex)
                            {
                                RemoveAtFromGrid(ig);
                            }
                        }
                    }
                    else
                    {
                        // The constructor marks the row PLCAlarm; the next two lines overwrite its
                        // type and dispenser index with the caller's values.
                        AlarmGridItem item = new AlarmGridItem(pAlarmID, pNewStatus);
                        item.ItemType = pType;
                        item.DispenserIndex = pDispenserIndex;
                        AddToGrid(item);
                    }
                }
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Removing through this overload also marks older rows of the same alarm Off.
        /// </summary>
        protected void RemoveAtFromGrid(int pIndex)
        {
            try
            {
                RemoveAtFromGrid(pIndex, true);
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Raises Removing while the row is still in the list and Removed after it is gone, using
        /// the same args object.
        /// </summary>
        protected void RemoveAtFromGrid(int pIndex, bool pSetAtOffPreviousEqualsItems)
        {
            try
            {
                AlarmGridItem item = _GridItems[pIndex];
                AlarmGridItemEventArgs e = new AlarmGridItemEventArgs(item, AlarmGridItemEventArgs.E_AlarmGridItemEventType.Removing);
                OnAlarmGridItemOperation(e);

                _GridItems.RemoveAt(pIndex);

                if (pSetAtOffPreviousEqualsItems)
                {
                    // Starts below pIndex because rows before it keep their indexes after
                    // RemoveAt. Example: removing row 5 of alarm 3 sets any of rows 0 to 4 with
                    // alarm 3, the same type and the same dispenser to Off. This is a direct
                    // assignment that raises no Changing event.
                    for (int ig = pIndex - 1; ig >= 0; ig--)
                    {
                        if (_GridItems[ig].AlarmID == item.AlarmID && _GridItems[ig].ItemType == item.ItemType && _GridItems[ig].DispenserIndex == item.DispenserIndex)
                        {
                            _GridItems[ig].Status = E_AlarmStatus.Off;
                        }
                    }
                }

                e.EventType = AlarmGridItemEventArgs.E_AlarmGridItemEventType.Removed;
                OnAlarmGridItemOperation(e);
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Removes by reference and, unlike RemoveAtFromGrid, leaves older rows of the same alarm
        /// untouched.
        /// </summary>
        protected void RemoveFromGrid(AlarmGridItem pItem)
        {
            try
            {
                AlarmGridItemEventArgs e = new AlarmGridItemEventArgs(pItem, AlarmGridItemEventArgs.E_AlarmGridItemEventType.Removing);
                OnAlarmGridItemOperation(e);

                _GridItems.Remove(pItem);

                e.EventType = AlarmGridItemEventArgs.E_AlarmGridItemEventType.Removed;
                OnAlarmGridItemOperation(e);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Adding is raised before the item is in GridItems and Added after it, both on one args
        /// object whose EventType changes between the two.
        /// </summary>
        protected void AddToGrid(AlarmGridItem pItem)
        {
            try
            {
                AlarmGridItemEventArgs e = new AlarmGridItemEventArgs(pItem, AlarmGridItemEventArgs.E_AlarmGridItemEventType.Adding);
                OnAlarmGridItemOperation(e);

                _GridItems.Add(pItem);

                e.EventType = AlarmGridItemEventArgs.E_AlarmGridItemEventType.Added;
                OnAlarmGridItemOperation(e);
            }
            catch (Exception ex) { throw (ex); }
        }

        protected void ChangeItemGrid(int pIndex, E_AlarmStatus pNewStatus)
        {
            try
            {
                AlarmGridItem item = _GridItems[pIndex];
                ChangeItemGrid(item, pNewStatus);
            }
            catch (Exception ex) { throw (ex); }
        }

        /// <summary>
        /// Raises Changing before the status is written and Changed after, on one args object.
        /// </summary>
        protected void ChangeItemGrid(AlarmGridItem pItem, E_AlarmStatus pNewStatus)
        {
            try
            {
                AlarmGridItemEventArgs e = new AlarmGridItemEventArgs(pItem, AlarmGridItemEventArgs.E_AlarmGridItemEventType.Changing);
                OnAlarmGridItemOperation(e);

                pItem.Status = pNewStatus;

                e.EventType = AlarmGridItemEventArgs.E_AlarmGridItemEventType.Changed;
                OnAlarmGridItemOperation(e);
            }
            catch (Exception ex) { throw (ex); }
        }




        public event AlarmStatusChangedEventHandler AlarmStatusChanged;
        /// <summary>
        /// Raises AlarmFlagChanged first, and only when the on/off reading changed. On to
        /// OnRecognized raises only AlarmStatusChanged, while ResettedNotRecognized to On raises
        /// both. Handler exceptions are swallowed, so the status change already made stands.
        /// </summary>
        protected virtual void OnAlarmStatusChanged(AlarmStatusChangedEventArgs e)
        {
            try
            {
                if (e.PreviousFlag != e.NewFlag) { OnAlarmFlagChanged(e); }

                if (AlarmStatusChanged != null) AlarmStatusChanged(this, e);
            }
            catch { }
        }

        public event AlarmFlagChangedEventHandler AlarmFlagChanged;
        protected virtual void OnAlarmFlagChanged(AlarmFlagChangedEventArgs e)
        {
            try
            {
                if (AlarmFlagChanged != null) AlarmFlagChanged(this, e);
            }
            catch { }
        }

        /// <summary>
        /// Raised after ManageAlarmStatus or RecognizeAlarms changed something.
        /// </summary>
        public event EventHandler AlarmStatusListChanged;
        protected virtual void OnAlarmStatusListChanged()
        {
            try
            {
                if (AlarmStatusListChanged != null) AlarmStatusListChanged(this, EventArgs.Empty);
            }
            catch { }
        }

        public event EventHandler CanisterStatusListChanged;
        protected virtual void OnCanisterStatusListChanged()
        {
            try
            {
                if (CanisterStatusListChanged != null) CanisterStatusListChanged(this, EventArgs.Empty);
            }
            catch { }
        }

        public event EventHandler AlarmsRecognized;
        protected virtual void OnAlarmsRecognized()
        {
            try
            {
                if (AlarmsRecognized != null) AlarmsRecognized(this, EventArgs.Empty);
            }
            catch { }
        }

        /// <summary>
        /// Raised by ManageAlarmStatus, ManageCanisterStatus and RecognizeAlarms after their list
        /// event, whenever they changed something.
        /// </summary>
        public event EventHandler GridRefreshNeeded;
        protected virtual void OnGridRefreshNeeded()
        {
            try
            {
                if (GridRefreshNeeded != null) GridRefreshNeeded(this, EventArgs.Empty);
            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemOperation;
        /// <summary>
        /// Raises the general AlarmGridItemOperation event, then the event for the specific step.
        /// Both receive the same args object, so a handler that keeps it will later see EventType
        /// switched to the after step.
        /// </summary>
        protected virtual void OnAlarmGridItemOperation(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemOperation != null) AlarmGridItemOperation(this, e);

                switch (e.EventType)
                {
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Adding: OnAlarmGridItemAdding(e); break;
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Added: OnAlarmGridItemAdded(e); break;
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Changing: OnAlarmGridItemChanging(e); break;
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Changed: OnAlarmGridItemChanged(e); break;
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Removing: OnAlarmGridItemRemoving(e); break;
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Removed: OnAlarmGridItemRemoved(e); break;
                    case AlarmGridItemEventArgs.E_AlarmGridItemEventType.Unknown: break;
                }
            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemAdding;
        protected virtual void OnAlarmGridItemAdding(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemAdding != null) AlarmGridItemAdding(this, e);

            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemAdded;
        protected virtual void OnAlarmGridItemAdded(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemAdded != null) AlarmGridItemAdded(this, e);

            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemChanging;
        protected virtual void OnAlarmGridItemChanging(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemChanging != null) AlarmGridItemChanging(this, e);

            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemChanged;
        protected virtual void OnAlarmGridItemChanged(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemChanged != null) AlarmGridItemChanged(this, e);

            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemRemoving;
        protected virtual void OnAlarmGridItemRemoving(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemRemoving != null) AlarmGridItemRemoving(this, e);

            }
            catch { }
        }

        public event AlarmGridItemEventHandler AlarmGridItemRemoved;
        protected virtual void OnAlarmGridItemRemoved(AlarmGridItemEventArgs e)
        {
            try
            {
                if (AlarmGridItemRemoved != null) AlarmGridItemRemoved(this, e);

            }
            catch { }
        }




        /// <summary>
        /// On and OnRecognized count as on; Off and ResettedNotRecognized count as off.
        /// </summary>
        public static bool IsFlagOn(E_AlarmStatus pStatus)
        {
            try
            {
                return (pStatus == E_AlarmStatus.On || pStatus == E_AlarmStatus.OnRecognized);
            }
            catch (Exception ex) { throw (ex); }
        }
    }
}
