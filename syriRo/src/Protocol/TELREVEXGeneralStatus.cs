/*
 * Maps fixed register areas of a TELREVEX board onto observable result objects: per-pump step
 * counters and speed, elevator position, detected optional flags, current absorption, a block of
 * status bytes and two analog inputs. Each class names its area by a fixed address and byte count.
 * FromTELREVEXByteArray decodes a read result into properties that raise change notifications.
 * When an object has children, the getters combine the children's values (a concatenated array,
 * the single child's value, -1 or a maximum), and most setters push the value down to them. The
 * absorption and analog classes feed every read into a ValueFilter, which InitializeFilter must
 * create before the first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using hCommunicationProtocol.TELREVEX;
using System.ComponentModel;
using hStorageManagementPCL;
using syriRo.Dispenser;

namespace syriRo.Protocol
{
    /// <summary>
    /// Holds one board's steps and speed for up to 24 pumps, or acts as a combined view over child
    /// boards. The constructors that take a driver or a dispenser call Initialize, so the array
    /// holds 24 fresh pump records. The parameterless constructor leaves the array null.
    /// </summary>
    public class TELREVEXGetPumpStepsAndSpeedResult : TELREVEXBaseRefreshableWriteableArea<TELREVEXGetPumpStepsAndSpeedResult>, IAutomaticRefreshSupported
    {
        /// <summary>
        /// Local per-pump records. Initialize always creates 24 entries whatever NumberOfCircuits
        /// is; the circuit count only limits how many entries are read, written and sized on the
        /// wire.
        /// </summary>
        protected TELREVEXWorkingPumpData[] _PumpsWord = null;

        #region [.ctor's]
        public TELREVEXGetPumpStepsAndSpeedResult() : base() { }
        public TELREVEXGetPumpStepsAndSpeedResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
            Initialize();
        }
        public TELREVEXGetPumpStepsAndSpeedResult(SAETPCPRev1Dispenser pParentDispenser)
            : this()
        {
            ParentDispenser = pParentDispenser;
            Initialize();
        }
        public TELREVEXGetPumpStepsAndSpeedResult(hTELREVEXBoardCmdDrv pRefreshDrv, int pNumberOfCircuits)
            : this()
        {
            RefreshDrv = pRefreshDrv;
            NumberOfCircuits = pNumberOfCircuits;
            Initialize();
        }
        public TELREVEXGetPumpStepsAndSpeedResult(SAETPCPRev1Dispenser pParentDispenser, int pNumberOfCircuits)
            : this()
        {
            ParentDispenser = pParentDispenser;
            NumberOfCircuits = pNumberOfCircuits;
            Initialize();
        }

        #endregion
        /// <summary>
        /// Default circuit count. At 10 bytes per pump this gives a 240-byte area.
        /// </summary>
        private int _NumberOfCircuits = 24;

        public TELREVEXWorkingPumpData[] PumpsWord
        {
            get
            {
                TELREVEXWorkingPumpData[] myRet = null;
                // A parent concatenates the children's arrays in child order, so child 0's pumps
                // come first. With two children of 24 pumps each, entry 30 is the seventh pump of
                // the second child.
                if (HasChilds)
                {
                    System.Collections.Generic.List<TELREVEXWorkingPumpData> myListRet = new System.Collections.Generic.List<TELREVEXWorkingPumpData>();
                    foreach (ISAETCmdResult myItem in Childs)
                    {
                        if (myItem != null)
                        {
                            myListRet.AddRange(((TELREVEXGetPumpStepsAndSpeedResult)myItem).PumpsWord);
                        }
                        else
                        {
                            // A missing child still takes 24 (null) slots, so the children after
                            // it keep their positions in the combined array.
                            myListRet.AddRange(new TELREVEXWorkingPumpData[24]);
                        }
                    }
                    myRet = myListRet.ToArray();
                }
                else
                {
                    myRet = _PumpsWord;
                }
                return myRet;
            }
            set
            {
                // Assigning an array with equal elements does nothing and raises no notification.
                if (!_PumpsWord.SequenceEqual(value))
                {
                    _PumpsWord = value;
                    // Every child is given the same array as this object, not a slice of it.
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult myItem in Childs)
                        {
                            ((TELREVEXGetPumpStepsAndSpeedResult)myItem).PumpsWord = value;
                        }
                    }
                    OnPropertyChanged();
                }
            }
        }

        public int NumberOfCircuits
        {
            get
            {
                int myRet = 0;
                // With one child the child's count is reported. With several children there is no
                // single count, so -1 is returned.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        myRet = ((TELREVEXGetPumpStepsAndSpeedResult)Childs[0]).NumberOfCircuits;
                    }
                    else
                    {
                        myRet = -1;
                    }
                }
                else
                {
                    myRet = _NumberOfCircuits;
                }
                return myRet;
            }
            set
            {
                // Only the local value is stored; children keep their own counts.
                if (value != _NumberOfCircuits)
                {
                    _NumberOfCircuits = value;
                    OnPropertyChanged();
                }
            }
        }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;
            try
            {
                // Each pump takes 10 bytes at offset i*10: dispensing steps in 4 bytes, suck-back
                // steps in the next 4, and speed as a 2-byte signed value at +8. For i = 2 that is
                // bytes 20-23, 24-27 and 28-29. The existing pump objects are updated in place, so
                // references obtained from GetPumpData see the new values.
                for (int i = 0; i < (_NumberOfCircuits); i++)
                {
                    PumpsWord[i].DispensingSteps = pTELREVEXResult.GetUIntFromSubByteArray(i*10, 4);
                    PumpsWord[i].SuckBackSteps = pTELREVEXResult.GetUIntFromSubByteArray(i*10+4, 4);
                    PumpsWord[i].CurrentSpeedRpm = pTELREVEXResult.GetInt16FromSubByteArray(i*10+8, 2);
                }
                myRet = true;
            }
            catch
            {
                // Any exception during decoding becomes a false result instead of reaching the
                // caller.
                myRet = false;
            }
            return myRet;
        }

        /// <summary>
        /// Uses the same 10-byte-per-pump layout as the read, for each circuit's entry in the local array.
        /// </summary>
        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Bounded by the smaller of the array length and the circuit count, so with
                // NumberOfCircuits = 30 only the 24 local entries are written. Errors are logged
                // and rethrown.
                for (int i = 0; i < Math.Min(_PumpsWord.Count(), _NumberOfCircuits); i++)
                {
                    pArgs.SetUIntInSubByteArray(_PumpsWord[i].DispensingSteps, i * 10, 4);
                    pArgs.SetUIntInSubByteArray(_PumpsWord[i].SuckBackSteps, i * 10 + 4, 4);
                    pArgs.SetInt16InSubByteArray(_PumpsWord[i].CurrentSpeedRpm, i * 10 + 8, 2);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }


        /// <summary>
        /// Pump numbers are 1-based: pump 1 maps to index 0. An out-of-range number throws, and the
        /// exception reaches the caller unchanged.
        /// </summary>
        public TELREVEXWorkingPumpData GetPumpData(int pPumpNumber)
        {
            try
            {
                return PumpsWord[pPumpNumber - 1];
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Copies this board's pump counters into the component records of a volumetric dispense,
        /// but only for components the general status shows as already reached. A record is filled
        /// from the pump only when no later reached component uses the same pump. Otherwise the
        /// earlier component is marked fully dispensed. Arguments for another board are only logged
        /// as a warning.
        /// </summary>
        public void UpdateVolumetricReports(TELREVEXWriteVolumetricDispenseDataArgs pVolumetricDispenseArgs, TELREVEXGetAllGeneralStatusResult pGeneralStatus)
        {
            try
            {
                if (pVolumetricDispenseArgs.BoardIndex.Equals(BoardIndex))
                {
                    //L'algoritmo aggiorna il report solo per le componenti gia' elaborate, quindi quelle corrispondenti al current componente meno un batch
                    for (int i = 0; i < pVolumetricDispenseArgs.NumberOfComponents; i++)
                    {
                        // Example: with 4 components and CurrentDispensingComp = 2, only
                        // components 0 and 1 are handled, and component 1 is the latest one.
                        if (i < pGeneralStatus.CurrentDispensingComponent.CurrentDispensingComp)
                        {
                            TELREVEXVolumetricCompControlWord myComp = pVolumetricDispenseArgs.CompsControlWord[i];
                            bool myCheckSyncComp = true;
                            if (i == pGeneralStatus.CurrentDispensingComponent.CurrentDispensingComp - 1)
                            {
                                // For the latest reached component that shares its circuit with
                                // another component in the list, the update goes ahead only when
                                // this object's LastSync is later than the current component's
                                // LastChanged. Otherwise the component is left as it is on this
                                // call.
                                if (pVolumetricDispenseArgs.CompsControlWord.Count(myItem => !myComp.Equals(myItem) && myItem.Circuit.Equals(myComp.Circuit)) > 0)
                                {
                                    myCheckSyncComp = LastSync > pGeneralStatus.CurrentDispensingComponent.LastChanged;
                                }
                            }
                            if (myCheckSyncComp)
                            {
                                
                                bool myCheckIfNotInCurrentComponent = true;
                                // Scans the later reached components, up to the smaller of the
                                // current component and the component count. For component 0 in
                                // the example above, j takes only the value 1. A match on
                                // PumpNumberOnBoard ends the loop early.
                                for (int j = i + 1; j < Math.Min( pGeneralStatus.CurrentDispensingComponent.CurrentDispensingComp, pVolumetricDispenseArgs.NumberOfComponents) && myCheckIfNotInCurrentComponent; j++)
                                {
                                    if (myComp.PumpNumberOnBoard.Equals(pVolumetricDispenseArgs.CompsControlWord[j].PumpNumberOnBoard))
                                    {
                                        myCheckIfNotInCurrentComponent = false;
                                    }
                                }
                                if (myCheckIfNotInCurrentComponent)
                                {
                                    TELREVEXWorkingPumpData myPump = GetPumpData(myComp.PumpNumberOnBoard);
                                    myComp.DispensedSteps = myPump.DispensingSteps;
                                    myComp.SuckBackDispensedSteps = myPump.SuckBackSteps;
                                    // When both dispensing and suck-back are complete, this
                                    // board's entry in the simultaneous-dispense manager receives
                                    // the component's 1-based position in the list and its
                                    // circuit. A missing dispenser, manager or board entry simply
                                    // skips this step.
                                    if ((myComp.DispensingStatus == E_DispensingCompStatus.Complete) && (myComp.SuckBackStatus == E_DispensingCompStatus.Complete))
                                    {
                                        if (_ParentDispenser?.CastedDispenserCommands?.MaxSimultaneousManager?.InvolvedBoards != null)
                                        {
                                            SimultaneousDispenseInvolvedBoard myBoard = _ParentDispenser.CastedDispenserCommands.MaxSimultaneousManager.InvolvedBoards.FirstOrDefault(item => item.BoardIndex.Equals(BoardIndex));
                                            if (myBoard != null)
                                            {
                                                myBoard.ManageCompletedComp(pVolumetricDispenseArgs.CompsControlWord.ToList().IndexOf(myComp) + 1 , myComp.Circuit);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A later reached component uses the same pump, so this one is
                                    // treated as finished with all its planned steps.
                                    myComp.DispensedSteps = myComp.TotalSteps;
                                    myComp.SuckBackDispensedSteps = myComp.SuckBackSteps;
                                }
                            }
                        }
                    }
                }
                else
                {
                    _Log.Warn("BoardIndex must be equal");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }


        /// <summary>
        /// Sets speed and both step counters of every pump to zero. A parent recurses into each
        /// child one after another, awaiting each. With pWriteOnBoard set and a driver present, the
        /// zeroed area is then written to the board.
        /// </summary>
        public async System.Threading.Tasks.Task ResetAllAsync(bool pWriteOnBoard)
        {
            try
            {
                if (HasChilds)
                {
                    foreach (ISAETCmdResult myItem in Childs)
                    {
                        await ((TELREVEXGetPumpStepsAndSpeedResult)myItem).ResetAllAsync(pWriteOnBoard);
                    }
                }
                else
                {
                    foreach (TELREVEXWorkingPumpData myPump in PumpsWord)
                    {
                        myPump.CurrentSpeedRpm = 0;
                        myPump.SuckBackSteps = 0;
                        myPump.DispensingSteps = 0;
                    }
                    if (pWriteOnBoard && _RefreshDrv != null)
                    {
                        var myRes = await WriteOnDeviceAsync();
                        bool CmdExecuted = myRes.CmdExecuted;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Fixed start address of the pump area on the board.
        /// </summary>
        public override int TELREVEXAddress
        {
            get { return 478; }
        }

        /// <summary>
        /// Area size follows the circuit count: 24 circuits give 240 bytes.
        /// </summary>
        public override int SAETNOfBytes
        {
            get { return _NumberOfCircuits * 10; }
        }


        /// <summary>
        /// Replaces the pump array with 24 new records, so earlier references to pump objects are
        /// no longer tied to this instance.
        /// </summary>
        private void Initialize()
        {
            try
            {
                _PumpsWord = new TELREVEXWorkingPumpData[24];
                for (int i = 0; i < _PumpsWord.Length; i++)
                {
                    _PumpsWord.SetValue(new TELREVEXWorkingPumpData(), i);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone would share the pump array.
        /// Calling Initialize afterwards gives it 24 records of its own, while other fields such as
        /// the circuit count stay as copied.
        /// </summary>
        public override ISAETCmdResult GetNewInstance(int pBoardIndex)
        {
            try
            {
                TELREVEXGetPumpStepsAndSpeedResult myRet = (TELREVEXGetPumpStepsAndSpeedResult)this.MemberwiseClone();
                myRet.BoardIndex = pBoardIndex;
                myRet.Initialize();
                return myRet;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
    }
    /// <summary>
    /// Reads the elevator position, in steps, from a 2-byte area.
    /// </summary>
    public class TELREVEXGetCurrentElevatorPositionResult : TELREVEXBaseRefreshableArea<TELREVEXGetCurrentElevatorPositionResult>
    {
        /// <summary>
        /// 65535 marks a position that has not been set yet; IsInizializated compares against it.
        /// </summary>
        private int _Steps = 65535;
        public TELREVEXGetCurrentElevatorPositionResult() : base() { }
        public TELREVEXGetCurrentElevatorPositionResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        public int Steps
        {
            get
            {
                int myRet = 0;
                // Same child rule as the circuit count: the single child's value, or -1 for
                // several children.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        myRet = ((TELREVEXGetCurrentElevatorPositionResult)Childs[0]).Steps;
                    }
                    else
                    {
                        myRet = -1;
                    }
                }
                else
                {
                    myRet = _Steps;
                }
                return myRet;
            }
            set
            {
                if (_Steps != value)
                {
                    _Steps = value;
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult myItem in Childs)
                        {
                            ((TELREVEXGetCurrentElevatorPositionResult)myItem).Steps = value;
                        }
                    }
                    OnPropertyChanged();
                    // IsInizializated is derived from the stored steps, so its change is announced
                    // together with Steps.
                    OnPropertyChanged(nameof(IsInizializated));
                }
            }
        }

        public bool IsInizializated { get { return _Steps != 65535; } }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;
            try
            {
                // The length passed is the read result's own SAETNOfBytes, so the whole returned
                // area is decoded into one integer.
                Steps = pTELREVEXResult.GetIntFromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);
                myRet = true;
            }
            catch
            {
                myRet = false;
            }
            return myRet;
        }
        public override string ToString()
        {
            return Steps.ToString();
        }

        public override int TELREVEXAddress
        {
            get { return 718; }
        }
        public override int SAETNOfBytes
        {
            get { return 2; }
        }
    }
    /// <summary>
    /// Keeps the raw bytes of detected optionals and answers single-flag queries on them.
    /// </summary>
    public class TELREVEXGetDetectedOptionalsResult : TELREVEXBaseRefreshableArea<TELREVEXGetDetectedOptionalsResult>
    {
        protected Byte[] _OptionalsWord = null;
 
        #region [.ctor's]
        public TELREVEXGetDetectedOptionalsResult() : base() { }
        public TELREVEXGetDetectedOptionalsResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        public Byte[] OptionalsWord
        {
            get
            {
                Byte[] myRet = null;
                if (HasChilds)
                {
                    System.Collections.Generic.List<Byte> myListRet = new System.Collections.Generic.List<Byte>();
                    foreach (ISAETCmdResult myItem in Childs)
                    {
                        // Children are concatenated in order at 2 bytes each. A missing child adds
                        // two zero bytes, so the boards after it keep their offsets.
                        if (myItem != null)
                        {
                            myListRet.AddRange(((TELREVEXGetDetectedOptionalsResult)myItem).OptionalsWord);
                        }
                        else
                        {
                            myListRet.AddRange(new Byte[SAETNOfBytes]);
                        }
                    }
                    myRet = myListRet.ToArray();
                }
                else
                {
                    myRet = _OptionalsWord; ;
                }
                return myRet;
            }
            set
            {
                // A null local array always accepts the value, because SequenceEqual needs a
                // non-null source.
                if (_OptionalsWord == null || !_OptionalsWord.SequenceEqual(value))
                {
                    _OptionalsWord = value;
                    if (HasChilds)
                    {
                        // Splits the incoming array into 2-byte chunks by child position: child 0
                        // gets bytes 0-1, child 1 gets bytes 2-3, and so on. A shorter array
                        // leaves the last children with fewer bytes or none.
                        int myIndex = 0;
                        foreach (ISAETCmdResult myItem in Childs)
                        {
                            ((TELREVEXGetDetectedOptionalsResult)myItem).OptionalsWord = value.Skip(myIndex++ * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
                        }
                    }
                    OnPropertyChanged();
                }
            }
        }

        public bool GetFlag(E_TELREVEXDispenserOptionals pFlag)
        {
            try
            {
                // The enum value is passed as an integer together with the whole byte array. On a
                // parent, the query therefore runs over all the children's bytes combined.
                return ByteBitFlagConversion.GetFlag(OptionalsWord, (int)pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        /// <summary>
        /// A board index other than this object's own is used as a position in Childs, so it relies
        /// on the child order matching the board index. An out-of-range index is logged and
        /// rethrown.
        /// </summary>
        public bool GetFlag(int pBoardIndex,E_TELREVEXDispenserOptionals pFlag)
        {
            try
            {
                if (pBoardIndex == BoardIndex)
                {
                    return GetFlag(pFlag);
                }
                else
                {
                    return ((TELREVEXGetDetectedOptionalsResult)Childs[pBoardIndex]).GetFlag(pFlag);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// The read bytes are stored as they are. Failures are logged and reported as false.
        /// </summary>
        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool myRet = false;
            try
            {
                OptionalsWord = pByteArray;
                myRet = true;
            }
            catch (Exception ex)
            {
                myRet = false;
                _Log.Error("Runtime error", ex);
            }
            return myRet;
        }

        public override int TELREVEXAddress
        {
            get { return 720; }
        }
        public override int SAETNOfBytes
        {
            get { return 2; }
        }
    }
    /// <summary>
    /// Tracks a board's current absorption as a raw integer, a filtered value and a formatted
    /// converted string.
    /// </summary>
    public class TELREVEXGetCurrentAbsorptionResult : TELREVEXBaseRefreshableArea<TELREVEXGetCurrentAbsorptionResult>
    {
        private ValueFilter<Int32> _CurrentAbsorptionFilter = null;
        /// <summary>
        /// -1 means no reading yet; IsInizializated tests for a non-negative value.
        /// </summary>
        private int _CurrentAbsorption = -1;
        private double _ConversionFactor = 1;
 
        private string _CurrentConvertedAbsorptionWithSymbol = "";

        #region [.ctor's]
        public TELREVEXGetCurrentAbsorptionResult() : base() { }
        public TELREVEXGetCurrentAbsorptionResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion



        public ValueFilter<Int32> CurrentAbsorptionFilter
        {
            get
            {
                return _CurrentAbsorptionFilter;
            }
        }
        public string BoardName
        {
            get
            {
                // BoardIndex is zero-based, so board 0 is shown as number 1 after the localized
                // board label.
                return string.Format("{0} {1}", hSharedStringsPCL.Properties.Resources.Board, BoardIndex + 1);
            }
        }
        public Int32 CurrentAbsorption
        {
            get 
            {
                int myRet = 0;
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        myRet = ((TELREVEXGetCurrentAbsorptionResult)Childs[0]).CurrentAbsorption;
                    }
                    else
                    {
                        // With several children the highest child reading is reported, not the -1
                        // the other areas use.
                        myRet = Childs.Max(item => ((TELREVEXGetCurrentAbsorptionResult)item).CurrentAbsorption) ;
                    }
                }
                else
                {
                    myRet = _CurrentAbsorption;
                }
                return myRet;
            }
            set
            { 
                if (_CurrentAbsorption != value) 
                {
                    _CurrentAbsorption = value;
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult myItem in Childs)
                        {
                            ((TELREVEXGetCurrentAbsorptionResult)myItem).CurrentAbsorption = value;
                        }
                    }
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsInizializated));
                }
            }
        }

        public double ConversionFactor
        {
            get { return _ConversionFactor; }
            set
            {
                if (_ConversionFactor != value)
                {
                    _ConversionFactor = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CurrentConvertedAbsorptionWithSymbol
        {
            get
            {
                // Only a leaf has a formatted value. A parent returns an empty string, and its
                // private setter ignores assignments.
                if (!HasChilds)
                {
                    return _CurrentConvertedAbsorptionWithSymbol;
                }
                else
                {
                    return "";
                }
            }
            private set
            {
                if ((!HasChilds) && (_CurrentConvertedAbsorptionWithSymbol != value))
                {
                    _CurrentConvertedAbsorptionWithSymbol = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsInizializated { get{return _CurrentAbsorption >= 0; }}


        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;
            try
            {
                CurrentAbsorption = pTELREVEXResult.GetIntFromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);
                // The raw value reaches the filter only after the property is updated, so
                // InitializeFilter must have run before the first read.
                _CurrentAbsorptionFilter.AddValue(CurrentAbsorption);
                myRet = true;
            }
            catch
            {
                myRet = false;
            }
            return myRet;
        }

        void _CurrentAbsorptionFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only FilteredValue changes refresh the text. Example: a filtered value of 120
                // with ConversionFactor 1.5 gives "180 mA". Changing ConversionFactor alone does
                // not refresh the text; it changes on the next filtered value.
                if (e.PropertyName.Equals("FilteredValue"))
                {
                    CurrentConvertedAbsorptionWithSymbol = string.Format("{0} mA",_CurrentAbsorptionFilter.FilteredValue * _ConversionFactor);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public void InitializeFilter()
        {
            try
            {
                // Average filter rounded to whole numbers; the delta, buffer size and time limit
                // are passed through as given. The subscription below ties each new filtered value
                // to the formatted string.
                _CurrentAbsorptionFilter = new ValueFilter<int>()
                                  {
                                      FilterRoundDecimals = 0,
                                      FilterType = ValueFilter<int>.E_FilterType.Average,
                                      MaxAcceptedDelta = 150,
                                      MaxBufferSize = 50,
                                      MaxMSec = 10000
                                  };
                _CurrentAbsorptionFilter.PropertyChanged +=new PropertyChangedEventHandler(_CurrentAbsorptionFilter_PropertyChanged);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        public override string ToString()
        {
            return CurrentAbsorption.ToString();
        }

        public override int TELREVEXAddress
        {
            get { return 722; }
        }
        public override int SAETNOfBytes
        {
            get { return 2; }
        }
    }
    /// <summary>
    /// Describes a status area at a fixed address.
    /// </summary>
    public class TELREVEXGetFreeStatusBytesResult : TELREVEXBaseRefreshableArea<TELREVEXGetFreeStatusBytesResult>
    {
        #region [.ctor's]
        public TELREVEXGetFreeStatusBytesResult() : base() { }
        public TELREVEXGetFreeStatusBytesResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool myRet = false;
            try
            {
               
                myRet = true;
            }
            catch (Exception ex)
            {
                myRet = false;
                _Log.Error("Runtime error", ex);
            }
            return myRet;
        }

        public override int TELREVEXAddress
        {
            get { return 726; }
        }
        public override int SAETNOfBytes
        {
            // Seven 2-byte words, 14 bytes in all.
            get { return 2*7; }
        }
    }
    /// <summary>
    /// Reads two signed 16-bit analog values from a 4-byte area and filters the first one.
    /// </summary>
    public class TELREVEXGetCurrentAnalogicInputValueResult : TELREVEXBaseRefreshableArea<TELREVEXGetCurrentAnalogicInputValueResult>
    {
        private ValueFilter<Int32> _CurrentAnalogInputFilter = null;
        private short _CurrentValue;
        private double _CurrentFilteredValue;

        private Int16 _CurrentValue2 = 0;
        private int _CurrentFilteredValue2;

        #region [.ctor's]
        public TELREVEXGetCurrentAnalogicInputValueResult() : base() { }
        public TELREVEXGetCurrentAnalogicInputValueResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion



        /// <summary>
        /// Exposes the analog input filter under this property name.
        /// </summary>
        public ValueFilter<Int32> CurrentAbsorptionFilter
        {
            get
            {
                return _CurrentAnalogInputFilter;
            }
        }

        public short CurrentValue
        {
            get
            {
                short myRet = 0;
                // Same child rule as the other areas: the single child's value, or -1 for several
                // children.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        myRet = ((TELREVEXGetCurrentAnalogicInputValueResult)Childs[0]).CurrentValue;
                    }
                    else
                    {
                        myRet = -1;
                    }
                }
                else
                {
                    myRet = _CurrentValue;
                }

                return myRet;
            }
            set
            {
                if (_CurrentValue != value)
                {
                    _CurrentValue = value;
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult myItem in Childs)
                        {
                            ((TELREVEXGetCurrentAnalogicInputValueResult)myItem).CurrentValue = value;
                        }
                    }
                    OnPropertyChanged();
                }
            }
        }
        public double CurrentFilteredValue
        {
            get { return _CurrentFilteredValue; }
            private set
            {
                if (value != _CurrentFilteredValue)
                {
                    _CurrentFilteredValue = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This value has no child aggregation or propagation; it always uses this object's own
        /// field.
        /// </summary>
        public Int16 CurrentValue2
        {
            get
            {
                return _CurrentValue2;
            }
            set
            {
                if (_CurrentValue2 != value)
                {
                    _CurrentValue2 = value;
                    OnPropertyChanged();
                }
            }

        }
        public int CurrentFilteredValue2
        {
            get { return _CurrentFilteredValue2; }
            private set
            {
                if (value != _CurrentFilteredValue2)
                {
                    _CurrentFilteredValue2 = value;
                    OnPropertyChanged();
                }
            }
        }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;
            try
            {
                // Bytes 0-1 give CurrentValue and bytes 2-3 give CurrentValue2. Only the first
                // goes to the filter, so InitializeFilter must run before reading.
                CurrentValue = pTELREVEXResult.GetInt16FromSubByteArray(0, 2);
                CurrentValue2 = pTELREVEXResult.GetInt16FromSubByteArray(2, 2);
                _CurrentAnalogInputFilter.AddValue(CurrentValue);
                myRet = true;
            }
            catch
            {
                myRet = false;
            }
            return myRet;
        }
        public override string ToString()
        {
            return CurrentValue.ToString();
        }
        public void InitializeFilter()
        {
            try
            {
                // Average filter rounded to one decimal, so CurrentFilteredValue can be
                // fractional, e.g. 101.5.
                _CurrentAnalogInputFilter = new ValueFilter<int>()
                {
                    FilterRoundDecimals = 1,
                    FilterType = ValueFilter<int>.E_FilterType.Average,
                    MaxAcceptedDelta = 100,
                    MaxBufferSize = 100,
                    MaxMSec = 30000
                };
                _CurrentAnalogInputFilter.PropertyChanged += new PropertyChangedEventHandler(_CurrentAnalogValueFilter_PropertyChanged);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        void _CurrentAnalogValueFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("FilteredValue"))
                {
                    CurrentFilteredValue = _CurrentAnalogInputFilter.FilteredValue;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Fixed start address of the analog input area.
        /// </summary>
        public override int TELREVEXAddress
        {
            get { return 740; }
        }
        public override int SAETNOfBytes
        {
            get { return 4; }
        }
    }
}
