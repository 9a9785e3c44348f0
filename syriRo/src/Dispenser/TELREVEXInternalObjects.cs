/*
 * Keeps per-board persisted data for a dispenser (the last free-running-counter and analog-input
 * synchronisation times and the last known board version) and compares it with what the connected
 * board reports. TELREVEXBoardLocalData reaches the dispenser through Parent.Parent and finds its
 * board by its own position in Parent.Childs, using that index for both the command driver and the
 * per-board status collections. CheckWithBoard snapshots the stored values into a
 * BoardLocalDataCheckResult before overwriting BoardVersion, then fills in change flags and
 * counter and analog-threshold verdicts, and logs them. FromXElement and ToXElement round-trip the
 * stored values through XML with matching element names. The serial-port classes at the end
 * compare a last-used MAC address with the current one for each connection and count the
 * mismatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using hCommunicationProtocol.TELREVEX;
using hDefaultScalePCL;
using hDispenserInterfaces;
using hTimers;
using velveVex;
using hStorageManagementPCL;
using hUnitConverter;

namespace syriRo.Dispenser
{
    /// <summary>
    /// TELREVEX board object local data
    /// </summary>
    public class TELREVEXBoardLocalData : hSynchronizableBaseItem
                                    , IXElementSerializableItem
    {
        /// <summary>
        /// Public properties
        /// </summary>
        #region Public properties
        /// <summary>
        /// Parent
        /// </summary>
        public TELREVEXDispenserLocalData Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                // The check is by reference, so assigning the same parent again raises no
                // PropertyChanged.
                if (_Parent != value)
                {
                    _Parent = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// Last time 
        /// </summary>
        public DateTime FreeRunningCounterLastSynch
        {
            get
            {
                return _FreeRunningCounterLastSynch;
            }
            // The backing field starts at DateTime.MaxValue until it is loaded or set, and that
            // start value makes GetExpectedFreeRunningCounter return zero.
            set
            {
                if (_FreeRunningCounterLastSynch != value)
                {
                    _FreeRunningCounterLastSynch = value;
                    this.OnPropertyChanged("FreeRunningCounterLastSynch");
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public DateTime AnalogicInputLastSynch
        {
            get
            {
                return _AnalogicInputLastSynch;
            }
            set
            {
                if (_AnalogicInputLastSynch != value)
                {
                    _AnalogicInputLastSynch = value;
                    this.OnPropertyChanged("AnalogicInputLastSynch");
                }
            }
        }
        /// <summary>
        /// Board version
        /// </summary>
        public TelrevexSTMGetVersionResult BoardVersion
        {
            get
            {
                return _BoardVersion;
            }
            set
            {
                // Compares field by field rather than by reference. Assigning a fresh object with
                // the same HW/SW versions, MAC bytes, board type, PCB and FPGA revisions keeps the
                // old instance and raises nothing. A change from null to a value, or from a value
                // to null, always counts as a change.
                if ((_BoardVersion == null && value != null)
                    || (
                           _BoardVersion != null && value == null
                        || (_BoardVersion != null && value != null
                            && (_BoardVersion.HWVersion != value.HWVersion
                                || _BoardVersion.SWVersion != value.SWVersion
                                || !_BoardVersion.MACAddress.SequenceEqual(value.MACAddress)
                                || _BoardVersion.BoardTypeInt != value.BoardTypeInt
                                || _BoardVersion.PCBRevision != value.PCBRevision
                                || _BoardVersion.FPGARevision != value.FPGARevision
                            )
                        )
                    )
                )
                {
                    _BoardVersion = value;
                    this.OnPropertyChanged("BoardVersion");
                }
            }
        }


        /// <summary>
        /// Holds the last result produced by CheckWithBoard and is null until the first call. Each
        /// call replaces it with a new object.
        /// </summary>
        public BoardLocalDataCheckResult CheckResult
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Checks the timers...
        /// </summary>
        public BoardLocalDataCheckResult CheckWithBoard()
        {
            try
            {
                // The Previous* values are captured here, before BoardVersion is overwritten
                // further down, so the comparisons below see the stored data; taking the snapshot
                // after the driver read would compare the board with itself. The (int) cast
                // truncates, so 150.9 minutes becomes 150.
                CheckResult = new BoardLocalDataCheckResult()
                {
                    CheckDateTime = DateTime.Now,
                    PreviousBoardVersion = this.BoardVersion,
                    PreviousXmlStatus = this.Status,
                    PreviousAnalogicSynch = this.AnalogicInputLastSynch,
                    PreviousFreeRunningCounterSynch = this.FreeRunningCounterLastSynch,
                    ExpectedFreeRunningCounter = (int)this.GetExpectedFreeRunningCounter().TotalMinutes,
                };

                // Without a dispenser the result carries only the snapshot fields, and both
                // verdict properties stay at their enum default.
                if ((this.Parent != null) && (this.Parent.Parent != null))
                {
                    SAETPCPRev1Dispenser dispenser = this.Parent.Parent;
                    // The board's position in the parent's child list is the index into the
                    // driver's SPDrv and into each per-board status collection read below.
                    int myIndex = this.Parent.Childs.IndexOf(this);

                    //Check board version & MAC address
                    if (dispenser.BoardCmdDrv.IsConnected)
                    {
                        // In demo mode both verdicts are OkDemo, and the board version is neither
                        // read nor compared.
                        if (dispenser.ConnectionSettings.IsDemoMode) //Say OK
                        {
                            CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.OkDemo;
                            CheckResult.AnalogicThresholdsCheckResult = E_LocalDataCheckResult.OkDemo;
                        }
                        else
                        {

                            //BOARD VERSION
                            this.BoardVersion = dispenser.BoardCmdDrv.SPDrv[myIndex].Version;

                            // The assignment above goes through the field-by-field setter, so
                            // PropertyChanged fires only if the board reports something different.
                            CheckResult.CurrentBoardVersion = this.BoardVersion;
                            if (CheckResult.PreviousBoardVersion != null)
                            {
                                // SequenceEqual throws when either MAC array is null, and that
                                // case is treated as a changed address.
                                try
                                {
                                    CheckResult.MACAddressChanged = (!this.BoardVersion.MACAddress.SequenceEqual(CheckResult.PreviousBoardVersion.MACAddress));
                                }
                                catch
                                {
                                    CheckResult.MACAddressChanged = true;
                                }

                                // Hardware and firmware changes are tracked separately. Only
                                // FirmwareChanged, together with MACAddressChanged, suppresses the
                                // counter check below.
                                CheckResult.HardwareChanged = (!this.BoardVersion.HWVersion.Equals(CheckResult.PreviousBoardVersion.HWVersion));
                                CheckResult.FirmwareChanged = (!this.BoardVersion.SWVersion.Equals(CheckResult.PreviousBoardVersion.SWVersion));
                            }
                            else
                            {
                                // With no stored version (none loaded from XML, or cleared), all
                                // three flags are set, so the counter comparison is skipped.
                                CheckResult.MACAddressChanged = true;
                                CheckResult.HardwareChanged = true;
                                CheckResult.FirmwareChanged = true;
                            }

                            //DETECTED FREE-RUNNING-COUNTER

                            if (dispenser.Status.MiscellaneousStatus.LastSync > DateTime.MinValue)
                            {
                                // Reached only when the miscellaneous status has been synchronised
                                // at least once; otherwise both verdicts become NotChecked. Each
                                // value is read for this board through myIndex.
                                CheckResult.MaxDetectedAnalogic = dispenser.Status.MiscellaneousStatus.MaxAnalogicInputValueDetected.GetCastedChild(myIndex).Value;
                                CheckResult.MinDetectedAnalogic = dispenser.Status.MiscellaneousStatus.MinAnalogicInputValueDetected.GetCastedChild(myIndex).Value;

                                CheckResult.AnalogicUnderMinThresholdMinutes = dispenser.Status.MiscellaneousStatus.AnInputUnderMinThDuration.GetCastedChild(myIndex).Minutes;
                                CheckResult.AnalogicAboveMaxThresholdMinutes = dispenser.Status.MiscellaneousStatus.AnInputAboveMaxThDuration.GetCastedChild(myIndex).Minutes;

                                CheckResult.AnalogicInputCurrentValue = dispenser.Status.MiscellaneousStatus.AnalogicInputValue.GetCastedChild(myIndex).CurrentValue;

                                // Any time spent outside either threshold, even one minute, makes
                                // the analog verdict Error. Only zero minutes on both sides gives
                                // Ok.
                                if ((CheckResult.AnalogicUnderMinThresholdMinutes > 0) || (CheckResult.AnalogicAboveMaxThresholdMinutes > 0))
                                {
                                    CheckResult.AnalogicThresholdsCheckResult = E_LocalDataCheckResult.Error;
                                }
                                else
                                {
                                    CheckResult.AnalogicThresholdsCheckResult = E_LocalDataCheckResult.Ok;
                                }


                                // FreeRunningCounterDeviation subtracts this value from
                                // ExpectedFreeRunningCounter and treats the difference as minutes.
                                CheckResult.DetectedFreeRunningCounter = dispenser.Status.MiscellaneousStatus.FreeRunningCounter.GetCastedChild(myIndex).FreeRunningCounter;

                                // The error limit is tested before the warning limit, so a
                                // deviation above both is Error. Example: expected 600 and
                                // detected 420 give 180 minutes, so TotalHours is 3.0. A negative
                                // deviation gives a negative TotalHours.
                                if (CheckResult.MACAddressChanged || CheckResult.FirmwareChanged)
                                {
                                    CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.NotChecked;
                                }
                                else if (CheckResult.FreeRunningCounterDeviation.TotalHours > Protocol.TELREVEXDefault.FreeRunningCounterErrorHours)
                                {
                                    CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.Error;
                                }
                                else if (CheckResult.FreeRunningCounterDeviation.TotalHours > Protocol.TELREVEXDefault.FreeRunningCounterWarningHours)
                                {
                                    CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.Warning;
                                }
                                else
                                {
                                    CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.Ok;
                                }
                                // Board labels are one-based, so index 0 logs as Board1.
                                string info = string.Format("Board{0}", myIndex + 1);
                                if (CheckResult.MACAddressChanged)
                                {
                                    // The first-connection message requires an item not flagged
                                    // NewItem and no previous MAC text, which includes the case
                                    // with no previous version. A previous version with a
                                    // different MAC falls through to the board-changed warning.
                                    if (CheckResult.PreviousXmlStatus != E_SynchronizableItemStatus.NewItem
                                        && CheckResult.PreviousMACAddressString == "")
                                    {
                                        _Log.InfoFormat("{0}: First connection. MACAddress={1}, {2}", info, CheckResult.CurrentMACAddressString, BoardVersion.ToString());
                                    }
                                    else if (CheckResult.PreviousBoardVersion != null)
                                    {
                                        _Log.WarnFormat("{0}: Board changed. MACAddress={1}, {2}, Previous(MACAddress={3}, {4})", info, CheckResult.CurrentMACAddressString, BoardVersion.ToString(), CheckResult.PreviousMACAddressString, CheckResult.PreviousBoardVersion.ToString());
                                    }
                                    else
                                    {
                                        _Log.WarnFormat("{0}: Board changed. MACAddress={1}, {2}, Previous(MACAddress={3}, null)", info, CheckResult.CurrentMACAddressString, BoardVersion.ToString(), CheckResult.PreviousMACAddressString);
                                    }
                                }
                                else if (CheckResult.HardwareChanged || CheckResult.FirmwareChanged)
                                {
                                    // PreviousBoardVersion is non-null here, because a null
                                    // previous version sets MACAddressChanged and takes the branch
                                    // above.
                                    _Log.InfoFormat("{0}: HW/FW changed. MACAddress={1}, {2}, Previous(MACAddress={3}, {4})", info, CheckResult.CurrentMACAddressString, BoardVersion.ToString(), CheckResult.PreviousMACAddressString, CheckResult.PreviousBoardVersion.ToString());
                                }
                                else
                                {
                                    _Log.InfoFormat("{0}: Connection. MACAddress={1}, {2}", info, CheckResult.CurrentMACAddressString, BoardVersion.ToString());
                                }

                                //LOGS
                                if (CheckResult.FreeRunningCounterCheckResult == E_LocalDataCheckResult.NotChecked)
                                {
                                    _Log.InfoFormat("{0}: FreeRunningCounter Not checked", info);
                                }
                                else
                                {
                                    string frkmessage = string.Format("{0}: FreeRunningCounter Check. Result={1}, Expected={2}, Detected={3}, Deviation={4}, LastSynch={5}({6} time ago)"
                                        , info
                                        , CheckResult.FreeRunningCounterCheckResult
                                        , CheckResult.ExpectedFreeRunningCounter
                                        , CheckResult.DetectedFreeRunningCounter
                                        , CheckResult.FreeRunningCounterDeviation
                                        , CheckResult.PreviousFreeRunningCounterSynch
                                        , DateTime.Now - CheckResult.PreviousFreeRunningCounterSynch);
                                    if (CheckResult.FreeRunningCounterCheckResult == E_LocalDataCheckResult.Ok)
                                    {
                                        _Log.Info(frkmessage);
                                    }
                                    else if (CheckResult.FreeRunningCounterCheckResult == E_LocalDataCheckResult.Error)
                                    {
                                        _Log.Warn(frkmessage);
                                    }
                                    else //E_LocalDataCheckResult.Warning
                                    {
                                        _Log.Warn(frkmessage);
                                    }
                                }

                                // Any analog verdict other than Ok or NotChecked is logged as an
                                // error.
                                if (CheckResult.AnalogicThresholdsCheckResult == E_LocalDataCheckResult.NotChecked)
                                {
                                    _Log.InfoFormat("{0}: AnalogicInput Not checked.", info);
                                }
                                else
                                {
                                    string analogicmessage = string.Format("{0}: AnalogicInput Check. Result={1}, CurrentValue={2}, MinDetectedValue={3}, MinutesUnderMinThr={4}, MaxDetectedValue={5}, MinutesAboveMaxThr={6}, LastSynch={7}({8} time ago)"
                                        , info
                                        , CheckResult.AnalogicThresholdsCheckResult
                                        , CheckResult.AnalogicInputCurrentValue
                                        , CheckResult.MinDetectedAnalogic
                                        , CheckResult.AnalogicUnderMinThresholdMinutes
                                        , CheckResult.MaxDetectedAnalogic
                                        , CheckResult.AnalogicAboveMaxThresholdMinutes
                                        , CheckResult.PreviousAnalogicSynch
                                        , DateTime.Now - CheckResult.PreviousAnalogicSynch);
                                    if (CheckResult.AnalogicThresholdsCheckResult == E_LocalDataCheckResult.Ok)
                                    {
                                        _Log.Info(analogicmessage);
                                    }
                                    else
                                    {
                                        _Log.Error(analogicmessage);
                                    }
                                }

                            }
                            else
                            {
                                // There is no status synchronisation yet, so neither check can
                                // run. The version and change flags set above still remain in the
                                // result.
                                CheckResult.AnalogicThresholdsCheckResult = E_LocalDataCheckResult.NotChecked;
                                CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.NotChecked;
                            }
                        }
                    }
                    else
                    {
                        // With the driver disconnected nothing is read: BoardVersion keeps its
                        // stored value and CurrentBoardVersion stays null.
                        CheckResult.AnalogicThresholdsCheckResult = E_LocalDataCheckResult.NotChecked;
                        CheckResult.FreeRunningCounterCheckResult = E_LocalDataCheckResult.NotChecked;
                    }
                }
                return CheckResult;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so callers still get the exception while CheckResult may hold
                // a partly filled object.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }


        /// <summary>
        /// Gets the current expected free running counter
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetExpectedFreeRunningCounter()
        {
            try
            {
                DateTime currentCheck = DateTime.Now;
                // The board's own last counter synchronisation time is used as the reference only
                // when connected and not in demo mode; otherwise the current time is used.
                if (this.Parent != null && this.Parent.Parent != null && this.Parent.Parent.BoardCmdDrv.IsConnected && !this.Parent.Parent.ConnectionSettings.IsDemoMode)
                {
                    currentCheck = this.Parent.Parent.Status.MiscellaneousStatus.FreeRunningCounter.GetCastedChild(this.Parent.Childs.IndexOf(this)).LastSync;
                    // A counter that was never synchronised (MinValue) triggers Refresh. If
                    // Refresh returns true the current time is used. Otherwise MinValue is passed
                    // on, and the overload returns zero because no stored time is earlier than
                    // MinValue.
                    if ((currentCheck.Equals(DateTime.MinValue))
                        && this.Parent.Parent.Status.MiscellaneousStatus.FreeRunningCounter.GetCastedChild(this.Parent.Childs.IndexOf(this)).Refresh())
                    {
                        currentCheck = DateTime.Now;
                    }
                }
                return this.GetExpectedFreeRunningCounter(currentCheck);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        /// <summary>
        /// Gets the real time FreeRunningCounter
        /// </summary>
        public TimeSpan GetExpectedFreeRunningCounter(DateTime pCheckValue)
        {
            try
            {
                // Returns the time elapsed since the stored synch, clamped at zero. Example:
                // stored 10:00 and check 12:30 give 2:30, which CheckWithBoard records as 150
                // minutes. The field's DateTime.MaxValue start value always yields zero.
                if (this.FreeRunningCounterLastSynch < pCheckValue)
                {
                    return pCheckValue - this.FreeRunningCounterLastSynch;
                }
                return new TimeSpan(0, 0, 0);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #region IHXElementSerializableItem members
        /// <summary>
        /// Load object from an XElement object
        /// </summary>
        /// <param name="pArgs">Must be an XElement object or subtype</param>
        public bool FromXElement(XElement pArgs)
        {
            Boolean myRes = false;
            try
            {
                // A null argument skips loading but still returns true.
                if (pArgs != null)
                {
                    XElement objectElement;
                    // Accepts either the class element itself or a parent that contains it. If the
                    // parent lacks that child, objectElement is null and the next line throws, so
                    // the method logs and returns false.
                    if (pArgs.Name.LocalName.Equals(base.ClassName))
                    {
                        objectElement = pArgs;
                    }
                    else
                    {
                        objectElement = pArgs.Element(base.ClassName);
                    }
                    // The explicit DateTime conversion throws on a missing element, which also
                    // ends in a false return with fields possibly partly loaded.
                    this.FreeRunningCounterLastSynch = (DateTime)objectElement.Element("FreeRunningCounterLastSynch");
                    this.AnalogicInputLastSynch = (DateTime)objectElement.Element("AnalogicInputLastSynch");
                    XElement bver = objectElement.Element("BoardVersion");
                    if (bver != null)
                    {
                        // The new object is assigned before its fields are filled. The setter's
                        // change check therefore sees it empty, and the field writes that follow
                        // raise no notification.
                        this.BoardVersion = new TelrevexSTMGetVersionResult();
                        this.BoardVersion.HWMajor = (int)bver.Element("HWMajor");
                        this.BoardVersion.HWMinor = (int)bver.Element("HWMinor");
                        this.BoardVersion.SWMajor = (int)bver.Element("SWMajor");
                        this.BoardVersion.SWMinor = (int)bver.Element("SWMinor");

                        //BoardVersion.MACAddress is a byte[], the xml must has each byte in its own Byte element
                        var mac = bver.Element("MACAddress").Elements("Byte");
                        // Each Byte element is read as an int and narrowed to a byte, in document
                        // order. A missing MACAddress element throws and ends in a false return.
                        this.BoardVersion.MACAddress = mac.Select(myItem => (byte)(int)myItem).ToArray();

                        // PCBRevision, BoardTypeInt and FPGARevision are optional in the XML and
                        // read as 0 when absent. FPGARevision is narrowed to short.
                        if (bver.Element("PCBRevision") != null)
                        {
                            this.BoardVersion.PCBRevision = (int)bver.Element("PCBRevision");
                        }
                        else
                        {
                            this.BoardVersion.PCBRevision = 0;
                        }

                        if (bver.Element("BoardTypeInt") != null)
                        {
                            this.BoardVersion.BoardTypeInt = (int)bver.Element("BoardTypeInt");
                        }
                        else
                        {
                            this.BoardVersion.BoardTypeInt = 0;
                        }

                        if (bver.Element("FPGARevision") != null)
                        {
                            this.BoardVersion.FPGARevision = (short)((int)bver.Element("FPGARevision"));
                        }
                        else
                        {
                            this.BoardVersion.FPGARevision = 0;
                        }

                    }
                    else
                    {
                        // A missing BoardVersion element clears the stored version, which makes
                        // the next CheckWithBoard set all three change flags.
                        this.BoardVersion = null;
                    }
                }
                myRes = true;
            }
            catch (Exception ex)
            {
                myRes = false;
                _Log.Error("Runtime error", ex);
            }
            return myRes;
        }
        /// <summary>
        /// Creates an XElement as a copy of this object
        /// </summary>
        public XElement ToXElement()
        {
            XElement myXElement = null;
            try
            {
                // Element names match those read by FromXElement, so the output can be loaded
                // back. The MAC becomes one Byte child per byte.
                myXElement = new XElement(
                    this.ClassName
                    , new XElement("FreeRunningCounterLastSynch", this.FreeRunningCounterLastSynch)
                    , new XElement("AnalogicInputLastSynch", this.AnalogicInputLastSynch)
                );

                // A null BoardVersion omits the element, and FromXElement reads that back as null.
                if (this.BoardVersion != null)
                {
                    myXElement.Add(new XElement("BoardVersion",
                        new XElement("HWMajor", this.BoardVersion.HWMajor),
                        new XElement("HWMinor", this.BoardVersion.HWMinor),
                        new XElement("SWMajor", this.BoardVersion.SWMajor),
                        new XElement("SWMinor", this.BoardVersion.SWMinor),
                        new XElement("PCBRevision", this.BoardVersion.PCBRevision),
                        new XElement("BoardTypeInt", this.BoardVersion.BoardTypeInt),
                        new XElement("FPGARevision", this.BoardVersion.FPGARevision),
                        new XElement("MACAddress", (this.BoardVersion.MACAddress.Select(myByte => { return new XElement("Byte", myByte); })))));
                }
            }
            catch (Exception ex)
            {
                // On failure null is returned instead of a partial element, so callers must handle
                // null.
                _Log.Error("Runtime error", ex);
                myXElement = null;
            }
            return myXElement;
        }
        #endregion

        /// <summary>
        /// Members
        /// </summary>
        #region Members
        private DateTime _FreeRunningCounterLastSynch = DateTime.MaxValue;
        /// <summary>
        /// Both synch times start at DateTime.MaxValue, so before any load or assignment the
        /// expected counter computes as zero.
        /// </summary>
        private DateTime _AnalogicInputLastSynch = DateTime.MaxValue;
        private TELREVEXDispenserLocalData _Parent;
        private TelrevexSTMGetVersionResult _BoardVersion;

        #endregion
    }


    /// <summary>
    /// Dispenser-wide check data held as plain settable properties with no logic of its own.
    /// </summary>
    public class DispenserLocalDataCheckResult
    {
        public DateTime CheckDateTime { get; set; }

        public int PreviousNOfBoards { get; set; }
        public int CurrentNOfBoards { get; set; }


        public TimeSpan FreeRunningCounterDeviation { get; set; }
        public E_LocalDataCheckResult FreeRunningCounterCheckResult { get; set; }

        public Boolean MultiBoardSynchNeeded { get; set; }

        public DateTime LastMultiBoardSynch { get; set; }
    }




    /// <summary>
    /// Result of the connection with a board object
    /// </summary>
    public class BoardLocalDataCheckResult
    {

        /// <summary>
        /// Each result gets a logger named after its runtime type. Only the two capability
        /// properties below use it.
        /// </summary>
        public BoardLocalDataCheckResult()
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        private ILog _Log;

        public TimeSpan FreeRunningCounterDeviation
        {
            get
            {
                // Zero whenever MACAddressChanged is set; otherwise Expected minus Detected in
                // minutes, with no absolute value. It is negative when the board counted more.
                // Example: expected 150 and detected 140 give 00:10:00.
                int dev = 0;
                if (!MACAddressChanged)
                {
                    dev = ExpectedFreeRunningCounter - DetectedFreeRunningCounter;
                }
                return new TimeSpan(0, dev, 0);
            }
        }

        public TelrevexSTMGetVersionResult PreviousBoardVersion { get; set; }

        public string PreviousMACAddressString
        {
            get
            {
                // Formats the stored MAC as two-digit uppercase hex pairs joined by dashes, e.g.
                // bytes 0x0A and 0xFF give 0A-FF. An absent version or MAC, or any exception,
                // gives an empty string.
                string textovalor = "";
                try { if (PreviousBoardVersion != null && PreviousBoardVersion.MACAddress != null && PreviousBoardVersion.MACAddress.Length > 0)
                    {
                        for (Int32 i = 0; i < PreviousBoardVersion.MACAddress.Length; i++)
                        {
                            if (textovalor != "") { textovalor += "-"; }
                            textovalor += PreviousBoardVersion.MACAddress[i].ToString("X2");
                        }
                    }
                }
                catch
                {
                    textovalor = "";
                }
                return textovalor;

            }
        }


        public TelrevexSTMGetVersionResult CurrentBoardVersion { get; set; }

        public string CurrentMACAddressString
        {
            get
            {
                // Same formatting as PreviousMACAddressString, applied to the version read during
                // this check.
                string textovalor = "";
                try
                {
                    if (CurrentBoardVersion != null && CurrentBoardVersion.MACAddress != null && CurrentBoardVersion.MACAddress.Length > 0)
                    {
                        for (Int32 i = 0; i < CurrentBoardVersion.MACAddress.Length; i++)
                        {
                            if (textovalor != "") { textovalor += "-"; }
                            textovalor += CurrentBoardVersion.MACAddress[i].ToString("X2");
                        }
                    }
                }
                catch
                {
                    textovalor = "";
                }
                return textovalor;
            }
        }

        public Boolean HasRecirculation
        {
            get
            {
                Boolean myRes = false;
                try
                {
                    // Prefers the version read in this check and falls back to the stored one.
                    // Returns false when neither exists or when reading throws.
                    if (CurrentBoardVersion != null)
                    {
                        myRes = CurrentBoardVersion.HasRecirculation;
                    }
                    else if (PreviousBoardVersion != null)
                    {
                        myRes = PreviousBoardVersion.HasRecirculation;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    myRes = false;
                }
                return myRes;
            }
        }

        public Boolean HasPumpsMotorPowerData
        {
            get
            {
                Boolean myRes = false;
                try
                {
                    // Same current-then-previous fallback and error handling as HasRecirculation.
                    if (CurrentBoardVersion != null)
                    {
                        myRes = CurrentBoardVersion.HasPumpsMotorPowerData;
                    }
                    else if (PreviousBoardVersion != null)
                    {
                        myRes = PreviousBoardVersion.HasPumpsMotorPowerData;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    myRes = false;
                }
                return myRes;
            }
        }

        /// <summary>
        /// The current free running counter
        /// </summary>
        public int ExpectedFreeRunningCounter { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int DetectedFreeRunningCounter { get; set; }

        public Boolean MACAddressChanged { get; set; }

        public Boolean FirmwareChanged { get; set; }

        public Boolean HardwareChanged { get; set; }

        /// <summary>
        /// These analog values are filled only when the dispenser status has been synchronised;
        /// otherwise they keep their default of zero.
        /// </summary>
        public Int16 MaxDetectedAnalogic { get; set; }

        public Int16 MinDetectedAnalogic { get; set; }

        public Int16 AnalogicUnderMinThresholdMinutes { get; set; }

        public Int16 AnalogicAboveMaxThresholdMinutes { get; set; }

        public Int16 AnalogicInputCurrentValue { get; set; }


        /// <summary>
        /// The current check time
        /// </summary>
        public DateTime CheckDateTime { get; set; }


        /// <summary>
        /// Synch times captured before the check. They are used only to report in the logs how long
        /// ago each synch happened.
        /// </summary>
        public DateTime PreviousAnalogicSynch { get; set; }
        public DateTime PreviousFreeRunningCounterSynch { get; set; }


        public E_LocalDataCheckResult FreeRunningCounterCheckResult { get; set; }

        public E_LocalDataCheckResult AnalogicThresholdsCheckResult { get; set; }

        /// <summary>
        /// Synchronisation status of the stored item when the check began. CheckWithBoard compares
        /// it with NewItem to choose the first-connection log message.
        /// </summary>
        public E_SynchronizableItemStatus PreviousXmlStatus { get; set; }
    }



    public class AdvancedCheckSerialPortConnectionManager : List<AdvancedCheckSerialPortConnectionItem>
    {
        public int MissMACAddressMatchBoardsCounter
        {
            get
            {
                // Counts connections that fail CurrentMACAddressMatchesWithLastUsedOne; gives zero
                // for an empty list.
                return this.Count(item => !item.CurrentMACAddressMatchesWithLastUsedOne);
            }
        }
    }


    /// <summary>
    /// Holds information about possible connections
    /// </summary>
    public class AdvancedCheckSerialPortConnectionItem
    {
        public AdvancedCheckSerialPortConnectionItem()
        {
            // Both addresses start as six zero bytes, the same content as _Empty, so a new item
            // reports no match until CurrentMACAddress gets a non-zero byte.
            LastUsedMACAddress = new byte[6];
            CurrentMACAddress = new byte[6];
        }

        public TELREVEXBoardConnectionSettings BoardConnectionSettings { get; set; }

        public Byte[] LastUsedMACAddress { get; set; }

        public Byte[] CurrentMACAddress { get; set; }

        /// <summary>
        /// Reference content for an address that was never recorded. It is compared by content and
        /// never written.
        /// </summary>
        private Byte[] _Empty = new Byte[6];

        public Boolean CurrentMACAddressMatchesWithLastUsedOne
        {
            get
            {
                Boolean myRes = false;
                // When no last-used address is recorded (content equal to _Empty), any current
                // address with a non-zero byte counts as a match. Otherwise both arrays must be
                // equal in length and byte for byte. Example: last 00-00-00-00-00-00 and current
                // 00-11-22-33-44-55 match; last 00-11-22-33-44-55 and current 00-11-22-33-44-56 do
                // not.
                if (LastUsedMACAddress.SequenceEqual(_Empty))
                {
                    myRes = !CurrentMACAddress.SequenceEqual(_Empty);
                }
                else
                {

                    myRes = LastUsedMACAddress.SequenceEqual(CurrentMACAddress);
                }
                return myRes;
            }
        }
    }

}
