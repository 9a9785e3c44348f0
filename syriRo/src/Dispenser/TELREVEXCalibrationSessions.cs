/*
 * Keeps the calibration sessions of one dispenser in memory, loads them from a directory and
 * tracks which one is current. Load is meant to run before StartSession. StartSession either
 * resumes the most recent loaded session, when it began at most seven days ago, or creates and
 * saves a new one. Resuming replays that session's recorded operations onto each circuit's
 * calibration status. AddExecutedOperationInCurrentSession records a new operation, saves the
 * session at once and applies the same kind of status change live, linking the operation to a
 * circuit through InvolvedCircuitIndex.
 */
using velveVex;
using hStorageManagementPCL;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXCalibrationSessions : ObservableCollection<syriRo.Dispenser.CalibrationSession>, IDisposable
    {
        /// <summary>
        /// Owning dispenser; its Circuits list is what session operations are applied to, and it is
        /// handed to every session created here.
        /// </summary>
        private SAETPCPRev1Dispenser _DispenserParent;
        /// <summary>
        /// Session that new operations go into; null until StartSession runs, and only set there.
        /// </summary>
        private CalibrationSession _CurrentSession;
        private ILog _Log;


        public TELREVEXCalibrationSessions(SAETPCPRev1Dispenser pDispenserParent)
            : base()
        {
            this._Log = LogManager.GetLogger(this.GetType().Name);
            _DispenserParent = pDispenserParent;
        }

        /// <summary>
        /// Directory where load / save sessions
        /// </summary>
        public string DirectoryPath { get; set; }

        public CalibrationSession CurrentSession
        {
            get
            {
                return _CurrentSession;
            }
        }

        /// <summary>
        /// Load all files to memory.
        /// Takes the directory path and recovers all files in it.
        /// </summary>
        public bool Load()
        {
            // Stays true when the directory exists and every file in it loads, including an empty
            // directory; a missing path, a file that fails to load or an exception makes it false.
            bool myReturn = true;

            try
            {
                // Files are only read when DirectoryPath is set and the directory exists;
                // otherwise nothing is added and the method reports false.
                if ((string.IsNullOrEmpty(this.DirectoryPath) == false) && (Common.ExistsDirectory(this.DirectoryPath) == true))
                {
                    string[] myFileList = Common.GetFiles(this.DirectoryPath);
                    // An empty directory is not a failure: it is only logged and the result stays
                    // true, so a following StartSession on an empty collection creates session
                    // number 1.
                    if ((myFileList != null) && (myFileList.Count() > 0))
                    {
                        foreach (var myFile in myFileList)
                        {
                            // The constructor sets FilePath from the dispenser, and only the bare
                            // file name is added below.
                            CalibrationSession myLoadedSession = new CalibrationSession(this._DispenserParent);
                            // Strips everything up to the last backslash: for a path ending in
                            // sessions\3.xml the substring after the final backslash is 3.xml;
                            // with no backslash the position is -1 and the whole string is kept.
                            int myFilePos = myFile.LastIndexOf("\\");

                            //Set filename
                            myLoadedSession.FileName = myFile.Substring(myFilePos + 1, myFile.Length - myFilePos - 1);

                            //Load
                            if (myLoadedSession.Load() == true)
                            {
                                // Sessions are appended in the order the file list returns them,
                                // not by number or date, so StartSession does its own search for
                                // the newest. Nothing is cleared first, so entries from earlier
                                // calls remain in the collection.
                                base.Add(myLoadedSession);
                            }
                            else
                            {
                                // A file that fails to load is skipped and logged, and the loop
                                // goes on with the remaining files.
                                this._Log.Warn(String.Format("Unable to load file {0}", myLoadedSession.FileName));
                                myReturn = false;
                            }
                        }
                    }
                    else
                    {
                        this._Log.Debug("Calibration session path not found");
                    }
                }
                else
                {
                    this._Log.Debug("Calibration session path not found");
                    myReturn = false;
                }
            }
            catch (Exception err)
            {
                this._Log.Error("Runtime error", err);
                myReturn = false;
            }

            return myReturn;
        }

        /// <summary>
        /// Chooses the current session. With loaded sessions it takes the one with the latest
        /// StartedDateTime and resumes it unless it began more than seven days ago; with none, or
        /// with an older one, it creates a new session. Any exception, such as one from a circuit
        /// that is not a TELREVEXCircuit, is logged and leaves _CurrentSession as it was at that
        /// point.
        /// </summary>
        public void StartSession()
        {
            try
            {
                bool myAddNewSession = false;

                if (base.Count > 0)
                {
                    // Finds a session whose StartedDateTime equals the maximum over the
                    // collection; if two share that time, the first in collection order is taken.
                    CalibrationSession myMostRecentItem = this.FirstOrDefault(item => item.StartedDateTime.Equals(this.Max(item2 => item2.StartedDateTime)));
                    // Age is measured in local time as fractional days: a session started 8.5 days
                    // ago gives 8.5 and a new one is started, while one started exactly 7 days ago
                    // gives 7 and is resumed.
                    if ((DateTime.Now - myMostRecentItem.StartedDateTime).TotalDays > 7)
                    {
                        this._Log.Debug(String.Format("Last loaded started session dt = {0} - Start new session", myMostRecentItem.StartedDateTime.ToString()));
                        myAddNewSession = true;
                    }
                    else
                    {
                        // Resuming keeps the old SessionNumber and StartedDateTime, so later
                        // operations go into this same session object and the seven-day window
                        // keeps counting from its original start.
                        this._CurrentSession = myMostRecentItem;

                        //Set sessions statuses
                        foreach (var myAbstractCircuit in _DispenserParent.Circuits)
                        {
                            // Assumes every circuit is an TELREVEXCircuit; any other type gives null
                            // and the NullReferenceException stops the loop through the outer
                            // catch.
                            TELREVEXCircuit myCastedCircuit = myAbstractCircuit as TELREVEXCircuit;

                            #region DropCalibration

                            // For each circuit, the operations whose InvolvedCircuitIndex equals
                            // the circuit's PumpIndex are narrowed to drop calibration and ordered
                            // newest first by ExecutionDateTime, so only the latest such operation
                            // decides the status. Example: DataModified at 10:00 then Calibrated
                            // at 10:05 yields Calibrated.
                            CalibrationSessionItem myDropCalibrationLastOperation = this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)
                                                                                        ?.Where(item => item.InvolvedElement == E_CalibrationSessionInvolvedElement.DropCalibration)
                                                                                        ?.OrderByDescending(item => item.ExecutionDateTime)
                                                                                        ?.FirstOrDefault();
                            // When this circuit has no drop calibration operation, the status is
                            // left as it is and nothing is saved; otherwise the calibration is
                            // saved after the switch, even when the operation is Undefined and the
                            // status did not change.
                            if (myDropCalibrationLastOperation != null)
                            {
                                // Maps the recorded operation to a status: DataModified to
                                // Modified, Calibrated to Calibrated, CalibrationFailed to
                                // LastCalibrationFailed; Undefined and any other value change
                                // nothing.
                                switch (myDropCalibrationLastOperation.Operation)
                                {
                                    case E_CalibrationSessionExecutedOperation.DataModified:
                                        myCastedCircuit.CastedCalibration.DropCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Modified;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Calibrated:
                                        myCastedCircuit.CastedCalibration.DropCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Calibrated;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.CalibrationFailed:
                                        myCastedCircuit.CastedCalibration.DropCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.LastCalibrationFailed;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Undefined:
                                        break;
                                }

                                //Overwrite circuit calibration
                                myCastedCircuit.CastedCalibration.Save();
                            }

                            #endregion

                            #region VolumetricThresholds

                            // Same newest-first lookup, but VolumetricCalibration operations drive
                            // the VolumetricThresholds status.
                            CalibrationSessionItem myVolumetricThresholdLastOperation = this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)
                                                                                        ?.Where(item => item.InvolvedElement == E_CalibrationSessionInvolvedElement.VolumetricCalibration)
                                                                                        ?.OrderByDescending(item => item.ExecutionDateTime)
                                                                                        ?.FirstOrDefault();
                            // Saves the calibration again, so a circuit with entries for all three
                            // elements is saved up to three times in one pass.
                            if (myVolumetricThresholdLastOperation != null)
                            {
                                switch (myVolumetricThresholdLastOperation.Operation)
                                {
                                    case E_CalibrationSessionExecutedOperation.DataModified:
                                        myCastedCircuit.CastedCalibration.VolumetricThresholds.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Modified;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Calibrated:
                                        myCastedCircuit.CastedCalibration.VolumetricThresholds.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Calibrated;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.CalibrationFailed:
                                        myCastedCircuit.CastedCalibration.VolumetricThresholds.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.LastCalibrationFailed;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Undefined:
                                        break;
                                }

                                //Overwrite circuit calibration
                                myCastedCircuit.CastedCalibration.Save();
                            }

                            #endregion

                            #region GravimetricCalibration

                            // Same lookup for GravimetricCalibration, with the same mapping and
                            // save as the two blocks above.
                            CalibrationSessionItem myGravimetricCalibrationLastOperation = this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)
                                                                                        ?.Where(item => item.InvolvedElement == E_CalibrationSessionInvolvedElement.GravimetricCalibration)
                                                                                        ?.OrderByDescending(item => item.ExecutionDateTime)
                                                                                        ?.FirstOrDefault();
                            if (myGravimetricCalibrationLastOperation != null)
                            {
                                switch (myGravimetricCalibrationLastOperation.Operation)
                                {
                                    case E_CalibrationSessionExecutedOperation.DataModified:
                                        myCastedCircuit.CastedCalibration.GravimetricCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Modified;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Calibrated:
                                        myCastedCircuit.CastedCalibration.GravimetricCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Calibrated;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.CalibrationFailed:
                                        myCastedCircuit.CastedCalibration.GravimetricCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.LastCalibrationFailed;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Undefined:
                                        break;
                                }

                                //Overwrite circuit calibration
                                myCastedCircuit.CastedCalibration.Save();
                            }

                            #endregion
                            
                            // Latest CircuitStatus operation for this circuit, whatever its
                            // Operation value; the two checks below set CurrentStatus directly and
                            // do not save the calibration.
                            CalibrationSessionItem myCircuitStatusLastOperation = this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)
                                                                                        ?.Where(item => item.InvolvedElement == E_CalibrationSessionInvolvedElement.CircuitStatus)
                                                                                        ?.OrderByDescending(item => item.ExecutionDateTime)
                                                                                        ?.FirstOrDefault();
                            // ConfirmedByUser is restored only when that CircuitStatus operation
                            // is also the last operation recorded for the circuit in list order,
                            // not by time. Example: Calibrated then a confirmation gives
                            // ConfirmedByUser, while a confirmation followed by a later Calibrated
                            // leaves CurrentStatus unchanged here.
                            if ((myCircuitStatusLastOperation != null) && (myCircuitStatusLastOperation.Equals(this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)?.Last())))
                            {
                                myCastedCircuit.CastedCalibration.CurrentStatus = E_CalibrationDataStatus.ConfirmedByUser;
                            }

                            CalibrationSessionItem myLastDispenseTestOperation = this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)
                                                                                        ?.Where(item => item.InvolvedElement == E_CalibrationSessionInvolvedElement.DispenseTest)
                                                                                        ?.OrderByDescending(item => item.ExecutionDateTime)
                                                                                        ?.FirstOrDefault();
                            // Same rule for DispenseTest: WorkInProgress only if the latest
                            // dispense test is the circuit's last recorded operation in list
                            // order.
                            if ((myLastDispenseTestOperation != null) && (myLastDispenseTestOperation.Equals(this._CurrentSession.ExecutedOperations.Where(item => item.InvolvedCircuitIndex == myCastedCircuit.Settings.PumpIndex)?.Last())))
                            {
                                myCastedCircuit.CastedCalibration.CurrentStatus = E_CalibrationDataStatus.WorkInProgress;
                            }
                        }
                    }
                }
                else
                {
                    this._Log.Debug("0 session file loaded -> Start new session");
                    myAddNewSession = true;
                }

                // Reached for an empty collection or a session older than seven days; a resumed
                // session skips this.
                if (myAddNewSession == true)
                {
                    this._CurrentSession = new CalibrationSession(this._DispenserParent);
                    this._CurrentSession.StartedDateTime = DateTime.Now;
                    // Numbers follow the count of held sessions: with 3 loaded, the new one is
                    // number 4. The new session is kept in _CurrentSession only and is not added
                    // to this collection.
                    this._CurrentSession.SessionNumber = base.Count + 1;
                    // Saved at once, before any operation has been added to it.
                    this._CurrentSession.Save();
                }
            }
            catch (Exception err)
            {
                this._Log.Error("Runtime error", err);
            }
        }

        /// <summary>
        /// Records one operation in the current session and mirrors it on the involved circuit. The
        /// session is saved on every call, before the circuit status is touched, so the record is
        /// already stored even if the status update then fails. When no session has been started or
        /// the item is null, it only logs.
        /// </summary>
        public void AddExecutedOperationInCurrentSession(CalibrationSessionItem pSessionNewItem)
        {
            try
            {
                if (this._CurrentSession != null)
                {
                    if (pSessionNewItem != null)
                    {
                        // Adding raises the session's CollectionChanged, which the session
                        // forwards as an ExecutedOperations property change.
                        this._CurrentSession.ExecutedOperations.Add(pSessionNewItem);
                        this._CurrentSession.Save();

                        // Circuits is indexed by InvolvedCircuitIndex, so that value must be a
                        // valid position; a bad index or a non-TELREVEXCircuit ends in the catch.
                        TELREVEXCircuit myInvolvedCircuitCasted = this._DispenserParent.Circuits[pSessionNewItem.InvolvedCircuitIndex] as TELREVEXCircuit;
                        // InvolvedCircuitIndex is used here as a list position but is matched
                        // against Settings.PumpIndex in StartSession, so the two must agree for a
                        // resumed session to update the same circuit it updated live.
                        switch (pSessionNewItem.InvolvedElement)
                        {
                            // The three calibration elements use the same operation-to-status
                            // mapping as StartSession; unlike there, the calibration is not saved
                            // here.
                            case E_CalibrationSessionInvolvedElement.DropCalibration:
                                switch (pSessionNewItem.Operation)
                                {
                                    case E_CalibrationSessionExecutedOperation.Undefined:
                                        break;
                                    case E_CalibrationSessionExecutedOperation.DataModified:
                                        myInvolvedCircuitCasted.CastedCalibration.DropCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Modified;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Calibrated:
                                        myInvolvedCircuitCasted.CastedCalibration.DropCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Calibrated;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.CalibrationFailed:
                                        myInvolvedCircuitCasted.CastedCalibration.DropCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.LastCalibrationFailed;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case E_CalibrationSessionInvolvedElement.VolumetricCalibration:
                                switch (pSessionNewItem.Operation)
                                {
                                    case E_CalibrationSessionExecutedOperation.Undefined:
                                        break;
                                    case E_CalibrationSessionExecutedOperation.DataModified:
                                        myInvolvedCircuitCasted.CastedCalibration.VolumetricThresholds.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Modified;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Calibrated:
                                        myInvolvedCircuitCasted.CastedCalibration.VolumetricThresholds.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Calibrated;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.CalibrationFailed:
                                        myInvolvedCircuitCasted.CastedCalibration.VolumetricThresholds.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.LastCalibrationFailed;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case E_CalibrationSessionInvolvedElement.GravimetricCalibration:
                                switch (pSessionNewItem.Operation)
                                {
                                    case E_CalibrationSessionExecutedOperation.Undefined:
                                        break;
                                    case E_CalibrationSessionExecutedOperation.DataModified:
                                        myInvolvedCircuitCasted.CastedCalibration.GravimetricCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Modified;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.Calibrated:
                                        myInvolvedCircuitCasted.CastedCalibration.GravimetricCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.Calibrated;
                                        break;
                                    case E_CalibrationSessionExecutedOperation.CalibrationFailed:
                                        myInvolvedCircuitCasted.CastedCalibration.GravimetricCalibration.CalibrationSessionOperationStatus = E_CalibrationSessionOperationStatus.LastCalibrationFailed;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Only a ConfirmCircuitStatus operation confirms the circuit; any
                            // other operation on CircuitStatus leaves CurrentStatus alone.
                            case E_CalibrationSessionInvolvedElement.CircuitStatus:
                                if (pSessionNewItem.Operation == E_CalibrationSessionExecutedOperation.ConfirmCircuitStatus)
                                {
                                    myInvolvedCircuitCasted.CastedCalibration.CurrentStatus = E_CalibrationDataStatus.ConfirmedByUser;
                                }
                                break;
                            // Any DispenseTest operation, whatever its Operation value, sets the
                            // circuit to WorkInProgress.
                            case E_CalibrationSessionInvolvedElement.DispenseTest:
                                myInvolvedCircuitCasted.CastedCalibration.CurrentStatus = E_CalibrationDataStatus.WorkInProgress;
                                break;
                            case E_CalibrationSessionInvolvedElement.Undefined:
                            default:
                                break;
                        }

                        // Raised for every handled item, even when nothing above changed, so views
                        // bound to the circuit's session summary refresh.
                        myInvolvedCircuitCasted.OnPropertyChanged("CalibrationSessionSummaryInformations");
                    }
                    else
                    {
                        this._Log.Warn("Unable to add new session item: is null");
                    }
                }
                else
                {
                    this._Log.Warn(String.Format("Unable to add new session item ({0}): CurrentSession is null", pSessionNewItem.ToString()));
                }
            }
            catch (Exception err)
            {
                this._Log.Error("Runtime error", err);
            }
        }

        /// <summary>
        /// Disposes every held session, which detaches each one's collection handler;
        /// _CurrentSession is disposed only if it is also in this collection.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var item in this)
                {
                    item.Dispose();
                }
            }
            catch (Exception err)
            {
                this._Log.Error("Runtime error", err);
            }
        }
    }
}
